/*
 * From-column generator for numeric columns. It sets how many duplicates are allowed by default
 * and at most. Its list of matching source column types is empty for every column type, including
 * the default case.
 */
using System.Collections.Generic;
using SharedComponents.Common.Enums;
using SharedComponents.Common.Helpers;
using DataGenerator.ViewModel.Columns;
using DataGenerator.ViewModel.Generators.Base;

namespace DataGenerator.ViewModel.Generators.NumericGen
{
    public class NumericFromColumnGeneratorViewModel : FromColumnGeneratorViewModel<NumericViewModel>
    {
        public NumericFromColumnGeneratorViewModel(NumericViewModel columnDetailContentVM)
            : base(columnDetailContentVM)
        {
        }

        /// <summary>
        /// Recomputed on every read, so each access yields a fresh list.
        /// </summary>
        public override List<ColumnDataType> ValidMatchingTypes => GetMatchingTypesDependingOnColumnType();

        /// <summary>
        /// Default of 1000 duplicates with an upper limit of 10000.
        /// </summary>
        protected override void SetQuantityRestrictions()
        {
            DefaultNumberOfDuplicates = 1000;
            MaxNumberOfDuplicates = 10000;
        }

        /// <summary>
        /// Every branch, including default, returns the same newly created empty list, so the
        /// column type does not change the result.
        /// </summary>
        private List<ColumnDataType> GetMatchingTypesDependingOnColumnType()
        {
            var invalidReturn = new List<ColumnDataType>();

            switch (Column.Type)
            {
                case ColumnDataType.Int:
                    return invalidReturn;

                case ColumnDataType.TinyInt:
                    return invalidReturn;

                case ColumnDataType.SmallInt:
                    return invalidReturn;

                case ColumnDataType.BigInt:
                    return invalidReturn;

                case ColumnDataType.Float:
                    return invalidReturn;

                case ColumnDataType.Numeric:
                    return invalidReturn;

                default:
                    return invalidReturn;
            }
        }
    }
}
