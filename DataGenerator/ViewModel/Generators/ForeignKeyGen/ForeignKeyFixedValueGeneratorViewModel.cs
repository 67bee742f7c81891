/*
 * Fixed-value generator for foreign-key columns. It replaces the validation of FixedValue with
 * Check's integer rule and leaves every other property to the base validator.
 */
using DataGenerator.ViewModel.Columns;
using DataGenerator.ViewModel.Generators.Base;

namespace DataGenerator.ViewModel.Generators.ForeignKeyGen
{
    public class ForeignKeyFixedValueGeneratorViewModel : FixedValueGeneratorViewModel<ForeignKeyViewModel>
    {
        #region Methods

        public ForeignKeyFixedValueGeneratorViewModel(ForeignKeyViewModel columnDetailContentVM)
            : base(columnDetailContentVM)
        { }

        public override string this[string columnName]
        {
            get
            {
                if (columnName == nameof(Data.FixedValue))
                {
                    // FixedValue goes through Check's Int rule with the argument 1. Any other
                    // property name falls through to the base indexer.
                    return Check(columnName, true)
                        .Int(1);
                }

                return base[columnName];
            }
        }

        #endregion
    }
}
