/*
 * Dictionary-based generator for numeric columns. It limits which dictionary value types may feed
 * the column and passes the column's numeric bounds, as text, to the dictionary selection view
 * model.
 */
using System.Collections.Generic;
using SharedComponents.Common.Enums;
using DataGenerator.ViewModel.Columns;
using DataGenerator.ViewModel.DefinedValues;
using DataGenerator.ViewModel.Generators.Base;

namespace DataGenerator.ViewModel.Generators.NumericGen
{
    public class NumericDictionaryGeneratorViewModel : DictionaryGeneratorViewModel<NumericViewModel>
    {

        public NumericDictionaryGeneratorViewModel(NumericViewModel columnDetailContentVM)
            : base(columnDetailContentVM)
        {
        }

        #region ValuesTypeHandling

        /// <summary>
        /// Every listed numeric column type gets the same ten allowed dictionary types: four
        /// character types and six numeric ones. Decimal, Money, SmallMoney and Real are accepted
        /// as column types but are not in the list. Any other column type throws
        /// NotSupportedException. A new list is built on each read.
        /// </summary>
        public override List<ColumnDataType> AllowedDictionaryDataTypes
        {
            get
            {
                switch (Column.Type)
                {
                    case ColumnDataType.Int:
                    case ColumnDataType.TinyInt:
                    case ColumnDataType.SmallInt:
                    case ColumnDataType.BigInt:
                    case ColumnDataType.Float:
                    case ColumnDataType.Numeric:
                    case ColumnDataType.Decimal:
                    case ColumnDataType.Money:
                    case ColumnDataType.SmallMoney:
                    case ColumnDataType.Real:
                        return new List<ColumnDataType>
                        {
                            ColumnDataType.Char, ColumnDataType.NChar, ColumnDataType.NVarChar, ColumnDataType.VarChar,
                            ColumnDataType.Numeric, ColumnDataType.Int, ColumnDataType.Float, ColumnDataType.SmallInt, ColumnDataType.BigInt, ColumnDataType.TinyInt
                        };
                    default:
                        throw new System.NotSupportedException();

                }
            }
        }

        #endregion

        #region InitializationOfComponents

        /// <summary>
        /// Uses the base view model and adds the parent column's min and max, turned to strings
        /// with ToString, as its bounds.
        /// </summary>
        protected override DictionariesViewModel PrepareDictionariesVM()
        {
            var result = base.PrepareDictionariesVM();
            result.ReturnDictionaryMaxValue = ParentVM.GetMaxValue().ToString();
            result.ReturnDictionaryMinValue = ParentVM.GetMinValue().ToString();

            return result;
        }

        #endregion

    }
}
