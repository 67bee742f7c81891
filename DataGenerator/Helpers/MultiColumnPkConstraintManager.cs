using DataGenerator.ViewModel.Details;
using SharedComponents.DataContainers.Common;
using SharedComponents.WpfEntities;
using System.Collections.Generic;

namespace DataGenerator.Helpers
{
    /// <summary>
    /// Class for managing multicolumn primary keys constraints.
    /// </summary>
    public class MultiColumnPkConstraintManager : MultipleColumnUniqueConstraintManager
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="data">Table script data.</param>
        public MultiColumnPkConstraintManager(TableScriptData data) : base(data)
        {
        }

        /// <summary>
        /// Fills unique constraints dictionary.
        /// Filters multicolumn primary keys and pairs primary keys constraints with hashsets for the values.
        /// </summary>
        /// <param name="table">Table whose constraints are prepared.</param>
        protected override void PrepareConstraints(TableWpfEntity table)
        {
            // Inverse of the base filter: only primary keys spanning at least two columns are
            // tracked, and all other unique constraints are ignored here.
            Constraints = new Dictionary<UniqueConstraintWpfEntity, HashSet<string>>();
            foreach (var constraint in table.UniqueConstraints)
            {
                if (constraint.IsPrimaryKeyConstraint && constraint.Columns.Count >= 2)
                {
                    Constraints.Add(constraint, new HashSet<string>());
                }
            }
        }

        /// <summary>
        /// Regenerate value for give columnVM this method is more specific for PKs so other then base calls GenerateNewValue method on columnVM.
        /// And also updates all values and batch values dictionaries in column detail VM.
        /// </summary>
        /// <param name="row">Row with unique constraint duplicates</param>
        /// <param name="columnVM">Column that we want to regenerate.</param>
        /// <returns>Regenerated value</returns>
        protected override string RegenerateValue(RowEntity row, ColumnDetailViewModel columnVM)
        {
            // Always generates a fresh value, with no custom generator path, and writes it to both
            // the batch slot and the whole-operation slot so lookups by total index (such as
            // primary key values) see the regenerated value.
            var newValue = columnVM.GenerateNewValue(TableData);
            // Total index is BatchNumber * batch size + BatchIndex, e.g. batch 2 with size 1000 at
            // index 5 gives 2005.
            var index = TableData.GetTotalOperationNumber();
            columnVM.GeneratedBatchValues[TableData.BatchIndex] = newValue;
            columnVM.GeneratedAllValues[index] = newValue;
            return newValue;
        }


        /// <summary>
        /// Checks whether it is possible to regenerate column.
        /// </summary>
        /// <param name="row">Row with unique constraint duplicates</param>
        /// <param name="columnVM">Column vm that we want to verify.</param>
        /// <returns>True if is possible to regenerate column, otherwise false.</returns>
        protected override bool CanRegenerateValue(RowEntity row, ColumnDetailViewModel columnVM)
        {
            // Only order-dependent dictionary generators block regeneration here; unchecked,
            // primary key and multi-column FK columns are allowed, unlike the base.
            if(IsUsingDictionaryWithImportantOrderOfValues(columnVM))
            {
                return false;
            }
            return true;
        }

    }
}
