using DataGenerator.Entities;
using DataGenerator.Validators;
using DataGenerator.ViewModel.Details;
using DataGenerator.ViewModel.Operations;
using DataLoaders.Entities.Db;
using DataLoaders.Helpers;
using SharedComponents.Common.Enums;
using SharedComponents.DataContainers.Common;
using SharedComponents.Interfaces;
using SharedComponents.WpfEntities;
using System.Collections.Generic;

namespace DataGenerator.Processes
{
    /// <summary>
    /// Preview of the values a custom generator writes into its output columns
    /// </summary>
    public class CustomGeneratorPreviewProcess : PreviewProcess
    {
        protected CustomGeneratorDataPreviewViewModel CgPreviewVM { get; private set; }

        public CustomGeneratorPreviewProcess(InsertViewModel insertVM, CustomGeneratorDataPreviewViewModel cgPreviewVM)
            : base(insertVM)
        {
            CgPreviewVM = cgPreviewVM;
        }

        /// <summary>
        /// Every preview column is calculated. Only the generator's own table is needed, so keys of
        /// other tables are not prepared.
        /// </summary>
        protected override PreviewDataEntity GetInitialPreviewDataInformation()
        {
            var result = new PreviewDataEntity();

            foreach (ColumnEntity column in CgPreviewVM.Columns)
            {
                result.ColumnsTypes[column.Name] = PreviewColumnType.Calculated;
            }

            result.NeededColumns = CgPreviewVM.ParentVM.CgInfo.CustomGenerator.Outputs;
            result.NeededTables = new List<TableWpfEntity> { CgPreviewVM.Table };
            result.PreviewSize = GetPreviewSize(CgPreviewVM.Table);
            return result;
        }

        protected override PreviewDataEntity FillPreviewDataWithGeneratedValues(PreviewDataEntity data)
        {
            ICustomGenerator customGenerator = CgPreviewVM.ParentVM.CgInfo.CustomGenerator;

            // The generator runs once per preview row on a fresh row. That row holds placeholders
            // for the generator's outputs only, and FillRowData fills them in.
            for (int i = 0; i < data.PreviewSize; i++)
            {
                var row = new RowEntity(CgPreviewVM.Table);
                customGenerator.Outputs.ForEach(row.AddCustomGeneratorPlaceholder);
                customGenerator.FillRowData(row);

                var previewRow = new PreviewRowData();
                foreach (CellEntity cell in row.Cells)
                {
                    var previewCell = new PreviewCellData(cell.Column.Name, cell.Value);
                    // Null cells are marked through SetNullValue instead of showing their raw
                    // value.
                    if (cell.IsNullValue)
                        SetNullValue(previewCell);

                    previewRow.Cells.Add(previewCell);
                }

                data.Rows.Add(previewRow);
            }

            return data;
        }

        /// <summary>
        /// Uses the table validator, because the preview covers a table's outputs rather than one
        /// column.
        /// </summary>
        protected override PreviewProcessValidator GetPreviewValidator(InsertViewModel insertVM, PreviewDataEntity result)
        {
            return new TablePreviewProcessValidator(insertVM, result);
        }
    }
}
