/*
 * Dictionary generator for integer columns whose allowed dictionary types depend on the column's
 * own width. A dictionary qualifies only when its integer type is no wider than the column's type.
 */
using SharedComponents.Common.Enums;
using DataGenerator.ViewModel.Columns;
using System;
using System.Collections.Generic;
using DataGenerator.ViewModel.Generators.Base;

namespace DataGenerator.ViewModel.Generators.IntGen
{
    public class IntDictionaryGeneratorViewModel : DictionaryGeneratorViewModel<IntViewModel>
    {
        #region Properties

        public override List<ColumnDataType> AllowedDictionaryDataTypes
        {
            get
            {
                // Example: a SmallInt column accepts TinyInt and SmallInt dictionaries, so each
                // dictionary value fits the column. Any other column type throws
                // NotSupportedException on read.
                switch (Column.Type)
                {
                    case ColumnDataType.TinyInt:
                        return new List<ColumnDataType> { ColumnDataType.TinyInt };
                    case ColumnDataType.SmallInt:
                        return new List<ColumnDataType> { ColumnDataType.TinyInt, ColumnDataType.SmallInt };
                    case ColumnDataType.Int:
                        return new List<ColumnDataType> { ColumnDataType.TinyInt, ColumnDataType.SmallInt, ColumnDataType.Int };
                    case ColumnDataType.BigInt:
                        return new List<ColumnDataType> { ColumnDataType.TinyInt, ColumnDataType.SmallInt, ColumnDataType.Int, ColumnDataType.BigInt };
                    default:
                        throw new NotSupportedException();
                }
            }
        }

        #endregion

        #region Methods

        public IntDictionaryGeneratorViewModel(IntViewModel columnDetailContentVM)
            : base(columnDetailContentVM)
        { }

        #endregion
    }
}
