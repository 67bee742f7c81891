/*
 * Exposes read-only default settings shared across generation strategies, grouped by data kind:
 * numeric, binary, hierarchy, time, string, date-time and dictionary, plus null and default
 * percentages and column quantity and order types. Every member is a getter only, so each
 * implementer decides where the values come from.
 */
using System;
using SharedComponents.Common;
using SharedComponents.Common.Enums;

namespace DataGenerator.StrategiesAndDefaults
{
    // Interface grouping default values that are used throughout all strategies
    public interface IDefaultValues
    {
        int StringRandomLengthWarning { get; }

        // Quantity-related
        int NullPercentage { get; }
        int DefaultPercentage { get; }
        GeneratorQuantity ColumnGeneratorQuantityType { get; }

        // Ordering
        GeneratorOrder ColumnGeneratorOrderType { get; }

        // Numeric data default parameters
        decimal NumericMaxValue { get; }
        /// <summary>
        /// Forms a decimal range with NumericMaxValue.
        /// </summary>
        decimal NumericMinValue { get; }

        /// <summary>
        /// Precision and scale are plain ints, and the interface puts no range on them.
        /// </summary>
        int NumericPrecision { get; }
        int NumericScale { get; }

        // Binary data default parameters
        bool BinaryReuseAndGenerateOnUpdate { get; }
        int BinaryMaxSizeInKb { get; }
        int BinaryMinSizeInKb { get; }
        int BinaryWarningUsageThreshold { get; }

        // Hierarchy data default parameters
        int HierarchyMaxNumberOfRoots { get; }
        int HierarchyMaxNestingLevel { get; }
        int HierarchyPercentOfNullRoots { get; }

        // Time data default parameters
        TimeSpan TimeMinValue { get; }
        TimeSpan TimeMaxValue { get; }
        DateTimePrecision TimePrecision { get; }

        // String data default parameters.
        int StringMinLength { get; }
        int StringMaxLength { get; }
        int StringLongestWord { get; }
        int StringUseWhitespacesThreshold { get; }
        WhitespaceUsage StringWhitespaceUsage { get; }
        bool StringUseSpaces { get; }
        bool StringUseTabs { get; }
        bool StringUseNewLines { get; }
        /// <summary>
        /// These are int identifiers; the interface does not say what they refer to.
        /// </summary>
        int StringCharacterSetId { get; }
        int StringRegularExpressionId { get; }

        // DateTime default parameters
        DateTimeOffset DateTimeMinValue { get; }
        DateTimeOffset DateTimeMaxValue { get; }
        bool DateTimeExcludeWeekends { get; }
        bool DateTimeTimeRestrictions { get; }
        DateTimePrecision DateTimePrecision { get; }

        // Dictionary data default parameters
        GeneratorOrder DictionaryOrderType { get; }
    }
}
