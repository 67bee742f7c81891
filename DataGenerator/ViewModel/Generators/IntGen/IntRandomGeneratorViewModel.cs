/*
 * Random generator for integer columns that draws each value from the range held as strings in
 * Data.MinValue and Data.MaxValue. The bounds start from program defaults narrowed to the parent's
 * range, are checked by the indexer, and are parsed to long on every use. GenerateValues passes a
 * per-row delegate to the base AddValues loop. The size and uniqueness estimates are computed from
 * the same bounds.
 */
using DataGenerator.Entities;
using DataGenerator.Entities.Generators;
using DataGenerator.Helpers;
using DataGenerator.Resources.Languages;
using DataGenerator.ViewModel.Columns;
using DataGenerator.ViewModel.Generators.Base;
using SharedComponents.Common.Helpers;
using SharedComponents.WpfEntities;
using System;
using System.Collections.Generic;

namespace DataGenerator.ViewModel.Generators.IntGen
{
    public class IntRandomGeneratorViewModel
        : RandomGeneratorViewModel<IntViewModel, IntRandomEntity>
    {
        #region Properties

        public override GeneratorTemplate TemplateDetails => GetTemplateDetails(Languages.genIntRandomDescription);

        #endregion

        #region Methods

        public IntRandomGeneratorViewModel(IntViewModel columnDetailContentVM)
            : base(columnDetailContentVM)
        {
            // Setting the bounds in the constructor means the indexer and GenerateValues always
            // find parsable strings.
            Data.MinValue = GetDefaultMinValue();
            Data.MaxValue = GetDefaultMaxValue();
        }

        public override AverageRecordSizeWpfEntity GetAverageRecordSizeInBytes()
        {
            long minValue = long.Parse(Data.MinValue);
            // Example: bounds 0 and 1000 give (1000 - 0) / 2 = 500, an average length of 3
            // characters.
            int length = (((long.Parse(Data.MaxValue) - minValue) / 2).ToString()).Length;

            return CalculateAverageInsertSizeIncludingNullsAndDefaults(length);
        }

        public override List<string> GenerateValues(int numberOfRows)
        {
            List<string> values = new List<string>(numberOfRows);

            // long.Parse throws FormatException when a bound string is not a whole number.
            long min = long.Parse(Data.MinValue);
            long max = long.Parse(Data.MaxValue);

            // The upper bound is raised by one before it is passed to LongRandom. At long.MaxValue
            // the increment is skipped because it would overflow.
            if (max < long.MaxValue)
            {
                max++;
            }

            Func<int, ValueWithKey> valueMethod =
                (int i) => new ValueWithKey(
                    newValue: CommonHelper.LongRandom(min, max, Rand).ToString());

            AddValues(values, numberOfRows, valueMethod);

            return values;
        }


        public override int GetNumberOfUniqueValues()
        {
            long minValue = long.Parse(Data.MinValue);
            long maxValue = long.Parse(Data.MaxValue);

            // Capped at int.MaxValue when the range is wider than that. Otherwise the difference
            // itself is returned, so bounds 10 and 20 give 10.
            if (maxValue - minValue > int.MaxValue)
            { return int.MaxValue; }
            else
            { return (int)(maxValue - minValue); }
        }

        private string GetDefaultMaxValue()
        {
            long generatorMaxValue = ParentVM.GetMaxValue();
            // Picks the smaller of DefaultValues.NumericMaxValue and the parent's maximum, so the
            // default never exceeds the column's limit.
            if (DefaultValues.NumericMaxValue > generatorMaxValue)
            {
                return generatorMaxValue.ToString();
            }
            else
            {
                return ((long)DefaultValues.NumericMaxValue).ToString();
            }
        }

        private string GetDefaultMinValue()
        {
            long generatorMinValue = ParentVM.GetMinValue();
            // Mirrors GetDefaultMaxValue by picking the larger of the default minimum and the
            // parent's minimum.
            if (DefaultValues.NumericMinValue < generatorMinValue)
            {
                return generatorMinValue.ToString();
            }
            else
            {
                return ((long)DefaultValues.NumericMinValue).ToString();
            }
        }

        public override string this[string columnName]
        {
            get
            {
                if (columnName == nameof(Data.MinValue))
                {
                    // Raising a change for MaxValue whenever MinValue is validated makes the
                    // binding re-read MaxValue. Its check depends on MinValue.
                    OnPropertyChanged(nameof(Data.MaxValue));
                    return Check(columnName, true).Int(ParentVM.GetMinValue(), ParentVM.GetMaxValue());
                }

                if (columnName == nameof(Data.MaxValue))
                {
                    // MaxValue must fit the parent's range and then passes through BiggerNumber
                    // with MinValue as the other operand.
                    return Check(columnName, true).Int(ParentVM.GetMinValue(), ParentVM.GetMaxValue())
                        .BiggerNumber(Data.MinValue, nameof(Data.MinValue));
                }

                return base[columnName];
            }
        }
        #endregion
    }
}
