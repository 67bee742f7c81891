using DataGenerator.Entities;
using DataGenerator.ViewModel.Operations;

namespace DataGenerator.Validators
{
    /// <summary>
    /// Validates the columns needed for a preview, checked or not
    /// </summary>
    public class PreviewProcessValidator : InsertGenerationProcessValidator
    {
        protected PreviewDataEntity Result { get; private set; }

        public PreviewProcessValidator(InsertViewModel insertVM, PreviewDataEntity result)
            : base(insertVM)
        {
            Result = result;
            // Set before Validate runs so the base column checks know they are serving a preview.
            IsPreviewing = true;
        }

        public override bool Validate()
        {
            // Only the columns the preview needs are checked, whether or not they are selected.
            ValidateColumns(Result.NeededColumns);
            return !MessageManager.HasErrors;
        }
    }
}
