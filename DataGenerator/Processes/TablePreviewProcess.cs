/*
 * Builds the data shown in a table preview. It takes the preview's columns, records a display type
 * for each, and gathers every column and table their generation depends on. It then generates
 * sample rows through a single TableScriptData batch and turns each row into preview cells. These
 * overrides plug into PreviewProcess, which also receives a table-specific validator from this
 * class.
 */
using System.Collections.Generic;
using System.Linq;
using DataGenerator.Common.Helper;
using DataGenerator.Entities;
using DataGenerator.Helpers;
using SharedComponents.Common.Enums;
using SharedComponents.WpfEntities;
using DataLoaders.Entities.Db;
using DataLoaders.Helpers;
using DataGenerator.ViewModel.Details;
using DataGenerator.ViewModel.StartUp;
using SharedComponents.DataContainers.Common;
using DataGenerator.Validators;
using DataGenerator.ViewModel.Operations;

namespace DataGenerator.Processes
{
    public class TablePreviewProcess : PreviewProcess
    {
        protected TableDataPreviewViewModel TablePreviewVM { get; private set; }

        public TablePreviewProcess(InsertViewModel insertVM, TableDataPreviewViewModel tablePreviewVM)
            : base(insertVM)
        {
            this.TablePreviewVM = tablePreviewVM;
        }

        protected override PreviewDataEntity GetInitialPreviewDataInformation()
        {
            var result = new PreviewDataEntity();
            var columns = new List<ColumnWpfEntity>();

            foreach (ColumnEntity column in this.TablePreviewVM.Columns)
            {
                // The preview column is matched by name to its entity in the parent view model's
                // table, and its cached column view model supplies the preview type.
                var wpfColumn = this.TablePreviewVM.ParentVM.Table.Columns[column.Name];
                var columnVM = this.InsertVM.GetCachedColumnVM(wpfColumn);
                result.ColumnsTypes[column.Name] = this.GetPreviewColumnType(columnVM);

                columns.Add(wpfColumn);
            }

            result.NeededColumns = GetColumnsNeededForPreviewOfColumns(columns);
            // Needed tables come from the needed columns' owners with duplicates removed, so a
            // table referenced by several columns appears once.
            result.NeededTables = result.NeededColumns.Select(x => x.Table).Distinct().ToList();
            result.PreviewSize = GetPreviewSize(this.TablePreviewVM.Table);
            return result;
        }

        protected override PreviewDataEntity FillPreviewDataWithGeneratedValues(PreviewDataEntity data)
        {
            var wpfTableColumns = this.GetWpfColumns();

            var rows = GenerateDataForTablePreview(data, this.TablePreviewVM.Table, wpfTableColumns);
            foreach (var row in rows)
            {
                var previewRow = new PreviewRowData();

                // Cells are added in the order of the preview's columns and read from the
                // generated row by column name.
                for (int i = 0; i < wpfTableColumns.Count; i++)
                {
                    var cell = row[wpfTableColumns[i].Name];
                    var previewCell = new PreviewCellData(wpfTableColumns[i].Name, cell.Value);

                    var columnVM = GetCachedColumnVM(wpfTableColumns[i]);

                    // Default values get formatted text from the column view model, and null
                    // values are marked as null. Any other cell keeps the raw generated value
                    // given to its constructor.
                    if (cell.IsDefaultValue)
                        this.SetFormattedDefaultValue(columnVM, previewCell);
                    else if (cell.IsNullValue)
                        this.SetNullValue(previewCell);

                    previewRow.Cells.Add(previewCell);
                }

                data.Rows.Add(previewRow);
            }

            return data;
        }

        protected override PreviewProcessValidator GetPreviewValidator(InsertViewModel insertVM, PreviewDataEntity result)
        {
            return new TablePreviewProcessValidator(insertVM, result);
        }

        private List<ColumnWpfEntity> GetWpfColumns()
        {
            var result = new List<ColumnWpfEntity>();

            foreach (ColumnEntity column in this.TablePreviewVM.Columns)
            {
                result.Add(this.TablePreviewVM.Table.Columns[column.Name]);
            }

            return result;
        }

        private List<RowEntity> GenerateDataForTablePreview(PreviewDataEntity previewData, TableWpfEntity table, List<ColumnWpfEntity> columns)
        {
            var returnData = new List<RowEntity>();

            // Multi-column foreign-key helpers and primary keys for all needed tables are set up
            // before the preview table's batch is prepared and generated.
            this.InitializeMultiColumnForeignKeyHelpers(previewData.NeededTables);

            this.GeneratePrimaryKeysParallel(previewData.NeededTables);

            var tableData = PrepareTableScriptDataForTablePreview(previewData.PreviewSize, table, columns);

            this.GenerateColumnBatchData(tableData);

            // Each pass points BatchIndex at one position in the generated batch, so a preview
            // size of 10 reads indices 0 through 9. Custom generators then fill the row, and the
            // row is adjusted for multi-column uniqueness before it is kept.
            for (int i = 0; i < tableData.NumberOfDataToGenerate; i++)
            {
                tableData.BatchIndex = i;
                var row = this.GetRowData(tableData);
                this.FillRowDataByCustomGenerator(tableData, row);
                this.EnsureUniquenessOnMultipleColumns(tableData, row);
                returnData.Add(row);
            }

            return returnData;
        }

        private TableScriptData PrepareTableScriptDataForTablePreview(int previewSize, TableWpfEntity table, List<ColumnWpfEntity> columns)
        {
            // BatchNumber 0 together with NumberOfDataToGenerate equal to the preview size makes
            // the whole preview a single batch.
            var tableData = new TableScriptData(table)
            {
                Columns = this.InsertVM.GetCachedColumnVM(columns),
                BatchNumber = 0,
                NumberOfDataToGenerate = previewSize,
                PrimaryKeyColumns = this.GetPrimaryKeyColumns(table)
            };

            // The uniqueness manager is built from the finished tableData, after its columns and
            // key columns are set. PrepareDataForNewBatch then runs before the caller generates
            // column batch data.
            tableData.MultipleColumnUniqueConstraintManager = new MultipleColumnUniqueConstraintManager(tableData);
            tableData.PrepareDataForNewBatch();

            return tableData;
        }
    }
}
