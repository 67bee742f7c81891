/*
 * Random generator for GUID columns in which each value is a new GUID string. The number of unique
 * values is therefore reported as unlimited, and no compression adjustment is applied to the size
 * estimate. Values come from the base AddValues loop through a per-row delegate.
 */
using DataGenerator.Entities;
using DataGenerator.Entities.Generators;
using DataGenerator.Helpers;
using DataGenerator.Resources.Languages;
using DataGenerator.ViewModel.Columns;
using DataGenerator.ViewModel.Generators.Base;
using SharedComponents.WpfEntities;
using System;
using System.Collections.Generic;

namespace DataGenerator.ViewModel.Generators.GuidGen
{
    public class GuidRandomGeneratorViewModel
        : RandomGeneratorViewModel<GuidViewModel, GuidRandomEntity>
    {
        #region Properties

        public override GeneratorTemplate TemplateDetails => GetTemplateDetails(Languages.genGuidRandomDescription);

        #endregion

        #region Methods

        public GuidRandomGeneratorViewModel(GuidViewModel columnDetailContentVM)
            : base(columnDetailContentVM)
        { }

        public override AverageRecordSizeWpfEntity GetAverageRecordSizeInBytes()
        {
            // A GUID string in the default format always has 36 characters, so one sample gives
            // the exact length.
            int length = Guid.NewGuid().ToString().Length;
            return CalculateAverageInsertSizeIncludingNullsAndDefaults(length);
        }

        public override List<string> GenerateValues(int numberOfRows)
        {
            List<string> values = new List<string>(numberOfRows);

            Func<int, ValueWithKey> valueMethod =
                (int i) => new ValueWithKey(
                    newValue: Guid.NewGuid().ToString());

            AddValues(values, numberOfRows, valueMethod);

            return values;
        }

        public override int GetNumberOfUniqueValues()
        {
            // int.MaxValue is reported because each value is freshly generated and no finite pool
            // limits the count.
            return int.MaxValue;
        }
        /// <summary>
        /// Returns the size unchanged instead of applying the base calculation.
        /// </summary>
        protected override double CalculateAverageRecordSizeIncludingZipOption(double size)
        {
            // it is aleredy unique
            return size;
        }
        #endregion
    }
}
