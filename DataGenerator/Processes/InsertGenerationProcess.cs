/*
 * Holds the shared steps of processes that produce insert data, working through the
 * InsertViewModel's cached column and custom-generator view models. It seeds and clears
 * generators, generates batch values per column, and assembles a RowEntity for the batch index
 * currently set on TableScriptData. It also enforces uniqueness across multi-column primary keys
 * and orders tables into levels by required foreign keys. Two pieces of shared state drive the
 * results: TableScriptData.BatchIndex selects which generated value is read, and TableInsertOrder
 * decides whether a nullable foreign key is written in the insert or as an update.
 */
using DataGenerator.Helpers;
using DataGenerator.ViewModel.Columns;
using DataGenerator.ViewModel.Details;
using DataGenerator.ViewModel.Operations;
using DataGenerator.ViewModel.Progress;
using SharedComponents.Common.Enums;
using SharedComponents.DataContainers.Common;
using SharedComponents.WpfEntities;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using SharedComponents.WpfEntities.Base;
using SharedComponents.Interfaces;

namespace DataGenerator.Processes
{
    public abstract class InsertGenerationProcess : BaseProcess
    {
        /// <summary>
        /// Maps each table to its insert position, where a lower number means the table is inserted
        /// earlier. When this is null, IsAlreadyInsertedFkTable returns false for every column.
        /// </summary>
        protected Dictionary<TableWpfEntity, int> TableInsertOrder { get; set; }

        protected InsertViewModel InsertVM { get; private set; }

        public InsertGenerationProcess(InsertViewModel insertVM)
        {
            InsertVM = insertVM;
        }

        /// <summary>
        /// Resets seeds for every column of every table and for every custom generator in the
        /// database. Tables whose custom generator list is null are handled for their columns only.
        /// </summary>
        protected void InitializeSeeds()
        {
            foreach (TableWpfEntity table in InsertVM.Database.Tables.Values)
            {
                foreach (ColumnWpfEntity column in table.Columns.Values)
                {
                    ColumnDetailViewModel columnVM = GetCachedColumnVM(column);
                    columnVM.InitializeSeeds();
                }

                if (table.CustomGeneratorsList.CustomGenerators != null)
                    foreach (CustomGeneratorInfoWpfEntity cg in table.CustomGeneratorsList.CustomGenerators)
                    {
                        CustomGeneratorDetailViewModel cgVM = InsertVM.GetCachedDetailVM<CustomGeneratorDetailViewModel>(cg);
                        cgVM.InitializeSeeds();
                    }
            }
        }

        protected virtual void ClearGeneratedData()
        {
            foreach (TableWpfEntity table in InsertVM.Database.Tables.Values)
            {
                ClearGeneratedData(table);
            }
        }

        /// <summary>
        /// Column data is cleared first. When the custom generator list is null the method returns
        /// after the columns, so custom generators are never touched in that case.
        /// </summary>
        protected virtual void ClearGeneratedData(TableWpfEntity table)
        {
            foreach (ColumnWpfEntity column in table.Columns.Values)
            {
                ColumnDetailViewModel columnVM = GetCachedColumnVM(column);
                columnVM.ClearGeneratedData();
            }

            if (table.CustomGeneratorsList.CustomGenerators == null)
            {
                return;
            }

            foreach (CustomGeneratorInfoWpfEntity customGeneratorInfo in table.CustomGeneratorsList.CustomGenerators)
            {
                IBaseGenerator customGenerator = customGeneratorInfo.CustomGenerator;
                customGenerator.ClearGeneratedData();
            }
        }

        protected ColumnDetailViewModel GetCachedColumnVM(ColumnWpfEntity column)
        {
            return InsertVM.GetCachedColumnVM(column);
        }

        protected List<ColumnDetailViewModel> GetPKColumnVMs(TableWpfEntity table)
        {
            return InsertVM.PkHelper.GetPKColumnVMs(table);
        }

        /// <summary>
        /// Generates one batch of NumberOfDataToGenerate values per column. Primary key columns
        /// whose complete value set is already cached are skipped, because GetGeneratedValue reads
        /// those from GeneratedAllValues instead of the batch.
        /// </summary>
        protected void GenerateColumnBatchData(TableScriptData data)
        {
            foreach (ColumnDetailViewModel columnVM in data.Columns)
            {
                //Skip columns whose values are already generated and cached
                if (columnVM.IsAllPKDataGeneratedAndCached) { continue; }

                //Generate the data for this column, rows of custom generators included: values are read by the row's batch index
                int numberOfRowsToActuallyGenerateForColumn = data.NumberOfDataToGenerate;

                // A count of zero or less generates nothing and leaves the column's previous batch
                // in place.
                if (numberOfRowsToActuallyGenerateForColumn > 0)
                    columnVM.GenerateBatchValues(numberOfRowsToActuallyGenerateForColumn);
            }
        }

        protected void EnsureUniquenessOnMultipleColumns(TableScriptData data, RowEntity row)
        {
            data.MultipleColumnUniqueConstraintManager.CheckUniqueConstraintsOnMultipleColumns(row, InsertVM);
        }

        /// <summary>
        /// Every primary key column gets a fresh batch of the same size, so a given batch index
        /// refers to the same row across all key columns.
        /// </summary>
        protected void GeneratePkBatchValues(List<ColumnDetailViewModel> pks, TableScriptData data, int group)
        {
            foreach (ColumnDetailViewModel pk in pks)
            {
                pk.GenerateBatchValues(data.NumberOfDataToGenerate);
            }

            EnsureUniquenessOfPkConstraintsOnMultipleColumns(pks, data, group);
        }

        protected void EnsureUniquenessOfPkConstraintsOnMultipleColumns(List<ColumnDetailViewModel> pks, TableScriptData data, int group)
        {
            // A single-column key needs no cross-column check.
            if (pks.Count < 2) { return; }
            for (int i = 0; i < data.NumberOfDataToGenerate; i++)
            {
                // BatchIndex must be set before the row is built, because GetGeneratedValue reads
                // values at data.BatchIndex. After the loop, BatchIndex is left at the last row
                // index.
                data.BatchIndex = i;
                RowEntity row = GetRowOnlyWithPkColumns(pks, data);
                EnsureUniquenessOnMultipleColumns(data, row);
            }
        }

        protected List<ColumnDetailViewModel> GetPrimaryKeyColumns(TableWpfEntity table)
        {
            List<ColumnWpfEntity> pkColumns = table.Columns.Where(x => x.Value.IsPrimaryKey).Select(x => x.Value).ToList();
            return InsertVM.GetCachedColumnVM(pkColumns);
        }

        /// <summary>
        /// Attaches a MultiColumnForeignKeyHelper to the view model of each foreign key's child
        /// column. An ungrouped key gets its own helper, while keys that share a group number
        /// within one table share a single instance. For example, keys A and B in group 1 share one
        /// helper and an ungrouped key C gets another. Because the group dictionary is rebuilt per
        /// table, the same group number in two tables yields separate helpers.
        /// </summary>
        protected void InitializeMultiColumnForeignKeyHelpers(List<TableWpfEntity> tables)
        {
            foreach (TableWpfEntity table in tables)
            {
                Dictionary<int, MultiColumnForeignKeyHelper> groupHelpers = new Dictionary<int, MultiColumnForeignKeyHelper>();
                foreach (ForeignKeyWpfEntity fk in table.ForeignKeys)
                {
                    // The cast assumes the child column's cached view model is a
                    // ForeignKeyViewModel.
                    ForeignKeyViewModel columnVM = GetCachedColumnVM(fk.EndTwoColumn) as ForeignKeyViewModel;

                    if (!fk.Group.HasValue) { columnVM.MultiColumnFkHelper = new MultiColumnForeignKeyHelper(); continue; }

                    if (groupHelpers.ContainsKey(fk.Group.Value)) { columnVM.MultiColumnFkHelper = groupHelpers[fk.Group.Value]; continue; }

                    MultiColumnForeignKeyHelper helper = new MultiColumnForeignKeyHelper();
                    groupHelpers.Add(fk.Group.Value, helper);
                    columnVM.MultiColumnFkHelper = helper;
                }
            }
        }

        protected RowEntity GetRowData(TableScriptData data)
        {
            RowEntity row = new RowEntity(data.Table);

            foreach (ColumnDetailViewModel columnVM in data.Columns)
            {
                if (data.IsGeneratedByCustomGenerator(columnVM))
                {
                    row.AddCustomGeneratorPlaceholder(columnVM.Column);
                    continue;
                }

                string valueToAdd = GetGeneratedValue(columnVM, data);

                OperationType operationType = GetOperationTypeForColumn(columnVM);
                if (operationType == OperationType.Insert)
                {
                    if (IsColumnWithDefaultValue(data, columnVM))
                    {
                        row.AddDefaultValue(columnVM.Column);
                        continue;
                    }
                    if (columnVM.Column.IsAutoGenerated)
                    {
                        row.AddAutoGeneratedColumn(columnVM.Column);
                        continue;
                    }
                }

                row.AddValue(columnVM.Column, valueToAdd, operationType);
            }

            return row;
        }

        /// <summary>
        /// Each custom generator used for the row fills its part of the row in place, replacing the
        /// placeholders that GetRowData added.
        /// </summary>
        protected void FillRowDataByCustomGenerator(TableScriptData data, RowEntity row)
        {
            foreach (CustomGeneratorDetailViewModel cg in data.GetCgsUsedForRow())
            {
                cg.CgInfo.CustomGenerator.FillRowData(row);
            }
        }

        /// <summary>
        /// Primary keys are never treated as defaults. For other columns, the batch entry at the
        /// current BatchIndex decides.
        /// </summary>
        protected bool IsColumnWithDefaultValue(TableScriptData data, ColumnDetailViewModel columnVM)
        {
            //Column cannot be PK
            if (columnVM.Column.IsPrimaryKey) { return false; }

            //Current value is a Default value
            if (columnVM.GeneratorManager.BatchData[data.BatchIndex].IsDefault) { return true; }

            return false;
        }

        /// <summary>
        /// Fully cached primary key columns are indexed by the total operation number, so their
        /// values continue across batches. All other columns are indexed by the position within the
        /// current batch.
        /// </summary>
        protected string GetGeneratedValue(ColumnDetailViewModel column, TableScriptData data)
        {
            if (column.IsAllPKDataGeneratedAndCached)
            {
                int totalOperations = data.GetTotalOperationNumber();
                return column.GeneratedAllValues[totalOperations];
            }

            return column.GeneratedBatchValues[data.BatchIndex];
        }

        /// <summary>
        /// Assigns levels in passes. Each pass takes every unleveled table whose required foreign
        /// keys all point to tables leveled in earlier passes. For example, if Orders requires
        /// Customers and Customers requires nothing, Customers gets level 0 and Orders level 1. The
        /// dictionary is updated only after a pass finishes, so two tables found in the same pass
        /// never depend on each other. The loop ends once the number of leveled tables reaches
        /// tables.Count.
        /// </summary>
        protected virtual Dictionary<int, List<TableWpfEntity>> GroupTablesWithPkAsFKByDependencyLevel(List<TableWpfEntity> tables)
        {
            Dictionary<TableWpfEntity, int> tablesWithDependencyLevel = new Dictionary<TableWpfEntity, int>();
            int processedItemsCount = 0;
            int currentLevelIndex = 0;
            do
            {
                List<TableWpfEntity> currentLevelTables = GetTablesInLevel(tables, tablesWithDependencyLevel);
                processedItemsCount += currentLevelTables.Count;
                foreach (TableWpfEntity table in currentLevelTables) { tablesWithDependencyLevel.Add(table, currentLevelIndex); }
                currentLevelIndex++;
            }
            while (processedItemsCount < tables.Count);

            return GroupTablesByPkDependencyLevel(tablesWithDependencyLevel);
        }

        private List<TableWpfEntity> GetTablesInLevel(List<TableWpfEntity> tables, Dictionary<TableWpfEntity, int> alreadyProcessedTables)
        {
            List<TableWpfEntity> currentLevelTables = new List<TableWpfEntity>();
            foreach (TableWpfEntity table in tables)
            {
                //Do not process already processed tables
                if (alreadyProcessedTables.ContainsKey(table)) { continue; }

                // Starts as true, so a table without any foreign key columns qualifies in the
                // first pass.
                bool tableHasRequiredFKToAlreadyProcessedTable = true;
                foreach (ColumnWpfEntity column in table.Columns.Values)
                {
                    if (!column.IsForeignKey) { continue; }

                    foreach (ForeignKeyWpfEntity fk in table.ForeignKeys)
                    {
                        // Hierarchy keys never hold a table back.
                        if (fk.Relationship == ForeignKeyType.Hierarchy) { continue; }

                        if (fk.EndTwoColumn != column) { continue; }

                        // A nullable column without a default value does not block its table.
                        if (column.IsNullable && !column.HasDefaultValue) { continue; }

                        //Skip tables that have required Foreign keys pointing to other tables which are still not processed
                        if (InsertVM.IsRequiredFK(fk, column) && !alreadyProcessedTables.ContainsKey(fk.EndOneTable))
                        {
                            tableHasRequiredFKToAlreadyProcessedTable = false; break;
                        }
                    }

                    if (!tableHasRequiredFKToAlreadyProcessedTable) { break; }
                }
                if (tableHasRequiredFKToAlreadyProcessedTable) { currentLevelTables.Add(table); }
            }
            return currentLevelTables;
        }

        /// <summary>
        /// Turns the table-to-level map into level-to-tables lists and returns them sorted by
        /// ascending level.
        /// </summary>
        private Dictionary<int, List<TableWpfEntity>> GroupTablesByPkDependencyLevel(Dictionary<TableWpfEntity, int> tablesWithDependencyLevel)
        {
            Dictionary<int, List<TableWpfEntity>> result = new Dictionary<int, List<TableWpfEntity>>();
            foreach (KeyValuePair<TableWpfEntity, int> x in tablesWithDependencyLevel)
            {
                if (result.ContainsKey(x.Value)) { result[x.Value].Add(x.Key); continue; }

                result.Add(x.Value, new List<TableWpfEntity> { x.Key });
            }

            return result.OrderBy(x => x.Key).ToDictionary(k => k.Key, v => v.Value);
        }

        /// <summary>
        /// Returns true when every foreign key linking two primary key columns is OneToZero. It
        /// also returns true when the table has no such keys, because All is true on an empty
        /// sequence.
        /// </summary>
        private bool IsPkFkPointingToOneTable(List<ColumnDetailViewModel> pks, TableScriptData data)
        {
            return data.Table.ForeignKeys.Where(fk => fk.EndOneColumn.IsPrimaryKey && fk.EndTwoColumn.IsPrimaryKey).ToList()
                                         .All(x => x.Relationship == ForeignKeyType.OneToZero);
        }

        private RowEntity GetRowOnlyWithPkColumns(List<ColumnDetailViewModel> pks, TableScriptData data)
        {
            RowEntity row = new RowEntity(data.Table);
            foreach (ColumnDetailViewModel columnVM in pks)
            {
                string value = GetGeneratedValue(columnVM, data);
                row.AddValue(columnVM.Column, value, OperationType.Insert);
            }
            return row;
        }

        /// <summary>
        /// A nullable foreign key whose referenced table has not been inserted yet is written as an
        /// update. Every other column is part of the insert.
        /// </summary>
        private OperationType GetOperationTypeForColumn(ColumnDetailViewModel column)
        {
            if (IsNotRequiredFK(column.Column) && !IsAlreadyInsertedFkTable(column)) { return OperationType.Update; }

            return OperationType.Insert;
        }

        private bool IsAlreadyInsertedFkTable(ColumnDetailViewModel column)
        {
            if (TableInsertOrder == null) { return false; } //Not set for column previews

            ForeignKeyWpfEntity fk = column.Column.Table.ForeignKeys.FirstOrDefault(x => x.EndTwoColumn == column.Column);
            // Hierarchy keys count as already inserted, so their columns stay in the insert.
            if (fk.Relationship == ForeignKeyType.Hierarchy) { return true; }

            TableWpfEntity otherTable = fk.EndOneTable;
            int otherTableOrder = TableInsertOrder[otherTable];
            int thisTableOrder = TableInsertOrder[column.Column.Table];

            // With Customers at order 0 and Orders at order 1, the foreign key in Orders returns
            // true because 0 < 1. Equal orders return false, which turns the column into an
            // update.
            if (otherTableOrder < thisTableOrder) { return true; }

            return false;
        }

        private bool IsNotRequiredFK(ColumnWpfEntity column)
        {
            return (column.IsForeignKey && column.IsNullable);
        }
    }
}
