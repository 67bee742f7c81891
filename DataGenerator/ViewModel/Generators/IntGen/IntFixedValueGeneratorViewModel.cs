/*
 * Fixed-value generator for integer columns that checks FixedValue against bounds taken from the
 * parent column view model.
 */
using DataGenerator.ViewModel.Columns;
using DataGenerator.ViewModel.Generators.Base;

namespace DataGenerator.ViewModel.Generators.IntGen
{
    public class IntFixedValueGeneratorViewModel : FixedValueGeneratorViewModel<IntViewModel>
    {
        #region Methods

        public IntFixedValueGeneratorViewModel(IntViewModel columnDetailContentVM)
            : base(columnDetailContentVM)
        { }

        public override string this[string columnName]
        {
            get
            {
                if (columnName == nameof(Data.FixedValue))
                {
                    // The bounds come from ParentVM.GetMinValue and GetMaxValue, so the allowed
                    // range follows the parent column. Other properties use the base validation.
                    return Check(columnName, true)
                        .Int(ParentVM.GetMinValue(), ParentVM.GetMaxValue());
                }

                return base[columnName];
            }
        }

        #endregion
    }
}
