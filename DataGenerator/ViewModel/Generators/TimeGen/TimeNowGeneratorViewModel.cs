/*
 * Produces current-time values for a time column. GenerateValues first lets the base choose which
 * row indexes receive null or default values. For every other row it reads the clock again and
 * formats the time of day with the column's selected precision. The record size comes from the
 * parent column's precision-aware estimate, and the number of unique values is reported as one.
 */
using System;
using System.Collections.Generic;
using SharedComponents.WpfEntities;
using DataGenerator.Common.Helper;
using SharedComponents.Common.Helpers;
using DataGenerator.Entities.Generators;
using DataGenerator.Helpers;
using DataGenerator.Resources.Languages;
using DataGenerator.ViewModel.Columns;
using DataGenerator.ViewModel.Generators.Base;

namespace DataGenerator.ViewModel.Generators.TimeGen
{
    public class TimeNowGeneratorViewModel : NullAndDefaultGeneratorViewModel<TimeViewModel, TimeNowEntity>
    {
        public override string GeneratorName => Languages.genDateTimeNow;
        public override GeneratorTemplate TemplateDetails => GetTemplateDetails(Languages.genTimeNowDescription);

        public TimeNowGeneratorViewModel(TimeViewModel columnDetailContentVM)
            : base(columnDetailContentVM)
        {
            // New generators start with UseLocalNow set.
            Data.UseLocalNow = true;
        }

        public override AverageRecordSizeWpfEntity GetAverageRecordSizeInBytes()
        {
            var dateTimeRecordSize = ParentVM.CalculateAverageDateTimeRecordSizeIncludingPrecision();
            return CalculateAverageInsertSizeIncludingNullsAndDefaults(dateTimeRecordSize);
        }

        public override List<string> GenerateValues(int numberOfRows)
        {
            var values = new List<string>(numberOfRows);
            PrepareNullAndDefaultIndexes(numberOfRows);
            for (int i = 0; i < numberOfRows; i++)
            {
                // PrepareNullAndDefaultIndexes must run before this loop, because
                // TryAddNullAndDefaultValues decides by row index whether to add a null or default
                // value instead.
                if (!TryAddNullAndDefaultValues(values, i))
                {
                    var val = GetNowValue();
                    var newValue = Converter.ParseToShortestTimeNotation(val, ParentVM.SelectedPrecision);
                    values.Add(newValue);
                }
            }
            return values;
        }

        public override int GetNumberOfUniqueValues()
            => 1;

        private TimeSpan GetNowValue()
        {
            // UseUtcNow selects the UTC clock and otherwise the local clock is used; only the
            // time-of-day part of either is returned.
            if (Data.UseUtcNow)
            {
                return DateTimeOffset.UtcNow.TimeOfDay;
            }
            return DateTimeOffset.Now.TimeOfDay;
        }
    }
}
