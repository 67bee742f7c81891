using DataGenerator.ViewModel.Details;
using DataGenerator.ViewModel.StartUp;
using SharedComponents.DataContainers.Common;
using SharedComponents.WpfEntities;
using System.Collections.Generic;

namespace DataGenerator.Helpers
{
    /// <summary>
    /// Class containing some information about primary keys.
    /// </summary>
    public class PrimaryKeyHelper
    {
        /// <summary>
        /// Database entity
        /// </summary>
        private DatabaseWpfEntity db;

        /// <summary>
        /// Dictionary with database tables as keys and its primary keys as values
        /// </summary>
        public Dictionary<TableWpfEntity, List<ColumnWpfEntity>> TableWithPkValues { get; set; }

        /// <summary>
        /// Counstructor
        /// </summary>
        /// <param name="db">Database entity</param>
        public PrimaryKeyHelper(DatabaseWpfEntity db)
        {
            this.db = db;
            // Built once at construction; tables added to the database later have no entry.
            FillTableWithPkValues();          
        }

        /// <summary>
        /// Method returns dictionary of primary keys for given table.
        /// </summary>
        /// <param name="table">Table for which we want to get the primary keys</param>
        /// <param name="totalIndex">Total index of the operation (index of the generated record).</param>
        /// <returns>Primary keys with their generated values</returns>
        public List<ValueEntity> GetPrimaryKeyValues(TableWpfEntity table, int totalIndex)
        {
            var pkValues = new List<ValueEntity>();

            foreach (var pkCol in GetPKColumnVMs(table))
            {               
                // Reads the whole-operation list, so totalIndex must be BatchNumber * batch size +
                // row index, not a batch-local index.
                string valUsed = pkCol.GeneratedAllValues[totalIndex];                
                pkValues.Add(new ValueEntity(pkCol.Column, valUsed));
            }

            return pkValues;
        }

        /// <summary>
        /// Returns VMs of primary keys for given table.
        /// </summary>
        /// <param name="table">Table for which we want to get the column VMs.</param>
        /// <returns>Primary keys VMs</returns>
        public List<ColumnDetailViewModel> GetPKColumnVMs(TableWpfEntity table)
        {
            List<ColumnDetailViewModel> pkColumnVMs = new List<ColumnDetailViewModel>();

            // The dictionary indexer throws KeyNotFoundException for a table not present at
            // construction.
            foreach (var pkCol in TableWithPkValues[table])
            {
                // Only checked (generated) key columns are returned; a table whose key columns are
                // all unchecked yields an empty list.
                if (pkCol.IsChecked)
                {
                    pkColumnVMs.Add(GetCachedColumnVM(pkCol));
                                        
                }

            }
            return pkColumnVMs;
        }

        /// <summary>
        /// Fill main dictionary which has all database tables as keys and its primary keys as values.
        /// </summary>
        private void FillTableWithPkValues()
        {
            TableWithPkValues = new Dictionary<TableWpfEntity, List<ColumnWpfEntity>>();

            foreach (TableWpfEntity table in db.Tables.Values)
            {
                var cols = new List<ColumnWpfEntity>();

                foreach (ColumnWpfEntity col in table.Columns.Values)
                {
                    // Every table gets an entry, even with no primary key, so lookups for known
                    // tables return an empty list instead of failing.
                    if (col.IsPrimaryKey)
                        cols.Add(col);
                }

                TableWithPkValues.Add(table, cols);
            }
        }
        private ColumnDetailViewModel GetCachedColumnVM(ColumnWpfEntity column)
        {
            // Resolved through the main window singleton, so its InsertVM must exist before any
            // lookup.
            return MainWindowViewModel.Instance.InsertVM.GetCachedColumnVM(column);
        }
    }
}
