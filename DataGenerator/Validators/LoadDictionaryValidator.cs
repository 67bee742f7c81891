using System.Linq;
using DataGenerator.Resources.Messages;
using DataGenerator.ViewModel.DefinedValues;

namespace DataGenerator.Validators
{
    /// <summary>
    /// Validates the loaded dictionary data before the dictionaries are created
    /// </summary>
    public class LoadDictionaryValidator : BaseProcessValidator
    {
        private readonly LoadDictionaryViewModel _vm;

        public LoadDictionaryValidator(LoadDictionaryViewModel vm)
        {
            _vm = vm;
        }

        /// <summary>
        /// At least one column is included and each included column has a name and a type
        /// </summary>
        public override bool Validate()
        {
            // A null DictionaryData gives null here and reports the same error as having no
            // included column.
            var columns = _vm.DictionaryData?.Columns.Where(c => c.Included).ToList();
            if (columns == null || columns.Count == 0)
            {
                AddError(_vm, Messages.ErroLoadDataAtLeastOneColumnHasToBeSelected);
            }
            else
            {
                columns.ForEach(GetValidationErrors);
                // Missing names are checked separately from the per-column validation and add a
                // required-field error for Name.
                columns.Where(c => c.Name == null).ToList().ForEach(c => AddError(c, Messages.ErrorRequiredField, nameof(c.Name)));
            }

            return !MessageManager.HasErrors;
        }
    }
}
