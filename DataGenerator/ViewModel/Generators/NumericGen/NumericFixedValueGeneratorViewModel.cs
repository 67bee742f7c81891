/*
 * Fixed-value generator for numeric columns that only adds a check of the fixed value against the
 * column's precision, scale and min/max bounds.
 */
using DataGenerator.ViewModel.Columns;
using DataGenerator.ViewModel.Generators.Base;

namespace DataGenerator.ViewModel.Generators.NumericGen
{
    public class NumericFixedValueGeneratorViewModel : FixedValueGeneratorViewModel<NumericViewModel>
    {
        public NumericFixedValueGeneratorViewModel(NumericViewModel columnDetailContentVM)
            : base(columnDetailContentVM)
        {
        }

        /// <summary>
        /// Only FixedValue gets the numeric check, with all limits taken from the column; every
        /// other property falls back to base rules.
        /// </summary>
        public override string this[string columnName] => columnName switch
        {
            nameof(Data.FixedValue) => Check(columnName).Numeric(Column.Precision, Column.Scale, ParentVM.GetMinValue(), ParentVM.GetMaxValue()),

            _ => base[columnName]
        };
    }
}
