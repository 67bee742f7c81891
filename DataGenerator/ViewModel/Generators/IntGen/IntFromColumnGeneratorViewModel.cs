/*
 * Lets an integer column copy values from another column whose integer type is no wider than its
 * own. The matching lists are static and shared by all instances. One of them is picked by the
 * column's type each time ValidMatchingTypes is read.
 */
using DataGenerator.ViewModel.Columns;
using DataGenerator.ViewModel.Generators.Base;
using SharedComponents.Common.Enums;
using System.Collections.Generic;

namespace DataGenerator.ViewModel.Generators.IntGen
{
    public class IntFromColumnGeneratorViewModel : FromColumnGeneratorViewModel<IntViewModel>
    {
        #region Properties

        public override List<ColumnDataType> ValidMatchingTypes => GetMatchingTypesDependingOnColumnType();

        #endregion

        #region Methods

        public IntFromColumnGeneratorViewModel(IntViewModel columnDetailContentVM)
            : base(columnDetailContentVM)
        { }

        protected override void SetQuantityRestrictions()
        {
            // Default and upper bound for NumberOfDuplicates, the same values the foreign-key
            // variant uses.
            DefaultNumberOfDuplicates = 1000;
            // over that it doesn't make sense to use such generator
            MaxNumberOfDuplicates = 10000;
        }

        private List<ColumnDataType> GetMatchingTypesDependingOnColumnType()
        {
            // Example: an Int column accepts TinyInt, SmallInt and Int sources but not BigInt. A
            // non-integer column type gets a new empty list.
            switch (Column.Type)
            {
                case ColumnDataType.TinyInt: return _tinyIntMatchingTypes;
                case ColumnDataType.SmallInt: return _SmallIntMatchingTypes;
                case ColumnDataType.Int: return _IntMatchingTypes;
                case ColumnDataType.BigInt: return _BigIntMatchingTypes;
                default: return new List<ColumnDataType>();
            }
        }

        #endregion

        #region Types

        /// <summary>
        /// These lists are shared by every instance and returned as the same objects, not copies.
        /// </summary>
        private static List<ColumnDataType> _tinyIntMatchingTypes = new List<ColumnDataType>() { ColumnDataType.TinyInt };
        private static List<ColumnDataType> _SmallIntMatchingTypes = new List<ColumnDataType>() { ColumnDataType.TinyInt, ColumnDataType.SmallInt };
        private static List<ColumnDataType> _IntMatchingTypes = new List<ColumnDataType>() { ColumnDataType.TinyInt, ColumnDataType.SmallInt, ColumnDataType.Int };
        private static List<ColumnDataType> _BigIntMatchingTypes = new List<ColumnDataType>() { ColumnDataType.TinyInt, ColumnDataType.SmallInt, ColumnDataType.Int, ColumnDataType.BigInt };

        #endregion
    }
}
