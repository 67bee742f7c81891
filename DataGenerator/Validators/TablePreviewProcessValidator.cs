using DataGenerator.Entities;
using DataGenerator.Resources.Messages;
using DataGenerator.ViewModel.Operations;

namespace DataGenerator.Validators
{
    /// <summary>
    /// Validates the preview of a table: at least one column and the table's custom generators
    /// </summary>
    public class TablePreviewProcessValidator : PreviewProcessValidator
    {
        public TablePreviewProcessValidator(InsertViewModel insertVM, PreviewDataEntity result)
            : base(insertVM, result)
        {
        }

        public override bool Validate()
        {
            if (Result.ColumnsTypes.Count == 0)
            {
                // With no column types the method returns here, so neither custom generator nor
                // column checks run.
                return AddError(InsertVM, Messages.ErrorPreviewNotSelectedAnyColumn);
            }

            //the previewed table's columns come first
            ValidateCustomGenerator(Result.NeededColumns[0].Table);
            // Custom generators are checked before the base column checks.
            return base.Validate();
        }
    }
}
