/*
 * Repeats one configured date for every row, except rows the base class marks as NULL or DEFAULT.
 * The value is held as a nullable DateTimeOffset so it can be bound and validated. It is stored in
 * Data.FixedValue as a round-trip "o" string and parsed back when a configuration is loaded. The
 * indexer checks that the value is present and lies between the parent's minimum and maximum.
 */
using DataGenerator.Common;
using DataGenerator.Common.Helper;
using SharedComponents.Common.Helpers;
using DataGenerator.Entities.Generators;
using DataGenerator.ViewModel.Columns;
using SharedComponents.WpfEntities;
using System;
using System.Collections.Generic;
using DataGenerator.ViewModel.Generators.Base;

namespace DataGenerator.ViewModel.Generators.DateTimeGen
{
    /// <summary>
    /// Only one predifined value is generated.
    /// </summary>
    public class DateTimeFixedValueGeneratorViewModel : FixedValueGeneratorViewModel<DateTimeViewModel>
    {
        /// <summary>
        /// Backing field for DateFixedValue. Null means no value has been chosen yet.
        /// </summary>
        private DateTimeOffset? _DateFixedValue;
        public DateTimeOffset? DateFixedValue
        {
            get
            {
                return _DateFixedValue;
            }
            set
            {
                _DateFixedValue = value;
                // Raising the notification lets bound views refresh and run validation again
                // through the indexer.
                OnPropertyChanged("DateFixedValue");
            }
        }

        public DateTimeFixedValueGeneratorViewModel(DateTimeViewModel columnDetailContentVM) : base(columnDetailContentVM)
        {
        }

        public override void SetConfiguration(BaseGeneratorEntity entity)
        {
            base.SetConfiguration(entity);
            // A missing stored value leaves DateFixedValue unchanged rather than clearing it.
            if (Data?.FixedValue != null)
            {
                // This parses the "o" string written by GetConfiguration, so the offset and
                // fractional seconds come back unchanged.
                DateFixedValue = DateTimeOffset.Parse(Data.FixedValue);
            }
        }

        public override BaseGeneratorEntity GetConfiguration()
        {
            // The base result is not used. Data is returned after FixedValue has been written into
            // it.
            base.GetConfiguration();
            // The round-trip "o" format keeps the offset and full precision. A null DateFixedValue
            // stores null.
            Data.FixedValue = DateFixedValue?.ToString("o");

            return Data;
        }

        public override AverageRecordSizeWpfEntity GetAverageRecordSizeInBytes()
        {
            int recordSize = ParentVM.CalculateAverageDateTimeRecordSizeIncludingPrecision();
            return CalculateAverageInsertSizeIncludingNullsAndDefaults(recordSize);
        }

        public override List<string> GenerateValues(int numberOfRows)
        {
            List<string> retVal = new List<string>();
            // This must run before the loop so that TryAddNullAndDefaultValues knows which row
            // indexes get NULL or DEFAULT.
            PrepareNullAndDefaultIndexes(numberOfRows);
            for (int i = 0; i < numberOfRows; i++)
            {
                if (!TryAddNullAndDefaultValues(retVal, i))
                {
                    // DateFixedValue.Value requires a value. If it is null, .Value throws
                    // InvalidOperationException.
                    string formatted = Converter.ParseUniversalDateTime(DateFixedValue.Value, ParentVM.SelectedPrecision);
                    retVal.Add(formatted);
                }
            }
            return retVal;
        }

        public override string this[string columnName]
        {
            get
            {
                if (columnName == nameof(DateFixedValue))
                {
                    // The value is required and must lie within the parent column's minimum and
                    // maximum dates.
                    return Check(columnName, true).DateTime(ParentVM.GetMinValue(), ParentVM.GetMaxValue());
                }

                return base[columnName];
            }
        }
    }
}
