/*
 * Produces integer date keys in yyyyMMdd form for a column over the range from Data.Begin to
 * Data.Finish. CurrentDay acts as a cursor that carries over between GenerateValues calls. Each
 * call walks forward day by day and keeps a day with probability (rows still needed) / (days still
 * left). A second pass then fills skipped slots until the batch has the requested count.
 * ClearGeneratedData resets the cursor to Begin. The constructor subscribes to the table's
 * PropertyChanged and RemoveSelectedGenerator unsubscribes, so the "Days n/m" label and the Finish
 * validation follow table changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using DataGenerator.Entities;
using DataGenerator.Entities.Generators;
using DataGenerator.ViewModel.Columns;
using DataGenerator.ViewModel.Generators.Base;
using SharedComponents.Common.Enums;
using SharedComponents.WpfEntities;
using DataGenerator.Resources.Messages;
using DataGenerator.Resources.Languages;
using DataGenerator.Helpers;

namespace DataGenerator.ViewModel.Generators.IntGen
{
    public class IntDimDateKeyGeneratorViewModel : BaseColumnGeneratorViewModel<IntViewModel, DimDateKeyEntity>
    {
        /// <summary>
        /// Added to every draw in ShouldAddThisDay, so draws fall in [0.02, 1.02); a day passes
        /// only if the ratio reaches the shifted draw, and a ratio of exactly 1 passes only for raw
        /// draws up to 0.98.
        /// </summary>
        private const double ADDITIONAL_SECURITY_RAND_VALUE = 0.02; //to increase probability of generating on the end of range

        /// <summary>
        /// Default range is 1980-01-01 to 2030-01-01; the table subscription made here stays until
        /// RemoveSelectedGenerator removes it.
        /// </summary>
        public IntDimDateKeyGeneratorViewModel(IntViewModel columnDetailContentVM)
            : base(columnDetailContentVM)
        {
            Data.Begin = new DateTime(1980, 1, 1);
            Data.Finish = new DateTime(2030, 1, 1);
            Column.Table.PropertyChanged += Table_PropertyChanged;
        }

        #region Properties

        public override string GeneratorName => Languages.genIntDimDateKey;
        public override GeneratorTemplate TemplateDetails => GetTemplateDetails(Languages.genIntDimDateDescription);

        #endregion

        #region Actions

        /// <summary>
        /// Detaching the handler keeps the table from calling back into a generator that has been
        /// removed.
        /// </summary>
        public override void RemoveSelectedGenerator()
        {
            base.RemoveSelectedGenerator();
            Column.Table.PropertyChanged -= Table_PropertyChanged;
        }

        /// <summary>
        /// Rewinds the cursor and the emitted-day count together, so the next batch again starts at
        /// Begin with no rows counted.
        /// </summary>
        public override void ClearGeneratedData()
        {
            base.ClearGeneratedData();
            CurrentDay = Data.Begin.GetValueOrDefault();
            NumberOfAlreadyGeneratedDays = 0;
        }

        #endregion


        #region Generating values

        /// <summary>
        /// Slot i of the batch array stands for BatchStartDate plus i days. Example: 10 days left,
        /// 5 rows wanted, none emitted: the first day is kept when NextDouble()+0.02 &lt;= 0.5.
        /// </summary>
        public override List<string> GenerateValues(int numberOfRows)
        {
            var batchData = PrepareBatchData();
            // The loop bound is fixed when the batch starts, and CurrentDay advances only for
            // visited days, so an early break leaves the cursor on the first unvisited day for the
            // next call.
            for (int i = 0; i < batchData.DaysInRange; i++)
            {
                if (batchData.AlreadyAddedElementsInBatch >= numberOfRows)
                {
                    break;
                }

                if (ShouldAddThisDay(CurrentDay))
                {
                    AddToDayList(batchData, i, CurrentDay);
                }

                // Advances whether or not the day was kept, so skipped days are not revisited by
                // the random pass.
                CurrentDay = CurrentDay.AddDays(1);
            }

            // Random selection can fall short of the requested count; the fill pass takes the
            // earliest skipped days of this batch.
            FillGapsToReachRequestedNumberOfRows(numberOfRows, batchData);

            // Unused slots stay null and are dropped, leaving the keys in ascending date order.
            return batchData.DaysList.Where(x => x != null).ToList();
        }

        public override AverageRecordSizeWpfEntity GetAverageRecordSizeInBytes()
        {
            // Eight characters matches the length of a yyyyMMdd key.
            var AVERAGE_INT_NUMBER_LENGTH = 8;
            return new AverageRecordSizeWpfEntity((long)CalculateAverageRecordSizeIncludingZipOption(AVERAGE_INT_NUMBER_LENGTH));
        }

        #region Recalculating used label

        /// <summary>
        /// Uniqueness is bounded by the day count, e.g. Begin 2020-01-01 and Finish 2020-01-11 give
        /// 10.
        /// </summary>
        public override int GetNumberOfUniqueValues()
        {
            return GetDaysInRange();
        }

        private string _UsedDaysLabel;
        /// <summary>
        /// Bound text of the form "Days requested/available", rebuilt by RecalculateUsedDaysLabel.
        /// </summary>
        public string UsedDaysLabel
        {
            get => _UsedDaysLabel;
            set
            {
                _UsedDaysLabel = value;
                OnPropertyChanged(nameof(UsedDaysLabel));
            }
        }

        /// <summary>
        /// Any table property change raises Finish so bindings re-query its validation, which
        /// depends on the row count, and then refreshes the label.
        /// </summary>
        protected void Table_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnPropertyChanged(nameof(Data.Finish));
            RecalculateUsedDaysLabel();
        }

        /// <summary>
        /// Only Begin, Finish and the row count change the label's numbers, so other data changes
        /// are ignored.
        /// </summary>
        protected override void DataPropertyChanged(string propertyName)
        {
            if (propertyName == nameof(Data.Begin) || propertyName == nameof(Data.Finish) || propertyName == nameof(ParentVM.NumberOfRows))
            {
                RecalculateUsedDaysLabel();
            }
        }
        #endregion

        #endregion

        #region Local helping methods

        /// <summary>
        /// Next day to consider, shared across batches; ClearGeneratedData sets it to Begin.
        /// </summary>
        protected DateTimeOffset CurrentDay { get; set; }

        /// <summary>
        /// Days emitted since the last clear across all batches; ShouldAddThisDay subtracts it from
        /// NumberOfRows to get the rows still needed.
        /// </summary>
        protected int NumberOfAlreadyGeneratedDays { get; set; }

        /// <summary>
        /// Increments both the batch count, which stops the loops, and the overall count, which
        /// lowers later probabilities.
        /// </summary>
        private void AddToDayList(DimDateBatchEntity batchData, int i, DateTimeOffset date)
        {
            batchData.DaysList[i] = ParseToDimDateNotation(date);
            batchData.AlreadyAddedElementsInBatch++;
            NumberOfAlreadyGeneratedDays++;
        }

        /// <summary>
        /// Uses BatchStartDate rather than CurrentDay because by now the cursor has moved past the
        /// batch; slot i again means start plus i days.
        /// </summary>
        private void FillGapsToReachRequestedNumberOfRows(int numberOfRows, DimDateBatchEntity batchData)
        {
            if (batchData.AlreadyAddedElementsInBatch < numberOfRows)
            {
                for (int i = 0; i < batchData.DaysInRange; i++)
                {
                    if (batchData.AlreadyAddedElementsInBatch >= numberOfRows)
                    {
                        break;
                    }

                    if (batchData.DaysList[i] == null)
                    {
                        AddToDayList(batchData, i, batchData.BatchStartDate.AddDays(i));
                    }
                }
            }
        }

        /// <summary>
        /// Slot count is the whole days from CurrentDay up to Finish, with Finish itself excluded:
        /// 2020-01-01 to 2020-01-04 gives 3 slots.
        /// </summary>
        private DimDateBatchEntity PrepareBatchData()
        {
            var batchData = new DimDateBatchEntity
            {
                BatchStartDate = CurrentDay
            };

            batchData.DaysInRange = (Data.Finish.Value - CurrentDay).Days;
            batchData.DaysList = new string[batchData.DaysInRange];
            return batchData;
        }

        /// <summary>
        /// Example: 3 rows still needed and 6 days left gives 0.5, kept when the raw draw is at
        /// most 0.48. When no rows remain the ratio is 0 and, since the shifted draw is at least
        /// 0.02, no day passes.
        /// </summary>
        private bool ShouldAddThisDay(DateTimeOffset currentDay)
        { 
            var len = (Data.Finish.Value - currentDay).Days;
            if (len == 0)
            {
                // On the Finish day the day count is 0; using 1 avoids dividing by zero.
                len = 1;
            }

            var n = NumberOfRows.Value - NumberOfAlreadyGeneratedDays;
            var rand = Rand.NextDouble() + ADDITIONAL_SECURITY_RAND_VALUE;

            var probabilityThisValueWillBeAdded = (double)n / len;
            return rand <= probabilityThisValueWillBeAdded;
        }

        /// <summary>
        /// Returns 0 when Begin or Finish is null or Finish is before Begin, so the label and
        /// validation never see a negative count.
        /// </summary>
        private int GetDaysInRange()
        {
            var daysInRange = (Data.Finish - Data.Begin)?.Days ?? 0;
            if (daysInRange < 0)
            {
                daysInRange = 0;
            }

            return daysInRange;
        }

        /// <summary>
        /// Zero-padded year, month and day, e.g. 2020-03-07 becomes "20200307".
        /// </summary>
        private string ParseToDimDateNotation(DateTimeOffset date)
        {
            return $"{date.Year:0000}{date.Month:00}{date.Day:00}";
        }

        /// <summary>
        /// Uses the total requested rows, not the rows generated so far.
        /// </summary>
        private void RecalculateUsedDaysLabel()
        {
            var numberOfDaysInRange = GetDaysInRange();
            UsedDaysLabel = $"Days {NumberOfRows.GetValueOrDefault()}/{numberOfDaysInRange}";
        }

        #endregion

        #region ValidationManagement

        /// <summary>
        /// Routes the row count, Finish and Begin to checks that depend on each other; all other
        /// names use base rules.
        /// </summary>
        public override string this[string columnName] => columnName switch
        {
            nameof(ParentVM.NumberOfRows) => OnNumberOfRowsValidation(columnName),

            nameof(Data.Finish) => ValidateFinish(columnName),
            nameof(Data.Begin) => ValidateBegin(columnName),

            _ => base[columnName]
        };

        /// <summary>
        /// Re-raises Finish on the data so its enough-days check is redone against the new row
        /// count.
        /// </summary>
        private string OnNumberOfRowsValidation(string columnName)
        {
            Data.OnPropertyChanged(nameof(Data.Finish));
            return base[columnName];
        }
        /// <summary>
        /// Raising Finish makes its later-than-Begin and day-count checks run again after Begin
        /// changes.
        /// </summary>
        private string ValidateBegin(string columnName)
        {
            OnPropertyChanged(nameof(Data.Finish));
            return Check(columnName).Required().DateTime();
        }

        /// <summary>
        /// Finish must be later than Begin, and the range must hold at least as many days as
        /// requested rows.
        /// </summary>
        private string ValidateFinish(string columnName)
        {
            return Check(columnName).Required().DateTime().BiggerDate(Data.Begin, nameof(Data.Begin)).Custom(ValidateEnoughDaysInRange);
        }

        /// <summary>
        /// An empty string means the range is valid.
        /// </summary>
        private string ValidateEnoughDaysInRange()
        {
            return (GetDaysInRange() >= NumberOfRows.GetValueOrDefault()) ? string.Empty : string.Format(Messages.ErrorDimDateNotEnouthDaysInRange);
        }

        #endregion

    }
}
