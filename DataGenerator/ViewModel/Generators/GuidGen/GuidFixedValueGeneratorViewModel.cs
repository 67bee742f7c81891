/*
 * Fixed-value generator for GUID columns. It checks FixedValue as a GUID and can fill it with a
 * newly created one.
 */
using DataGenerator.ViewModel.Columns;
using System;
using DataGenerator.ViewModel.Generators.Base;

namespace DataGenerator.ViewModel.Generators.GuidGen
{
    public class GuidFixedValueGeneratorViewModel : FixedValueGeneratorViewModel<GuidViewModel>
    {
        #region Methods

        public GuidFixedValueGeneratorViewModel(GuidViewModel columnDetailContentVM)
            : base(columnDetailContentVM)
        {}

        override public string this[string columnName]
        {
            get
            {
                if (columnName == nameof(Data.FixedValue))
                {
                    // Only FixedValue gets the GUID check, and other properties use the base
                    // validation.
                    return Check(columnName, true).GuidValue();
                }

                return base[columnName];
            }
        }

        public void GenerateNew()
        {
            // Stored in the default "D" format: 32 hex digits with hyphens, 36 characters.
            Data.FixedValue = Guid.NewGuid().ToString(); 
        }
        #endregion
    }
}
