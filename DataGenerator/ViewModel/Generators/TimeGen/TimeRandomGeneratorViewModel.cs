/*
 * Produces random times of day between configured bounds for a time column. The constructor sets
 * default bounds, and GenerateValues has the base AddValues call GenerateNewTime for each row.
 * Each time is picked as a random fraction of the span in milliseconds and then formatted at the
 * parent column's precision. GetNumberOfUniqueValues measures the range in units of that
 * precision, and the indexer validates both bounds against the parent column's limits and against
 * each other.
 */
using System;
using System.Collections.Generic;
using SharedComponents.WpfEntities;
using DataGenerator.Common.Helper;
using SharedComponents.Common.Helpers;
using DataGenerator.Entities;
using DataGenerator.Entities.Generators;
using DataGenerator.Helpers;
using DataGenerator.Resources.Languages;
using DataGenerator.ViewModel.Columns;
using DataGenerator.ViewModel.Generators.Base;

namespace DataGenerator.ViewModel.Generators.TimeGen
{
    public class TimeRandomGeneratorViewModel : RandomGeneratorViewModel<TimeViewModel, TimeRandomEntity>
    {
        public override GeneratorTemplate TemplateDetails => GetTemplateDetails(Languages.genTimeRandomDescription);

        public TimeRandomGeneratorViewModel(TimeViewModel columnDetailContentVM)
            : base(columnDetailContentVM)
        {
            this.Data.MinValue = DefaultValues.TimeMinValue;
            this.Data.MaxValue = DefaultValues.TimeMaxValue;
        }

        public override AverageRecordSizeWpfEntity GetAverageRecordSizeInBytes()
        {
            var dateTimeRecordSize = ParentVM.CalculateAverageDateTimeRecordSizeIncludingPrecision();
            return CalculateAverageInsertSizeIncludingNullsAndDefaults(dateTimeRecordSize);
        }

        public override List<string> GenerateValues(int numberOfRows)
        {
            var values = new List<string>(numberOfRows);
            // Values are wrapped without a hash key; MinValue and MaxValue must both hold values
            // when generation runs.
            Func<int, ValueWithKey> GenerateValue = (i) => new ValueWithKey(GenerateNewTime(Data.MinValue.Value, Data.MaxValue.Value));
            AddValues(values, numberOfRows, GenerateValue);
            return values;
        }

        public override int GetNumberOfUniqueValues()
        {
            var totalDifference = GetTotalDifferenceBetweenDates();
            // Capped at int.MaxValue before the cast, and the cast drops any fractional part.
            return totalDifference > int.MaxValue ? int.MaxValue : (int)totalDifference;
        }

        /// <summary>
        /// Expresses MaxValue minus MinValue in the selected precision's unit, so 08:00 to 10:00 at
        /// Minutes gives 120; a precision not listed returns 0.
        /// </summary>
        private double GetTotalDifferenceBetweenDates()
        {
            switch (ParentVM.SelectedPrecision)
            {
                case SharedComponents.Common.Enums.DateTimePrecision.Milliseconds:
                    return (Data.MaxValue.Value - Data.MinValue.Value).TotalMilliseconds;
                case SharedComponents.Common.Enums.DateTimePrecision.Seconds:
                    return (Data.MaxValue.Value - Data.MinValue.Value).TotalSeconds;
                case SharedComponents.Common.Enums.DateTimePrecision.Minutes:
                    return (Data.MaxValue.Value - Data.MinValue.Value).TotalMinutes;
                case SharedComponents.Common.Enums.DateTimePrecision.Hours:
                    return (Data.MaxValue.Value - Data.MinValue.Value).TotalHours;
                case SharedComponents.Common.Enums.DateTimePrecision.Days:
                    return (Data.MaxValue.Value - Data.MinValue.Value).TotalDays;
            }
            return 0;
        }

        private string GenerateNewTime(TimeSpan min, TimeSpan max)
        {
            var randomNumbers = Rand.NextDouble();
            // The span is scaled by a random fraction: from 08:00 to 10:00 the span is 7,200,000
            // ms, and a fraction of 0.25 adds 1,800,000 ms to give 08:30 before formatting.
            var totalMilliseconds = (max - min).TotalMilliseconds * randomNumbers;

            var finalDate = min.Add(TimeSpan.FromMilliseconds(totalMilliseconds));
            return Converter.ParseToShortestTimeNotation(finalDate, ParentVM.SelectedPrecision);
        }

        public override string this[string columnName]
        {
            get
            {
                if (columnName == nameof(Data.MinValue))
                {
                    // Raising a change for MaxValue makes it revalidate, since its BiggerTime rule
                    // depends on MinValue.
                    OnPropertyChanged(nameof(Data.MaxValue));
                    return Check(columnName)
                        .Time(ParentVM.GetMinValue(), ParentVM.GetMaxValue());
                }
                if (columnName == nameof(Data.MaxValue))
                {
                    // Both bounds must fall within the parent column's minimum and maximum, and
                    // MaxValue must also pass BiggerTime against MinValue.
                    return Check(columnName)
                        .Time(ParentVM.GetMinValue(), ParentVM.GetMaxValue())
                        .BiggerTime(Data.MinValue, nameof(Data.MinValue));
                }
                return base[columnName];
            }
        }
    }
}
