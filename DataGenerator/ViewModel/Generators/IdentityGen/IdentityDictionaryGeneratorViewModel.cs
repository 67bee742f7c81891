/*
 * Dictionary-based value source for identity columns, limited to the four integer column types. It
 * keeps the base dictionary behaviour and adds one warning, naming the column, whenever a
 * dictionary feeds an identity column.
 */
using DataGenerator.Entities;
using DataGenerator.Resources.Languages;
using SharedComponents.Common.Enums;
using System.Collections.Generic;

namespace DataGenerator.ViewModel.Generators.IdentityGen
{
    public class IdentityDictionaryGeneratorViewModel : Base.DictionaryGeneratorViewModel<Columns.IdentityViewModel>
    {
        public override List<ColumnDataType> AllowedDictionaryDataTypes => new List<ColumnDataType>
        {
             ColumnDataType.Int,
             ColumnDataType.BigInt,
             ColumnDataType.SmallInt,
             ColumnDataType.TinyInt
        };

        public IdentityDictionaryGeneratorViewModel(Columns.IdentityViewModel columnDetailContentVM) : base(columnDetailContentVM)
        {

        }

        /// <summary>
        /// Appends to the base warnings rather than replacing them, so the shared checks still
        /// appear.
        /// </summary>
        public override List<string> GetWarningMessages()
        {
            List<string> warnings = base.GetWarningMessages();
            warnings.Add(string.Format(Resources.Messages.Messages.WarningIdentityWithDictionary, Column.Name));
            
            return warnings;
        }
    }
}
