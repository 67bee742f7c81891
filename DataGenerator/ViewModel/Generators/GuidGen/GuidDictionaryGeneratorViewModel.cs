/*
 * Dictionary generator for GUID columns. Only dictionaries of the UniqueIdentifier type can be
 * chosen, and everything else comes from the base dictionary generator.
 */
using SharedComponents.Common.Enums;
using DataGenerator.ViewModel.Columns;
using DataGenerator.ViewModel.Generators.Base;
using System.Collections.Generic;

namespace DataGenerator.ViewModel.Generators.GuidGen
{
    public class GuidDictionaryGeneratorViewModel : DictionaryGeneratorViewModel<GuidViewModel>
    {
        #region Properties

        public override List<ColumnDataType> AllowedDictionaryDataTypes => new List<ColumnDataType>() { ColumnDataType.UniqueIdentifier };

        #endregion

        #region Methods

        public GuidDictionaryGeneratorViewModel(GuidViewModel columnDetailContentVM)
            : base(columnDetailContentVM)
        { }

        #endregion
    }
}
