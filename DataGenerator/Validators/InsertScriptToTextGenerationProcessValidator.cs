using DataGenerator.ViewModel.Operations;
using SharedComponents.WpfEntities;
using System.Collections.Generic;
using System.Linq;

namespace DataGenerator.Validators
{
    /// <summary>
    /// Validates the selected tables and views before the insert script is generated
    /// </summary>
    public class InsertScriptToTextGenerationProcessValidator : InsertGenerationProcessValidator
    {
        /// <summary>
        /// Wraps the insert view model; all checks read the selected tables, missing tables and
        /// views from it.
        /// </summary>
        public InsertScriptToTextGenerationProcessValidator(InsertViewModel insertVM)
            : base(insertVM)
        {
        }

        public override bool Validate()
        {
            List<TableWpfEntity> tables = InsertVM.SelectedTables;

            foreach (TableWpfEntity table in tables)
            {
                //the indexer runs the number of rows check
                if (!string.IsNullOrEmpty(table[nameof(TableWpfEntity.NumberOfRows)]))
                {
                    // A table whose row count fails reports only its own errors; the column,
                    // custom generator and multi-column FK checks are skipped for it.
                    GetValidationErrors(table);
                    continue;
                }

                ValidateColumns(table.Columns.Values.ToList());
                ValidateCustomGenerator(table);
                ValidateMultiColumnFK(table);
            }

            ValidateViews();
            foreach (MissingTableWpfEntity missingTable in InsertVM.MissingTables)
            {
                AddError(missingTable.Table, "{0}", missingTable.Tooltip);
            }
            // The cross-table checks get every selected table, including those skipped above.
            CheckForOneToZeroEnoughValues(tables);
            CheckUniqueValues(tables);

            return !MessageManager.HasErrors;
        }
    }
}
