/*
 * Dictionary generator for foreign-key columns. It accepts dictionaries of the four integer data
 * types and adds one foreign-key warning after the warnings the base dictionary generator returns.
 */
using SharedComponents.Common.Enums;
using DataGenerator.ViewModel.Columns;
using System.Collections.Generic;
using DataGenerator.ViewModel.Generators.Base;
using DataGenerator.Resources.Messages;

namespace DataGenerator.ViewModel.Generators.ForeignKeyGen
{
    public class ForeignKeyDictionaryGeneratorViewModel : DictionaryGeneratorViewModel<ForeignKeyViewModel>
    {
        #region Properties

        /// <summary>
        /// A new list is built on each read, so changing the returned list affects nothing else. It
        /// allows Int, BigInt, SmallInt and TinyInt dictionaries.
        /// </summary>
        public override List<ColumnDataType> AllowedDictionaryDataTypes => new List<ColumnDataType>
        { 
            ColumnDataType.Int, ColumnDataType.BigInt,
            ColumnDataType.SmallInt, ColumnDataType.TinyInt,
        };
        #endregion

        #region Methods

        public ForeignKeyDictionaryGeneratorViewModel(ForeignKeyViewModel columnDetailContentVM)
            : base(columnDetailContentVM)
        { }

        public override List<string> GetWarningMessages()
        {
            List<string> messages = base.GetWarningMessages();
            // Appended after the base messages, so this warning comes last. It is formatted with
            // the column name.
            messages.Add(string.Format(Messages.WarningFkWithDictionary, Column.Name));
            return messages;
        }
        #endregion
    }
}
