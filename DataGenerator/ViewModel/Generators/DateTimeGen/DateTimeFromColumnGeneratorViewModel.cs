/*
 * Decides which other columns may supply values to this date column, based on the column's own
 * date type. Each date type maps to one static list of compatible source types. ValidMatchingTypes
 * looks up that list again on every read, and types outside the five dates get an empty list, so
 * no column matches. It also sets the default and maximum number of duplicates.
 */
using DataGenerator.ViewModel.Columns;
using SharedComponents.Common.Enums;
using System.Collections.Generic;
using DataGenerator.ViewModel.Generators.Base;

namespace DataGenerator.ViewModel.Generators.DateTimeGen
{
    /// <summary>
    /// Values chosed from other columns. Supports all types for date data.
    /// </summary>
    public class DateTimeFromColumnGeneratorViewModel : FromColumnGeneratorViewModel<DateTimeViewModel>
    {
        /// <summary>
        /// These static lists are shared by every instance and returned by reference. Changing a
        /// returned list changes it for all generators of this kind.
        /// </summary>
        private static List<ColumnDataType> _dateMatchingTypes = new List<ColumnDataType>()
        {
            ColumnDataType.Date
        };

        private static List<ColumnDataType> _smallDateMatchingTypes = new List<ColumnDataType>()
        {
            ColumnDataType.SmallDateTime
        };

        /// <summary>
        /// A DateTime column accepts SmallDateTime or DateTime sources. The lists below grow step
        /// by step for DateTime2 and DateTimeOffset.
        /// </summary>
        private static List<ColumnDataType> _dateTimeMatchingTypes = new List<ColumnDataType>()
        {
            ColumnDataType.SmallDateTime,
            ColumnDataType.DateTime
        };

        private static List<ColumnDataType> _dateTime2MatchingTypes = new List<ColumnDataType>()
        {
            ColumnDataType.SmallDateTime,
            ColumnDataType.DateTime,
            ColumnDataType.DateTime2
        };

        private static List<ColumnDataType> _dateTimeOffsetMatchingTypes = new List<ColumnDataType>()
        {
            ColumnDataType.SmallDateTime,
            ColumnDataType.DateTime,
            ColumnDataType.DateTime2,
            ColumnDataType.DateTimeOffset
        };

        /// <summary>
        /// This is not cached. If the column's type changes, the next read returns the list for the
        /// new type.
        /// </summary>
        public override List<ColumnDataType> ValidMatchingTypes => GetMatchingTypesDependingOnColumnType();

        public DateTimeFromColumnGeneratorViewModel(DateTimeViewModel columnDetailContentVM) : base(columnDetailContentVM)
        {
        }

        protected override void SetQuantityRestrictions()
        {
            // By default each value may be repeated up to 500 times. The user can raise this to at
            // most 10000.
            DefaultNumberOfDuplicates = 500;
            MaxNumberOfDuplicates = 10000;
        }

        private List<ColumnDataType> GetMatchingTypesDependingOnColumnType()
        {
            switch (Column.Type)
            {
                case ColumnDataType.Date:
                    return _dateMatchingTypes;
                case ColumnDataType.SmallDateTime:
                    return _smallDateMatchingTypes;
                case ColumnDataType.DateTime:
                    return _dateTimeMatchingTypes;
                case ColumnDataType.DateTime2:
                    return _dateTime2MatchingTypes;
                case ColumnDataType.DateTimeOffset:
                    return _dateTimeOffsetMatchingTypes;
                default:
                    // A new empty list is returned here, so the shared static lists are never
                    // handed out for unknown types.
                    return new List<ColumnDataType>();
            }
        }
    }
}
