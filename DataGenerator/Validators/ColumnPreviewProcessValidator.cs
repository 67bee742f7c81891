using DataGenerator.Entities;
using DataGenerator.Resources.Messages;
using DataGenerator.ViewModel.Operations;
using SharedComponents.WpfEntities;

namespace DataGenerator.Validators
{
    /// <summary>
    /// Validates the preview of one column: its table needs a number of rows
    /// </summary>
    public class ColumnPreviewProcessValidator : PreviewProcessValidator
    {
        protected ColumnWpfEntity Column { get; private set; }

        public ColumnPreviewProcessValidator(InsertViewModel insertVM, PreviewDataEntity result, ColumnWpfEntity column)
            : base(insertVM, result)
        {
            Column = column;
        }

        public override bool Validate()
        {
            // Returns at once, so without a number of rows the base checks never run.
            if (!Column.Table.NumberOfRows.HasValue)
            {
                return AddError(Column.Table, Messages.ErrorRequiredField, nameof(TableWpfEntity.NumberOfRows));
            }

            return base.Validate();
        }
    }
}
