/*
 * Generates one configured time value for every row except those the base reserves for nulls or
 * defaults. The value is held as a TimeSpan for editing and validation. It is converted to and
 * from the string FixedValue of the stored entity when the configuration is loaded or saved.
 */
using DataGenerator.Entities.Generators;
using DataGenerator.Resources.Languages;
using SharedComponents.WpfEntities;
using System;
using System.Collections.Generic;

namespace DataGenerator.ViewModel.Generators.TimeGen
{
    public class TimeFixedValueGeneratorViewModel : FixedValueGeneratorViewModel<Columns.TimeViewModel>
    {
        private TimeSpan? _TimeFixedValue;
        public TimeSpan? TimeFixedValue
        {
            get => _TimeFixedValue;
            set { _TimeFixedValue = value; OnPropertyChanged(nameof(TimeFixedValue)); }
        }

        public TimeFixedValueGeneratorViewModel(Columns.TimeViewModel columnDetailContentVM) : base(columnDetailContentVM) { }

        public override void SetConfiguration(BaseGeneratorEntity entity)
        {
            base.SetConfiguration(entity);

            // A missing stored value leaves TimeFixedValue as it is rather than clearing it.
            if (Data?.FixedValue != null)
            {
                TimeFixedValue = TimeSpan.Parse(Data.FixedValue);
            }
        }

        public override BaseGeneratorEntity GetConfiguration()
        {
            base.GetConfiguration();
            // TimeSpan.ToString gives the constant format, such as 01:30:00, which TimeSpan.Parse
            // in SetConfiguration reads back.
            Data.FixedValue = TimeFixedValue?.ToString();

            return Data;
        }

        public override AverageRecordSizeWpfEntity GetAverageRecordSizeInBytes()
        {
            int averageRecordSizeInBytes = ParentVM.CalculateAverageDateTimeRecordSizeIncludingPrecision();
            return CalculateAverageInsertSizeIncludingNullsAndDefaults(averageRecordSizeInBytes);
        }

        public override List<string> GenerateValues(int numberOfRows)
        {
            List<string> ret = new List<string>();

            // Must run before the loop, so that TryAddNullAndDefaultValues knows which row indexes
            // get a null or default instead of the fixed value.
            PrepareNullAndDefaultIndexes(numberOfRows);

            for (int i = 0; i < numberOfRows; i++)
            {
                if (!TryAddNullAndDefaultValues(ret, i))
                {
                    string value = SharedComponents.Common.Helpers.Converter.ParseToShortestTimeNotation(TimeFixedValue.Value, ParentVM.SelectedPrecision);
                    ret.Add(value);
                }
            }

            return ret;
        }

        public override string this[string columnName]
        {
            get
            {
                // Validates the time against the parent column's minimum and maximum.
                if (columnName == nameof(TimeFixedValue)) { return (string)Check(columnName, true).Time(ParentVM.GetMinValue(), ParentVM.GetMaxValue()); }

                return base[columnName];
            }
        }
    }
}
