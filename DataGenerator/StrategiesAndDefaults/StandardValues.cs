/*
 * Supplies fixed default values for data generation through IDefaultValues. These cover null and
 * default percentages, numeric, binary, hierarchy, time, string and date-time ranges, and ordering
 * and quantity modes. Each property returns a constant or a newly built value, so the object holds
 * no state that changes.
 */
using SharedComponents.Common.Enums;
using System;

namespace DataGenerator.StrategiesAndDefaults {
   public class StandardValues : IDefaultValues {
      #region Fields
      /// <summary>
      /// Built once and kept in a readonly field, so NumericMaxValue returns the same decimal on
      /// every read.
      /// </summary>
      private readonly decimal _numericMaxValue = new decimal(8589934588L);
      #endregion

      #region Properties
      public int StringRandomLengthWarning => 1000;
      public int NullPercentage => 25;
      public int DefaultPercentage => 25;
      public GeneratorQuantity ColumnGeneratorQuantityType => GeneratorQuantity.Percent;
      public GeneratorOrder ColumnGeneratorOrderType => GeneratorOrder.Random;
      public decimal NumericMaxValue => _numericMaxValue;
      /// <summary>
      /// With a minimum of zero, the default numeric range is non-negative.
      /// </summary>
      public decimal NumericMinValue => decimal.Zero;
      public bool BinaryReuseAndGenerateOnUpdate => true;
      public int BinaryMaxSizeInKb => 500;
      public int BinaryMinSizeInKb => 50;
      public int BinaryWarningUsageThreshold => 400000;
      public int HierarchyMaxNumberOfRoots => 100;
      public int HierarchyMaxNestingLevel => 20;
      public int HierarchyPercentOfNullRoots => 50;
      public TimeSpan TimeMinValue => TimeSpan.Zero;
      /// <summary>
      /// 0 days, 23 hours, 59 minutes, 59 seconds and 999 milliseconds: the last millisecond of a
      /// day. Together with TimeMinValue it spans a whole day at the millisecond precision given
      /// below.
      /// </summary>
      public TimeSpan TimeMaxValue => new TimeSpan(0, 23, 59, 59, 999);
      public DateTimePrecision TimePrecision => DateTimePrecision.Milliseconds;
      public int StringMinLength => 1;
      public int StringMaxLength => 4000;
      public int StringLongestWord => 50;
      public int StringUseWhitespacesThreshold => 200;
      public WhitespaceUsage StringWhitespaceUsage => WhitespaceUsage.First;
      public bool StringUseSpaces => true;
      public bool StringUseTabs => false;
      public bool StringUseNewLines => false;
      public int StringCharacterSetId => 4;
      public int StringRegularExpressionId => 1;
      public DateTimePrecision DateTimePrecision => DateTimePrecision.Days;
      /// <summary>
      /// Both date-time bounds use a zero offset, so the default range is fixed in UTC no matter
      /// what the local time zone is.
      /// </summary>
      public DateTimeOffset DateTimeMinValue => new DateTimeOffset(1985, 1, 1, 0, 0, 0, TimeSpan.Zero);
      public DateTimeOffset DateTimeMaxValue => new DateTimeOffset(2025, 1, 1, 0, 0, 0, TimeSpan.Zero);
      public bool DateTimeExcludeWeekends => false;
      public bool DateTimeTimeRestrictions => false;
      public GeneratorOrder DictionaryOrderType => GeneratorOrder.Random;
      public int NumericPrecision => 12;
      public int NumericScale => 4;
      #endregion
   }
}
