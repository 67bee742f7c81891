/*
 * Builds preview rows for a single column. It works out which columns and tables the preview
 * depends on and caps the preview size, then generates primary keys for those tables and values
 * for the column. Each value becomes a one-cell row, with default and null values marked. The
 * three overrides supply the preview process with the initial preview information, the filled
 * preview data and a validator bound to the previewed column.
 */
using DataGenerator.Entities;
using DataGenerator.Helpers;
using DataGenerator.ViewModel.Details;
using DataGenerator.ViewModel.Operations;
using DataLoaders.Entities.Db;
using DataLoaders.Helpers;
using SharedComponents.Common.Enums;
using SharedComponents.WpfEntities;
using System.Collections.Generic;
using System.Linq;
using DataGenerator.Validators;

namespace DataGenerator.Processes
{
    public class ColumnPreviewProcess : PreviewProcess
    {
        public ColumnDataPreviewViewModel ColumnPreviewVM { get; set; }
        /// <summary>
        /// Read through ColumnPreviewVM on every access, so it depends on the constructor having
        /// assigned ColumnPreviewVM.
        /// </summary>
        public ColumnDetailViewModel ColumnVM { get { return ColumnPreviewVM.ParentVM; } }

        public ColumnPreviewProcess(InsertViewModel insertVM, ColumnDataPreviewViewModel columnPreviewVM)
               : base(insertVM)
        {
            ColumnPreviewVM = columnPreviewVM;
        }

        protected override PreviewDataEntity GetInitialPreviewDataInformation()
        {
            PreviewDataEntity result = GetPreviewDataForColumn(ColumnVM);
            result.NeededColumns = GetColumnsNeededForPreviewOfColumnData(ColumnVM);
            // Several needed columns from one table collapse to a single entry, so each table is
            // handled once later on.
            result.NeededTables = result.NeededColumns.Select(x => x.Table).Distinct().ToList();
            // The size is taken from the previewed column's own table, not from the other needed
            // tables.
            result.PreviewSize = GetPreviewSize(ColumnVM.Column.Table);
            return result;
        }

        protected override PreviewDataEntity FillPreviewDataWithGeneratedValues(PreviewDataEntity data)
        {
            // Only the first configured preview column is used; it is looked up by name in the
            // preview table's column dictionary.
            ColumnWpfEntity column = ColumnPreviewVM.Table.Columns[ColumnPreviewVM.Columns[0].Name];
            List<string> valuesForColumn = GenerateDataForColumnPreview(data, column);
            FillDefaultValuesForPreviewResults(data, valuesForColumn);
            return data;
        }

        protected override PreviewProcessValidator GetPreviewValidator(InsertViewModel insertVM, PreviewDataEntity result)
        {
            return new ColumnPreviewProcessValidator(insertVM, result, ColumnVM.Column);
        }

        /// <summary>
        /// Wraps each generated value in its own row holding a single cell. An empty value list
        /// returns the data unchanged. BatchData is read at index i, so the batch prepared in
        /// GenerateDataForColumnPreview must hold at least values.Count entries.
        /// </summary>
        private PreviewDataEntity FillDefaultValuesForPreviewResults(PreviewDataEntity data, List<string> values)
        {
            if (values.Count == 0)
                return data;

            for (int i = 0; i < values.Count; i++)
            {
                ColumnEntity columnConf = ColumnPreviewVM.Columns[0];
                PreviewRowData row = new PreviewRowData();
                ColumnDetailViewModel columnVM = GetCachedColumnVM(ColumnPreviewVM.Table, columnConf);
                PreviewCellData cell = new PreviewCellData(columnConf.Name, values[i]);

                // The default check comes before the null check, so a default entry whose value is
                // null is shown as the formatted default rather than as null.
                if (columnVM.GeneratorManager.BatchData[i].IsDefault) { SetFormattedDefaultValue(columnVM, cell); }
                else if (cell.Value == null) { SetNullValue(cell); }

                row.Cells.Add(cell);
                data.Rows.Add(row);
            }
            return data;
        }

        /// <summary>
        /// Order matters: foreign-key helpers are set up first, then primary keys are generated for
        /// the needed tables, and only then is the previewed column's value list produced.
        /// </summary>
        private List<string> GenerateDataForColumnPreview(PreviewDataEntity data, ColumnWpfEntity column)
        {
            InitializeMultiColumnForeignKeyHelpers(data.NeededTables);
            GeneraGeneratePrimaryKeysForPreviewingTables(data, column);
            int valueNumber = GetColumnPreviewSize(column.Table, data);

            List<string> valuesForColumn = new List<string>();
            ColumnDetailViewModel columnVM = GetCachedColumnVM(column);
            // Primary key columns do not generate a new batch; they take the first valueNumber
            // entries of GeneratedAllValues. Take returns fewer values if fewer exist.
            if (column.IsPrimaryKey)
            {
                valuesForColumn = columnVM.GeneratedAllValues.Take(valueNumber).ToList();
            }
            else
            {
                //Generate the required number of values for this column
                columnVM.GeneratorManager.PrepareNewBatch(valueNumber);
                valuesForColumn = columnVM.GenerateValues(valueNumber);
            }

            return valuesForColumn;
        }

        /// <summary>
        /// Returns the smaller of the table's row count and the preview size, with a null row count
        /// treated as unlimited. For example, with a preview size of 10: null gives 10, 20 gives
        /// 10, and 5 gives 5.
        /// </summary>
        private int GetColumnPreviewSize(TableWpfEntity table, PreviewDataEntity data)
        {
            int? tableRowNum = table.NumberOfRows;
            int previewRowNum = data.PreviewSize;

            if (tableRowNum == null || tableRowNum > previewRowNum) { return data.PreviewSize; }
            else { return (int)tableRowNum; }
        }

        /// <summary>
        /// Every needed table other than the previewed column's table gets primary keys. The
        /// column's own table is added only when one of its needed columns is a primary key. The
        /// resulting list is handed to GeneratePrimaryKeysParallel in a single call.
        /// </summary>
        private void GeneraGeneratePrimaryKeysForPreviewingTables(PreviewDataEntity data, ColumnWpfEntity column)
        {
            List<TableWpfEntity> batchDataTables = new List<TableWpfEntity>();
            foreach (TableWpfEntity table in data.NeededTables)
            {
                if (table != column.Table)
                {
                    batchDataTables.Add(table);
                    continue;
                }

                if (data.NeededColumns.Any(c => c.Table == table && c.IsPrimaryKey)) { batchDataTables.Add(table); }
            }

            GeneratePrimaryKeysParallel(batchDataTables);
        }

        private List<ColumnWpfEntity> GetColumnsNeededForPreviewOfColumnData(ColumnDetailViewModel columnVM)
        {
            return GetColumnsNeededForPreviewOfColumns(new List<ColumnWpfEntity> { columnVM.Column });
        }

        /// <summary>
        /// Returns a fresh preview entity whose ColumnsTypes maps only the previewed column's name
        /// to its preview type; rows are added later.
        /// </summary>
        private PreviewDataEntity GetPreviewDataForColumn(ColumnDetailViewModel columnVM)
        {
            PreviewDataEntity result = new PreviewDataEntity();
            result.ColumnsTypes[columnVM.Column.Name] = GetPreviewColumnType(columnVM);
            return result;
        }
    }
}
