/*
 * Lets a GUID column copy values from another column, listing only UniqueIdentifier as a matching
 * source type.
 */
using DataGenerator.ViewModel.Columns;
using DataGenerator.ViewModel.Generators.Base;
using SharedComponents.Common.Enums;
using System.Collections.Generic;

namespace DataGenerator.ViewModel.Generators.GuidGen
{
    public class GuidFromColumnGeneratorViewModel : FromColumnGeneratorViewModel<GuidViewModel>
    {
        #region Properties

        public override List<ColumnDataType> ValidMatchingTypes
        {
            get { return new List<ColumnDataType>() { ColumnDataType.UniqueIdentifier }; }
        }

        #endregion

        #region Methods

        public GuidFromColumnGeneratorViewModel(GuidViewModel columnDetailContentVM)
            : base(columnDetailContentVM)
        { }

        protected override void SetQuantityRestrictions()
        {
            // Default and upper bound for NumberOfDuplicates. The default of 500 is half the value
            // used by the integer and foreign-key variants, and the cap is the same.
            DefaultNumberOfDuplicates = 500;
            // over that it doesn't make sense to use such generator
            MaxNumberOfDuplicates = 10000;
        }

        #endregion
    }
}
