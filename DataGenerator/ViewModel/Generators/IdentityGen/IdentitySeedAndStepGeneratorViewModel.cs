/*
 * Produces identity column values as an arithmetic sequence that starts at Seed and advances by
 * Step. Both are held as strings in Data and validated as integers. The constructor pre-fills them
 * from the parent's reseed value, or else from the column's current identity plus one. Generation
 * keeps a running counter across batches until ClearGeneratedData resets it. The error check
 * compares a projected last value with the maximum of the column type, and a warning appears when
 * rows are generated in random order.
 */
using DataGenerator.DataAccess.Models;
using DataGenerator.Entities;
using DataGenerator.Entities.Generators;
using DataGenerator.Helpers;
using DataGenerator.Resources.Languages;
using DataGenerator.ViewModel.Columns;
using DataGenerator.ViewModel.Generators.Base;
using SharedComponents.Common.Enums;
using SharedComponents.WpfEntities;
using System;
using System.Collections.Generic;

namespace DataGenerator.ViewModel.Generators.IdentityGen
{
    public class IdentitySeedAndStepGeneratorViewModel : BaseColumnGeneratorViewModel<IdentityViewModel, IdentitySeedAndStepEntity>
    {
        /// <summary>
        /// Next value to emit; null makes the next GenerateValues call restart from Data.Seed. With
        /// seed 5 and step 2, two calls of 3 rows give 5, 7, 9 and then 11, 13, 15.
        /// </summary>
        private int? _lastSeed = null;

        public override string GeneratorName => Languages.genIdentitySeedAndStep;

        public override GeneratorTemplate TemplateDetails => GetTemplateDetails(Languages.genIdentitySeedAndStepDescription);

        public override string this[string columnName]
        {
            get
            {
                if (columnName == nameof(Data.Seed)) { return (string)Check(columnName, true).Int(); }
                if (columnName == nameof(Data.Step)) { return (string)Check(columnName, true).Int(); }

                return base[columnName];
            }
        }

        public IdentitySeedAndStepGeneratorViewModel(IdentityViewModel columnDetailContentVM) : base(columnDetailContentVM)
        {
            CurrentSeedAndStep();
        }

        public override AverageRecordSizeWpfEntity GetAverageRecordSizeInBytes()
        {
            int step = int.Parse(Data.Step);
            int seed = int.Parse(Data.Seed);

            int numberOfRecords = NumberOfRows ?? 0;

            // The seed cancels out, leaving half of rows times step: seed 1, step 1 and 1000 rows
            // give 500, a length of 3 characters.
            int maxValueLength = ((seed + (numberOfRecords * step) - seed) / 2).ToString().Length;
            return new AverageRecordSizeWpfEntity((long)CalculateAverageRecordSizeIncludingZipOption(maxValueLength));
        }

        public void CurrentSeedAndStep()
        {
            // A reseed value on the parent takes precedence; otherwise the sequence continues
            // right after the column's current identity, so current 41 gives seed 42.
            if (ParentVM.Reseed != null)
            {
                Data.Seed = ParentVM.Reseed.ToString();
            }
            else
            {
                Data.Seed = (Column.IdentityCurrent + 1).ToString();
            }

            Data.Step = Column.IdentityStep.ToString();
        }

        public override int GetNumberOfUniqueValues()
        {
            return int.MaxValue;
        }

        public override void ClearGeneratedData()
        {
            base.ClearGeneratedData();

            _lastSeed = null;
        }

        public override List<string> GenerateValues(int numberOfRows)
        {
            List<string> ret = new List<string>(numberOfRows);
            // Only the first batch after a reset reads Seed; later batches resume from the stored
            // counter.
            if (_lastSeed == null) { _lastSeed = int.Parse(Data.Seed); }
            int step = int.Parse(Data.Step);

            for (int i = 0; i < numberOfRows; i++)
            {
                ret.Add(_lastSeed.ToString());
                _lastSeed += step;
            }

            return ret;
        }

        private long GetMaxColumnValue()
        {
            switch (Column.Type)
            {
                case ColumnDataType.TinyInt:
                    // TinyInt is unsigned, so its ceiling is 255.
                    return byte.MaxValue;
                case ColumnDataType.SmallInt:
                    return short.MaxValue;
                case ColumnDataType.Int:
                    return int.MaxValue;
                case ColumnDataType.BigInt:
                case ColumnDataType.Decimal:
                case ColumnDataType.Numeric:
                    return long.MaxValue;
                default:
                    throw new NotSupportedException();
            }
        }

        public override List<string> GetWarningMessages()
        {
            var ret = base.GetWarningMessages();
            if (ParentVM.GeneratorManager.SelectedOrder == GeneratorOrder.Random)
            {
                ret.Add(string.Format(Resources.Messages.Messages.WarningSequentialGeneratorInRandomOrder, Column.Name, GeneratorName));
            }

            return ret;
        }

        public override List<string> GetErrorMessages()
        {
            var ret = base.GetErrorMessages();
            if (CheckIdentityOverlowColumnMaxValue())
            {
                ret.Add(string.Format(Resources.Messages.Messages.ErrorIdentityValueOverflow, Column.Name));
            }

            return ret;
        }

        private bool CheckIdentityOverlowColumnMaxValue()
        {
            bool isValidStep = int.TryParse(Data.Step, out int step);
            bool isValidSeed = int.TryParse(Data.Seed, out int seed);

            if (isValidStep && isValidSeed)
            {
                long maxValue = GetMaxColumnValue();
                // Multiplies in long so that step times rows cannot overflow int. Step 10, 30 rows
                // and seed 1 give 301, which reaches the TinyInt limit of 255 and raises the
                // error. An unparseable Seed or Step returns false here and is reported by the
                // indexer instead.
                return (((long)step * NumberOfRows.Value) + seed) >= maxValue;
            }
            
            return false;
        }
    }
}
