/*
 * Generates a column filled with one fixed value. Rows chosen by the null and default percentages
 * get null entries, and every other row gets the value returned by the GetNewValue hook. The size
 * estimate uses the fixed value's length, with 0 when it is null, and the unique count is reported
 * as 1.
 */
using System.Collections.Generic;
using DataGenerator.Resources.Languages;
using DataGenerator.ViewModel.Details;
using DataGenerator.ViewModel.Generators.Base;
using DataGenerator.Entities.Generators;
using DataGenerator.Helpers;
using SharedComponents.WpfEntities;

namespace DataGenerator.ViewModel.Generators
{
    public class FixedValueGeneratorViewModel<ParentVMType> : NullAndDefaultGeneratorViewModel<ParentVMType, FixedEntity>, IFixedValueGeneratorViewModel
        where ParentVMType : ColumnDetailViewModel
    {
        public override string GeneratorName => Languages.genFixedValue;

        public override GeneratorTemplate TemplateDetails => GetTemplateDetails(Languages.genFixedValueDescription);

        public FixedValueGeneratorViewModel(ParentVMType columnDetailContentVM) : base(columnDetailContentVM)
        {

        }

        public override AverageRecordSizeWpfEntity GetAverageRecordSizeInBytes()
        {
            var fixedSize = Data.FixedValue?.Length ?? 0;
            return CalculateAverageInsertSizeIncludingNullsAndDefaults(fixedSize);
        }

        public override List<string> GenerateValues(int numberOfRows)
        {
            var values = new List<string>(numberOfRows);
            // Rows are filled directly rather than through AddValues, so no uniqueness check is
            // made.
            PrepareNullAndDefaultIndexes(numberOfRows);
            for (int i = 0; i < numberOfRows; i++)
            {
                if (TryAddNullAndDefaultValues(values, i))
                {
                    continue;
                }
                values.Add(GetNewValue(i));
            }
            return values;
        }

        public override int GetNumberOfUniqueValues()
        {
            return 1;
        }

        /// <summary>
        /// Receives the row's position in the batch; this version ignores it and returns
        /// Data.FixedValue, so derived classes can override it to vary the output per row.
        /// </summary>
        protected virtual string GetNewValue(int batchIndex)
        {
            return Data.FixedValue;
        }
    }
}
