/*
 * Configures the from-column generator for string columns by supplying ValidMatchingTypes, the
 * list of column data types accepted as a source column; the list comes from a private helper and
 * is rebuilt on every read of the property.
 */
using DataGenerator.Entities.Generators;
using DataGenerator.Helpers;
using DataGenerator.Resources.Languages;
using DataGenerator.ViewModel.Columns;
using DataGenerator.ViewModel.Generators.Base;
using SharedComponents.Common.Enums;
using System.Collections.Generic;

namespace DataGenerator.ViewModel.Generators.StringGen
{
    public class StringFromColumnGeneratorViewModel : FromColumnGeneratorViewModel<StringViewModel>
    {
        public override List<ColumnDataType> ValidMatchingTypes
        {
            get
            {
                return GetMatchingTypesDependingOnColumnType();
            }
        }

        public StringFromColumnGeneratorViewModel(StringViewModel columnDetailContentVM) : base(columnDetailContentVM) { }

        private List<ColumnDataType> GetMatchingTypesDependingOnColumnType()
        {
            return new List<ColumnDataType>();
        }
    }
}
