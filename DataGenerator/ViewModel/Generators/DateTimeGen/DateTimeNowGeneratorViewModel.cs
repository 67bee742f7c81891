using DataGenerator.Common.Helper;
using SharedComponents.Common.Helpers;
using DataGenerator.Entities.Generators;
using DataGenerator.Resources.Languages;
using DataGenerator.ViewModel.Columns;
using SharedComponents.Common.Enums;
using SharedComponents.WpfEntities;
using System;
using System.Collections.Generic;
using DataGenerator.Helpers;
using DataGenerator.ViewModel.Generators.Base;

namespace DataGenerator.ViewModel.Generators.DateTimeGen
{
    /// <summary>
    /// Current date and time of the system is generated
    /// </summary>
    public class DateTimeNowGeneratorViewModel : NullAndDefaultGeneratorViewModel<DateTimeViewModel, DateTimeNowEntity>
    {
        #region Generator manipulation and template

        /// <summary>
        /// Gets the generator's name
        /// </summary>
        public override string GeneratorName => Languages.genDateTimeNow;

        /// <summary>
        /// Gets the template's details
        /// </summary>
        public override GeneratorTemplate TemplateDetails => GetTemplateDetails(Languages.genDateTimeNowDescription);
        #endregion

        #region Initializaiton

        /// <summary>
        /// Local time is preselected, but only UseUtcNow is read when generating.
        /// </summary>
        public DateTimeNowGeneratorViewModel(DateTimeViewModel columnDetailContentVM) : base(columnDetailContentVM)
        {
            Data.UseLocalNow = true;
        }

        #endregion

        #region Get methods

        /// <summary>
        /// Calculates the average record size in bytes for the generator
        /// </summary>
        /// <returns>Average record size in bytes</returns>
        public override AverageRecordSizeWpfEntity GetAverageRecordSizeInBytes()
        {
            int recordSize = ParentVM.CalculateAverageDateTimeRecordSizeIncludingPrecision();
            return CalculateAverageInsertSizeIncludingNullsAndDefaults(recordSize);
        }

        #endregion

        #region Generation functions

        /// <summary>
        /// Gets the generated value for this cell
        /// </summary>
        /// <returns>Current date and time of the system</returns>
        public override List<string> GenerateValues(int numberOfRows)
        {
            List<string> retVal = new List<string>(numberOfRows);
            // Null and default positions are chosen for the whole batch first. Every other row
            // gets the clock as read at that moment.
            PrepareNullAndDefaultIndexes(numberOfRows);
            for (int i = 0; i < numberOfRows; i++)
            {
                if (!TryAddNullAndDefaultValues(retVal, i))
                {
                    string formatted = Converter.ParseUniversalDateTime(GetNowValue(), ParentVM.SelectedPrecision);
                    retVal.Add(formatted);
                }
            }
            return retVal;
        }

        /// <summary>
        /// Gets how many unique items are there to be generated
        /// </summary>
        /// <returns></returns>
        public override int GetNumberOfUniqueValues()
        {
            // Every row takes the current time, so the generator counts as one unique value even
            // though the clock moves between rows.
            return 1;
        }

        private DateTimeOffset GetNowValue()
        {
            // Only DateTimeOffset columns keep the actual offset of the clock reading.
            if (Column.Type == ColumnDataType.DateTimeOffset)
            {
                if (Data.UseUtcNow)
                {
                    return DateTimeOffset.UtcNow;
                }

                return DateTimeOffset.Now;
            }

            DateTime now = Data.UseUtcNow ? DateTime.UtcNow : DateTime.Now;
            // Other column types have no offset, so the wall-clock fields are copied into a
            // zero-offset value without converting local time to UTC. Anything finer than a
            // millisecond is dropped.
            return new DateTimeOffset(now.Year, now.Month, now.Day, now.Hour, now.Minute, now.Second, now.Millisecond, TimeSpan.Zero);
        }
        #endregion
    }
}
