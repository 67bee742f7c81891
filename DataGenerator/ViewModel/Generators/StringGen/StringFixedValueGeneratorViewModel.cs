/*
 * Validates the fixed value of a string column: FixedValue must have a length between 0 and the
 * column's MaxLength, and every other field falls through to the base validation.
 */
using DataGenerator.Entities.Generators;
using DataGenerator.Resources.Languages;
using DataGenerator.ViewModel.Columns;
using DataGenerator.ViewModel.Generators.Base;

namespace DataGenerator.ViewModel.Generators.StringGen
{
    public class StringFixedValueGeneratorViewModel : FixedValueGeneratorViewModel<StringViewModel>
    {
        public StringFixedValueGeneratorViewModel(StringViewModel columnDetailContentVM) : base(columnDetailContentVM) { }

        public override string this[string columnName]
        {
            get
            {
                if (columnName == nameof(Data.FixedValue))
                {
                    return Check(columnName)
                        .Length(0, Column.MaxLength);
                }
                return base[columnName];
            }
        }
    }
}
