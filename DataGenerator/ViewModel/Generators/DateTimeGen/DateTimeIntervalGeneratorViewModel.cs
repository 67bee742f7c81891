/*
 * Produces an ascending date sequence: the first row gets Data.StartFrom, and each later row adds
 * Interval units of SelectedIntervalType. The running position lives in _lastCreatedDate. It
 * carries across GenerateValues calls, so consecutive batches continue the sequence.
 * ClearGeneratedData resets it, and the next batch starts over from StartFrom. For unique columns,
 * GetErrorMessages converts the interval to its coarsest whole unit and compares it with the
 * selected precision. GetWarningMessages flags use inside a random generation order.
 */
using DataGenerator.Common.Helper;
using SharedComponents.Common.Helpers;
using DataGenerator.Entities.Generators;
using DataGenerator.Resources.Languages;
using DataGenerator.Resources.Messages;
using DataGenerator.ViewModel.Columns;
using Newtonsoft.Json;
using SharedComponents.Common.Enums;
using SharedComponents.WpfEntities;
using System;
using System.Collections.Generic;
using DataGenerator.Helpers;
using DataGenerator.ViewModel.Generators.Base;

namespace DataGenerator.ViewModel.Generators.DateTimeGen
{
    /// <summary>
    /// A date is increased by the selected interval with each generation.
    /// </summary>
    public class DateTimeIntervalGeneratorViewModel : BaseColumnGeneratorViewModel<DateTimeViewModel, DateTimeIntervalEntity>
    {
        #region private fields

        /// <summary>
        /// Holds the value the next row will receive, not the value just emitted. Null means the
        /// next GenerateValues call starts from StartFrom.
        /// </summary>
        private DateTimeOffset? _lastCreatedDate;

        #endregion

        #region Generator manipulation and template

        /// <summary>
        /// Gets the template's details
        /// </summary>
        public override GeneratorTemplate TemplateDetails => GetTemplateDetails(Languages.genDateTimeIntervalDescription);

        /// <summary>
        /// Gets the generator's name
        /// </summary>
        public override string GeneratorName => Languages.genDateTimeInterval;

        #endregion

        #region Initializaiton

        /// <summary>
        /// The order matters: FillIntervalTypes picks index 2 as the default unit.
        /// </summary>
        public List<DateTimeIntervalType> IntervalTypes { get; set; }

        public DateTimeIntervalGeneratorViewModel(DateTimeViewModel columnDetailContentVM) : base(columnDetailContentVM)
        {
            // Together with the default unit Minute, a new generator produces one value per
            // minute.
            Data.Interval = 1;
            FillIntervalTypes();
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
            // Only the zip option is applied, with no NULL or DEFAULT share. This matches
            // GenerateValues, which never emits NULL or DEFAULT.
            return new AverageRecordSizeWpfEntity((int)CalculateAverageRecordSizeIncludingZipOption(recordSize));
        }
        #endregion

        /// <summary>
        /// Clears all the generated data
        /// </summary>
        public override void ClearGeneratedData()
        {
            base.ClearGeneratedData();
            // Clearing the position makes the next generation start again at StartFrom instead of
            // continuing the previous run.
            _lastCreatedDate = null;
        }

        #region Generation functions

        /// <summary>
        /// Gets the generated value for this cell and caches it in the current generator
        /// </summary>
        /// <returns>A generated value</returns>
        public override List<string> GenerateValues(int numberOfRows)
        {
            // Only the first call after a reset reads StartFrom. Later calls continue from where
            // the previous batch stopped.
            if (!_lastCreatedDate.HasValue)
            {
                _lastCreatedDate = Data.StartFrom;
            }

            List<string> retVal = new List<string>(numberOfRows);

            for (int i = 0; i < numberOfRows; i++)
            {
                // Each row formats the current value first and then advances it. For example, with
                // start 10:00, interval 15 and Minute, three rows give 10:00, 10:15 and 10:30. The
                // next batch then begins at 10:45.
                string formatted = Converter.ParseUniversalDateTime((DateTimeOffset)_lastCreatedDate, ParentVM.SelectedPrecision);
                retVal.Add(formatted);
                AddIntervalToLastCreatedDate();
            }

            return retVal;
        }

        public override List<string> GetErrorMessages()
        {
            List<string> retVal = base.GetErrorMessages();
            ValidateUniqueIntervalValues(retVal);
            return retVal;
        }

        public override int GetNumberOfUniqueValues()
        {
            // The sequence is unbounded, so the unique-value count is reported as unlimited.
            return int.MaxValue;
        }

        #endregion

        /// <summary>
        /// Adds an error only when the column is unique, the precision is not milliseconds, and the
        /// interval's coarsest whole unit is finer than the selected precision. In that case,
        /// consecutive values could format to the same string.
        /// </summary>
        private void ValidateUniqueIntervalValues(List<string> errors)
        {
            if (!ParentVM.IsUnique)
            {
                return;
            }
            if (ParentVM.SelectedPrecision == DateTimePrecision.Milliseconds)
            {
                return;
            }

            DateTimeIntervalType recalculatedIntervalType = GetRecalculatedIntervalType();
            // The cast compares numeric enum values directly. This assumes DateTimeIntervalType
            // and DateTimePrecision are numbered so that each unit lines up with the matching
            // precision.
            if (recalculatedIntervalType >= (DateTimeIntervalType)ParentVM.SelectedPrecision)
            {
                return;
            }

            errors.Add(string.Format(Messages.ErrorNotUniqueIntervalValuesDueToPrecision, ParentVM.SelectedPrecision));
        }

        private DateTimeIntervalType GetRecalculatedIntervalType()
        {
            // Decimal division keeps fractions, so 90 seconds becomes 1.5 minutes. For example,
            // 7200 seconds becomes 120 minutes, giving Minute. Then 120 / 60 = 2 gives Hour. Then
            // 2 / 24 is below 1, so the result stays Hour. Each step only runs if the previous
            // step promoted the unit.
            decimal interval = Data.Interval;
            DateTimeIntervalType intervalType = Data.SelectedIntervalType;

            if (intervalType == DateTimeIntervalType.Millisecond)
            {
                interval = interval / 1000;
                if (interval >= 1)
                {
                    intervalType = DateTimeIntervalType.Second;
                }
            }
            if (intervalType == DateTimeIntervalType.Second)
            {
                interval = interval / 60;
                if (interval >= 1)
                {
                    intervalType = DateTimeIntervalType.Minute;
                }
            }
            if (intervalType == DateTimeIntervalType.Minute)
            {
                interval = interval / 60;
                if (interval >= 1)
                {
                    intervalType = DateTimeIntervalType.Hour;
                }
            }
            if (intervalType == DateTimeIntervalType.Hour)
            {
                interval = interval / 24;
                if (interval >= 1)
                {
                    intervalType = DateTimeIntervalType.Day;
                }
            }
            if (intervalType == DateTimeIntervalType.Day)
            {
                // Days are promoted using a fixed 30-day month. For example, 45 days becomes 1.5
                // and counts as Month.
                interval = interval / 30;
                if (interval >= 1)
                {
                    intervalType = DateTimeIntervalType.Month;
                }
            }
            if (intervalType == DateTimeIntervalType.Month)
            {
                interval = interval / 12;
                if (interval >= 1)
                {
                    intervalType = DateTimeIntervalType.Year;
                }
            }

            return intervalType;
        }

        private void FillIntervalTypes()
        {
            IntervalTypes = new List<DateTimeIntervalType>()
            {
                DateTimeIntervalType.Millisecond,
                DateTimeIntervalType.Second,
                DateTimeIntervalType.Minute,
                DateTimeIntervalType.Hour,
                DateTimeIntervalType.Day,
                DateTimeIntervalType.Month,
                DateTimeIntervalType.Year
            };
            // Index 2 is Minute, which becomes the default unit.
            Data.SelectedIntervalType = IntervalTypes[2];
        }

        private void AddIntervalToLastCreatedDate()
        {
            // Month and Year use calendar arithmetic. For example, 31 January plus one month gives
            // the last day of February. Moving past DateTimeOffset's range throws
            // ArgumentOutOfRangeException.
            switch (Data.SelectedIntervalType)
            {
                case DateTimeIntervalType.Millisecond:
                    _lastCreatedDate = ((DateTimeOffset)_lastCreatedDate).AddMilliseconds(Data.Interval);
                    break;
                case DateTimeIntervalType.Second:
                    _lastCreatedDate = ((DateTimeOffset)_lastCreatedDate).AddSeconds(Data.Interval);
                    break;
                case DateTimeIntervalType.Minute:
                    _lastCreatedDate = ((DateTimeOffset)_lastCreatedDate).AddMinutes(Data.Interval);
                    break;
                case DateTimeIntervalType.Hour:
                    _lastCreatedDate = ((DateTimeOffset)_lastCreatedDate).AddHours(Data.Interval);
                    break;
                case DateTimeIntervalType.Day:
                    _lastCreatedDate = ((DateTimeOffset)_lastCreatedDate).AddDays(Data.Interval);
                    break;
                case DateTimeIntervalType.Month:
                    _lastCreatedDate = ((DateTimeOffset)_lastCreatedDate).AddMonths(Data.Interval);
                    break;
                case DateTimeIntervalType.Year:
                    _lastCreatedDate = ((DateTimeOffset)_lastCreatedDate).AddYears(Data.Interval);
                    break;
            }
        }

        public override List<string> GetWarningMessages()
        {
            List<string> retVal = base.GetWarningMessages();
            // A random order breaks up the ascending sequence. This is reported only as a warning
            // and does not block generation.
            if (ParentVM.GeneratorManager.SelectedOrder == GeneratorOrder.Random)
            {
                retVal.Add(string.Format(Messages.WarningSequentialGeneratorInRandomOrder, Column.Name, GeneratorName));
            }

            return retVal;
        }

        #region error checking

        public override string this[string columnName]
        {
            get
            {
                if (columnName == nameof(Data.StartFrom))
                {
                    return Check(columnName, true).DateTime(ParentVM.GetMinValue(), ParentVM.GetMaxValue());
                }
                else if (columnName == nameof(Data.Interval))
                {
                    // The interval is required and must be an integer of at least 1, so every row
                    // moves forward.
                    return Check(columnName, true).Int(1);
                }

                return base[columnName];
            }
        }

        #endregion
    }
}
