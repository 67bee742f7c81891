/*
 * Generates T-SQL that deletes a table's rows together with the rows that reference them through
 * foreign keys, either detaching dependants by setting nullable FK columns to NULL or deleting
 * them. GenerateDeleteScript walks dependent tables depth-first into separate update and delete
 * operation lists and concatenates their scripts, then also builds a dependency tree for display.
 * GenerateDeleteScriptForSubQuery builds the same tree and seeds a #M temp table from the caller's
 * subquery. It then writes one temp table of primary keys per dependant table and emits UPDATEs,
 * dependant DELETEs and finally the main DELETE. The group dictionary and the delete-path set are
 * instance state, reset at the start of each public call and read and written by the helpers
 * during that call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DataGenerator.Operations;
using SharedComponents.Common.Enums;
using SharedComponents.Common.Extensions;
using SharedComponents.Common.Logging;
using SharedComponents.DataContainers.Common;
using SharedComponents.WpfEntities;
using DataGenerator.Resources.Messages;

namespace SharedComponents.Common.Logic
{
    public class DeleteManager
    {
        private const int MAX_ALLOWED_DEPENDENCIES = 128; //Arbitrary number, just something so in SP generation it doesn't throw OutOfMemory Exception because possibly some circular reference is found through Joins

        /// <summary>
        /// Keyed by table FullName, so every path that reaches the same table shares one group and
        /// one temp table; recreated at the start of each generation and handed to the returned
        /// model as Groups.
        /// </summary>
        private Dictionary<string, TableVariableGroup> _grouppedDepTablesDict;
        /// <summary>
        /// Not reset between calls; every TableVariable gets its TableAlias from it, and those
        /// aliases name the tables inside the generated FROM, UPDATE and DELETE clauses.
        /// </summary>
        private AliasCalculator _aliasCalc = new AliasCalculator();
        /// <summary>
        /// Tables on the current recursion path of GetOperationDuringDelete; a table is removed
        /// once it is finished, so cycles are stopped while a table reached again through another
        /// branch is still walked.
        /// </summary>
        private HashSet<TableWpfEntity> _tablesInDeletePath;

        /// <summary>
        /// Read only by ShouldUseTruncate in the operation-based path; the subquery path never
        /// truncates.
        /// </summary>
        public bool UseTruncate { get; set; }

        /// <summary>
        /// Order matters: the tree is filled before validation and before the groups are read, and
        /// #M is written first because every first-level dependant joins to it. Exceptions from the
        /// tree walk, such as NotSupportedException, propagate here, unlike in
        /// FillTreeDataForDelete. The subquery must return columns named like the main table's
        /// primary keys, because the final DELETE joins #M on those names.
        /// </summary>
        public ConditionalDeleteModel GenerateDeleteScriptForSubQuery(TableWpfEntity table, string subQuery)
        {
            _grouppedDepTablesDict = new Dictionary<string, TableVariableGroup>();
            ConditionalDeleteModel deleteData = GetDeleteInitialData(table);
            FillDependantTableVariablesData(deleteData.MainTable, deleteData);
            ValidateDeleteData(deleteData, deleteData.DependantTables);

            StringBuilder sbVariables = CreateFirstVariableWithWhere(deleteData.MainTable, subQuery);

            // Each child's SELECT joins to an ancestor's temp table, so that ancestor's
            // declaration has to come earlier in the script; the groups are written in descending
            // MinOrder.
            List<TableVariableGroup> reverseGroups = _grouppedDepTablesDict.Values.OrderByDescending(x => x.MinOrder).ToList();
            foreach (TableVariableGroup variableGroup in reverseGroups)
            {
                AppendTableVariable(sbVariables, variableGroup, deleteData);
            }
            // Ascending order now: statements for the deepest dependants come before those of
            // their ancestors, so referencing rows are nulled or removed before the rows they
            // point to.
            reverseGroups.Reverse();
            StringBuilder sb = new StringBuilder();
            StringBuilder sbDeletes = new StringBuilder();
            foreach (TableVariableGroup variableGroup in reverseGroups)
            {
                AppendTableVariableUpdate(sb, variableGroup);
                AppendTableVariableDelete(sbDeletes, variableGroup);
            }
            // All UPDATEs precede all DELETEs, and the main table's DELETE is appended last, after
            // every dependant row is gone.
            sb.Append(sbDeletes);
            // Wrapped in a one-entry group whose entry has no Parent, which
            // IsMainTableOrHasDeletions treats as the main table, so it is deleted by primary key
            // against #M.
            AppendTableVariableDelete(sb, deleteData.MainTable);
            deleteData.TableVariableDeclarationScript = sbVariables.ToString();
            deleteData.DeleteScript = sb.ToString();
            deleteData.Groups = _grouppedDepTablesDict;

            return deleteData;
        }

        /// <summary>
        /// Failures are stored in TreeGenerationError and sent to telemetry instead of being
        /// thrown, so the script built by GenerateDeleteScript is still returned when the tree
        /// cannot be built.
        /// </summary>
        private void FillTreeDataForDelete(DeleteModel deleteData)
        {
            try
            {
                FillDependantTableVariablesData(deleteData.MainTable, deleteData);
                ClearUpdateOperationIfHasAlsoDelete(deleteData.MainTable);
            }
            catch (Exception e)
            {
                deleteData.TreeGenerationError = e.ToString();
                Telemetry.Exception(e, TelemetryGroupExt.Delete, "DeleteTree", null);
            }
        }

        /// <summary>
        /// Children are cleaned before the RemoveAll, so a child whose updates were just cleared
        /// and that has no deletes is pruned. RemoveAll checks only a child's own operations, so a
        /// child without operations is dropped together with everything below it.
        /// </summary>
        private void ClearUpdateOperationIfHasAlsoDelete(DeleteDependantTable depTable)
        {
            if (depTable == null)
            {
                return;
            }
            if (ShouldClearUpdateOperationsForDelete(depTable))
            {
                depTable.UpdateOperations.Clear();
            }
            foreach (DeleteDependantTable subTable in depTable.DependantTables)
            {
                ClearUpdateOperationIfHasAlsoDelete(subTable);
            }
            depTable.DependantTables.RemoveAll(x => x.DeleteOperations.IsEmpty() && x.UpdateOperations.IsEmpty());
        }

        /// <summary>
        /// True when the table already has delete operations, since deleted rows need no FK
        /// nulling, or when the first FK of its first update operation links the table to itself;
        /// only that first FK is inspected.
        /// </summary>
        private static bool ShouldClearUpdateOperationsForDelete(DeleteDependantTable depTable)
        {
            if (depTable.DeleteOperations.HasItems())
            {
                return true;
            }
            ForeignKeyWpfEntity fk = depTable.UpdateOperations.FirstOrDefault()?.Fks.FirstOrDefault();
            if (fk != null && fk.EndOneTable == fk.EndTwoTable && fk.EndOneTable == depTable.TableVariable.Table)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Null input yields null, not an empty model. Both paths run on the same table: the
        /// operation lists produce the script, and the tree walk adds its groups to the dictionary
        /// that is then exposed as Groups.
        /// </summary>
        public DeleteModel GenerateDeleteScript(TableWpfEntity table)
        {
            if (table == null)
            {
                return null;
            }
            DeleteModel data = GenerateDeleteScript(new List<TableWpfEntity>() { table });
            FillTreeDataForDelete(data);
            data.Groups = _grouppedDepTablesDict;

            return data;
        }

        /// <summary>
        /// Only the first table supplies the model's main variable, but every table in the list is
        /// walked. The script is the concatenation of each operation's own script in the order
        /// GetAllOperations returns them.
        /// </summary>
        public DeleteModel GenerateDeleteScript(List<TableWpfEntity> tables)
        {
            _grouppedDepTablesDict = new Dictionary<string, TableVariableGroup>();
            _tablesInDeletePath = new HashSet<TableWpfEntity>();
            DeleteModel model = new DeleteModel(CreateTableVariableWithGroup(tables.FirstOrDefault(), null));
            GetOperationDuringDelete(tables, model);
            model.DeleteScript = GetDeleteScript(model.GetAllOperations());

            return model;
        }

        private void ValidateDeleteData(ConditionalDeleteModel deleteData, List<DeleteDependantTable> dependantTables)
        {
            ValidateDeleteData(deleteData.MainTable.TableVariable, null);
            foreach (DeleteDependantTable dependantTable in dependantTables)
            {
                ValidateDeleteData(dependantTable.TableVariable, dependantTable);
            }
        }

        /// <summary>
        /// The main table always needs a primary key because the final DELETE joins #M on it. A
        /// dependant needs one only when it has delete operations, since its temp table holds its
        /// key columns; update-only dependants are joined by their FK columns.
        /// </summary>
        private void ValidateDeleteData(TableVariable tableInfo, DeleteDependantTable dependantTable)
        {
            if (tableInfo.PrimaryKeys.IsEmpty())
            {
                if (dependantTable == null || dependantTable.DeleteOperations.HasItems())
                {
                    NotSupported(Messages.ExDeleteWithoutPk, tableInfo.Table.FullName);
                }
            }
        }

        private ConditionalDeleteModel GetDeleteInitialData(TableWpfEntity table)
        {
            return new ConditionalDeleteModel(CreateTableVariableWithGroup(table, "M"));
        }

        /// <summary>
        /// Dictionary.Add throws on a FullName already present, so this is called once per
        /// generation, right after the dictionary is recreated.
        /// </summary>
        private TableVariable CreateTableVariableWithGroup(TableWpfEntity table, string alias)
        {
            TableVariable tableVariable = new TableVariable(table) { Alias = alias }; //alias: M - main table
            tableVariable.TableAlias = _aliasCalc.CalculateAlias(table, null);
            TableVariableGroup group = new TableVariableGroup()
            {
                Variable = tableVariable,
            };
            _grouppedDepTablesDict.Add(tableVariable.Table.FullName, group);
            tableVariable.Group = group;
            return tableVariable;
        }

        /// <summary>
        /// Produces "SELECT * INTO #M FROM(", a line break, the subquery and ") AS X;", capturing
        /// the main table's candidate rows before any dependant is read.
        /// </summary>
        private StringBuilder CreateFirstVariableWithWhere(DeleteDependantTable deleteInfo, string whereCondition)
        {
            StringBuilder sbVariables = new StringBuilder();
            sbVariables.AppendLine("SELECT * INTO #" + deleteInfo.TableVariable.Alias + " FROM(");
            sbVariables.AppendLine(whereCondition + ") AS X;");
            return sbVariables;
        }

        /// <summary>
        /// The counters live on the model and are pre-incremented, so the first nullable dependant
        /// becomes U1 and the first non-nullable one D1, numbered independently; an alias already
        /// set, such as M, is kept.
        /// </summary>
        private void FillRecordAlias(DeleteDependantTable record, ConditionalDeleteModel data)
        {
            if (!string.IsNullOrEmpty(record.TableVariable.Alias))
            {
                return;
            }

            if (AreAllDependentNullable(record.TableAsDependant))
            {
                record.TableVariable.Alias = "U" + (++data.UpdateNumber);
            }
            else
            {
                record.TableVariable.Alias = "D" + (++data.DeleteNumber);
            }
        }

        /// <summary>
        /// If every FK of the entry's delete operations is a PK column and they all share one
        /// dependant table, its rows can be deleted by joining straight to the parent's temp table,
        /// and it goes to ReferencingTableFkIsAlsoPk. Otherwise any entry with operations goes to
        /// ReferencingTables, whose entries get their own temp table. An entry with no operations
        /// joins the group but neither list.
        /// </summary>
        private void ManageTableVariableGroups(DeleteDependantTable deleteTable)
        {
            string tableFullName = deleteTable.TableVariable.Table.FullName;
            TableVariableGroup group;
            if (!_grouppedDepTablesDict.TryGetValue(tableFullName, out group))
            {
                group = new TableVariableGroup()
                {
                    Variable = deleteTable.TableVariable
                };
                _grouppedDepTablesDict.Add(tableFullName, group);
            }
            deleteTable.TableVariable.Group = group;
            List<ForeignKeyWpfEntity> fks = deleteTable.DeleteOperations.SelectMany(d => d.Fks).ToList();
            if (AreAllFksAlsoPksPointingSameTable(fks))
            {
                if (!IsGroupContainingDependantTable(group.ReferencingTableFkIsAlsoPk, deleteTable))
                {
                    group.ReferencingTableFkIsAlsoPk.Add(deleteTable);
                }
            }
            else if (deleteTable.DeleteOperations?.Count > 0
                || deleteTable.UpdateOperations?.Count > 0)
            {
                if (!IsGroupContainingDependantTable(group.ReferencingTables, deleteTable))
                {
                    group.ReferencingTables.Add(deleteTable);
                }
            }
        }

        /// <summary>
        /// Duplicates are entries for the same table with the same set of delete-operation FKs,
        /// compared both ways. Because only delete FKs are compared, two update-only entries for
        /// one table both have empty sets and count as duplicates.
        /// </summary>
        private bool IsGroupContainingDependantTable(List<DeleteDependantTable> tables, DeleteDependantTable newTable)
        {
            List<ForeignKeyWpfEntity> newTableFks = newTable.DeleteOperations.SelectMany(d => d.Fks).ToList();
            return tables.Any(t => t.TableVariable.Table == newTable.TableVariable.Table && t.DeleteOperations.SelectMany(d => d.Fks).All(f => newTableFks.Contains(f))
                && newTableFks.All(f => t.DeleteOperations.SelectMany(d => d.Fks).Contains(f)));
        }

        /// <summary>
        /// A table that references itself through at least one non-nullable column cannot be
        /// detached by nulling, so FillDependantTableVariablesData rejects it.
        /// </summary>
        private bool IsNonNullableHierarchicalRelation(TableVariable tableInfo, DependentTableWpfEntity depTable)
        {
            if (depTable.Table == tableInfo.Table)
            {
                return depTable.DependentColumns.Any(c => !c.IsNullable);
            }
            return false;
        }

        private void NotSupported(string message, params object[] parameters)
        {

            throw new NotSupportedException(string.Format(message, parameters));
        }

        /// <summary>
        /// Each join becomes exactly one operation: if every FK column on the dependant side
        /// (EndTwoColumn) is nullable it is an update, otherwise a delete. Example: a two-column FK
        /// with one non-nullable column yields a delete operation.
        /// </summary>
        private void FillJoinsData(DeleteDependantTable record)
        {
            foreach (JoinEntity join in record.TableAsDependant.Joins)
            {
                if (join.Fks.All(fk => fk.EndTwoColumn.IsNullable))
                {
                    SingleDependantOperation depOperation = new SingleDependantOperation(record.TableVariable.Group, join.Fks, false);
                    record.UpdateOperations.Add(depOperation);
                }
                else
                {
                    SingleDependantOperation depOperation = new SingleDependantOperation(record.TableVariable.Group, join.Fks, true);
                    record.DeleteOperations.Add(depOperation);
                }
            }
        }

        private bool IsLeastDependantTable(DependentTableWpfEntity depTable)
        {
            return AreAllDependentNullable(depTable) || depTable.Table.DependentTables == null || depTable.Table.DependentTables.Count == 0;
        }

        /// <summary>
        /// Iteration is raised once per expanded table and never lowered, so the limit bounds the
        /// total number of expansions in one walk, not its depth.
        /// </summary>
        private void FillDependantTableVariablesData(DeleteDependantTable deleteTable, BaseDeleteModel data)
        {
            if (data.Iteration > MAX_ALLOWED_DEPENDENCIES)
            {
                NotSupported(Messages.ExTooManyDependenciesProbablyCircular);
            }
            if (deleteTable.TableVariable.Table.DependentTables == null)
            {
                return;
            }
            data.Iteration++;
            foreach (DependentTableWpfEntity dependentTable in deleteTable.TableVariable.Table.DependentTables)
            {
                if (dependentTable.Table == null)
                {
                    continue;
                }
                if (IsNonNullableHierarchicalRelation(deleteTable.TableVariable, dependentTable))
                {
                    NotSupported(Messages.ExDeleteHierarchicalNotNullable, deleteTable.TableVariable.Table.FullName);
                }

                // Every visit creates a new DeleteDependantTable, even for a table already seen;
                // ManageTableVariableGroups merges them by FullName.
                TableVariable tableVariable = new TableVariable(dependentTable.Table);
                tableVariable.TableAlias = _aliasCalc.CalculateAlias(tableVariable.Table, null);
                DeleteDependantTable dependantTable = new DeleteDependantTable(tableVariable);
                dependantTable.Parent = deleteTable;
                dependantTable.Parent?.DependantTables.Add(dependantTable);
                dependantTable.TableAsDependant = dependentTable;
                // Must run before ManageTableVariableGroups, which classifies the entry by the
                // delete and update operations created here. Recursion stops at dependants whose
                // columns are all nullable or that have no dependants.
                FillJoinsData(dependantTable);
                ManageTableVariableGroups(dependantTable);
                if (!IsLeastDependantTable(dependentTable))
                {
                    FillDependantTableVariablesData(dependantTable, data);
                }
                // Assigned after the recursive call, so descendants are numbered first: with
                // children A (parent of C) and B, the orders come out C < A < B.
                data.DeleteOrder++;
                dependantTable.DeleteOrder = data.DeleteOrder;
            }
        }

        /// <summary>
        /// Dependents needing further recursion are walked before the parent's own delete is added,
        /// so in Deletes a table follows the tables that reference it. AddDeleteOperation keeps the
        /// first entry per FullName, so a table reached again keeps its earlier position.
        /// </summary>
        private void GetOperationDuringDelete(List<TableWpfEntity> tablesToRemove, DeleteModel model)
        {
            foreach (TableWpfEntity table in tablesToRemove)
            {
                if (!_tablesInDeletePath.Add(table))
                {
                    continue;
                }
                List<TableWpfEntity> tablesToDelete = new List<TableWpfEntity>();
                foreach (DependentTableWpfEntity dependent in table.DependentTables)
                {
                    if (table == dependent.Table) //delete from same table
                    {
                        continue;
                    }
                    // Dependents whose columns are all nullable are detached by update and not
                    // walked further.
                    if (AreAllDependentNullable(dependent))
                    {
                        AddUpdateOperationForNullableOrDefault(model.Updates, dependent);
                        continue;
                    }
                    if (ShouldAddDeleteOperationForDependentTable(table, dependent))
                    {
                        AddDeleteOperation(model.Deletes, dependent.Table);
                    }
                    else
                    {
                        tablesToDelete.Add(dependent.Table);
                    }
                }
                if (tablesToDelete.Count > 0)
                {
                    GetOperationDuringDelete(tablesToDelete, model);
                }
                AddDeleteOperation(model.Deletes, table);
                _tablesInDeletePath.Remove(table);
            }
        }

        private string GetDeleteScript(List<BaseOperation> operations)
        {
            StringBuilder sb = new StringBuilder();
            foreach (BaseOperation operation in operations)
            {
                sb.Append(operation.GenerateScript());
            }
            return sb.ToString();
        }

        /// <summary>
        /// An empty DependentColumns list counts as all nullable, because TrueForAll returns true
        /// for an empty list.
        /// </summary>
        private bool AreAllDependentNullable(DependentTableWpfEntity dependent)
        {
            return dependent.DependentColumns.TrueForAll(c => c.IsNullable);
        }

        /// <summary>
        /// Nullable columns are set to null and the others to the column's DefaultValue; an
        /// operation already present for the same table FullName and column is not added again.
        /// </summary>
        private void AddUpdateOperationForNullableOrDefault(List<UpdateOperation> updates, DependentTableWpfEntity dependent)
        {
            foreach (ColumnWpfEntity foreignKeyColumn in dependent.DependentColumns)
            {
                if (!IsUpdateAlreadyIncluded(updates, foreignKeyColumn, dependent))
                {
                    UpdateOperation updateOp = null;
                    if (foreignKeyColumn.IsNullable)
                    {
                        updateOp = new UpdateOperation(dependent.Table, foreignKeyColumn, null);
                    }
                    else
                    {
                        updateOp = new UpdateOperation(dependent.Table, foreignKeyColumn, foreignKeyColumn.DefaultValue);
                    }
                    updateOp.UseFullScriptNotation = true;
                    updates.Add(updateOp);
                }
            }
        }

        private bool IsUpdateAlreadyIncluded(List<UpdateOperation> updates, ColumnWpfEntity foreignKeyColumn, DependentTableWpfEntity dependent)
        {
            return updates.Where(u => u.Table.FullName == dependent.Table.FullName && u.Columns.Any(c => c.Column == foreignKeyColumn)).Any();
        }

        /// <summary>
        /// At most one delete per table FullName; a later request for a table already listed is
        /// ignored.
        /// </summary>
        private void AddDeleteOperation(List<DeleteOperation> deletes, TableWpfEntity table)
        {
            DeleteOperation existingDelete = deletes.Find(x => x.Table.FullName == table.FullName);
            if (existingDelete == null)
            {
                bool useTruncate = ShouldUseTruncate(table);
                deletes.Add(new DeleteOperation(table, useTruncate));
            }
        }

        /// <summary>
        /// Truncate is chosen only when enabled and the table has neither dependent tables nor
        /// triggers.
        /// </summary>
        private bool ShouldUseTruncate(TableWpfEntity table)
        {
            if (!UseTruncate)
            {
                return false;
            }
            if (table.DependentTables.Count > 0)
            {
                return false;
            }
            if (table.TriggersList.Triggers.Count > 0)
            {
                return false;
            }
            return true;
        }

        private bool ShouldAddDeleteOperationForDependentTable(TableWpfEntity currentTable, DependentTableWpfEntity dependent)
        {
            if (dependent.Table.DependentTables.Count == 0)
            {
                return true; //is leaf table
            }
            if (currentTable == dependent.Table)
            {
                return true; //self referencing table
            }
            return false;
        }
        /// <summary>
        /// Example for FK column ParentId referencing Id, with parent temp table #D1: "UPDATE [t]
        /// SET [t].[ParentId] = NULL FROM T [t] JOIN #D1 ON [t].[ParentId] = #D1.[Id];". The alias
        /// is read from the direct Parent, without the ancestor walk GetJoinConditions uses, so the
        /// parent must own a temp table.
        /// </summary>
        private void AppendTableVariableUpdate(StringBuilder sb, DeleteDependantTable deleteInfo)
        {
            if (deleteInfo.UpdateOperations.IsEmpty())
            {
                return;
            }
            string previousTableAlias = deleteInfo.Parent.TableVariable.Alias; //Should be not null
            string tableAlias = deleteInfo.TableVariable.TableAlias;
            foreach (SingleDependantOperation depOper in deleteInfo.UpdateOperations)
            {
                sb.Append("UPDATE [" + tableAlias + "] SET ");
                foreach (ForeignKeyWpfEntity fk in depOper.Fks)
                {
                    sb.Append("[" + tableAlias + "].[" + fk.EndTwoColumn.Name + "] = NULL");
                    if (fk != depOper.Fks.Last())
                    {
                        sb.Append(",");
                    }
                    sb.Append(" ");
                }
                depOper.FromWithJoinClause = GetUpdateCountQuery(deleteInfo, depOper.Fks, previousTableAlias, tableAlias);
                sb.Append(depOper.FromWithJoinClause);
                sb.AppendLine(";");
            }
        }

        /// <summary>
        /// Matches each dependant FK column (EndTwoColumn) to the referenced column (EndOneColumn)
        /// in the parent temp table, joined with AND for composite keys.
        /// </summary>
        private string GetUpdateCountQuery(DeleteDependantTable deleteInfo, List<ForeignKeyWpfEntity> fkGroup, string alias, string tableAlias)
        {
            string sb = "FROM " + deleteInfo.TableVariable.Table.FullName + " [" + tableAlias + "] JOIN #" + alias + " ON ";
            foreach (ForeignKeyWpfEntity fk in fkGroup)
            {
                sb += "[" + tableAlias + "].[" + fk.EndTwoColumn.Name + "] = #" + alias + ".[" + fk.EndOneColumn.Name + "]";
                if (fk != fkGroup.Last())
                {
                    sb += " AND ";
                }
            }
            return sb;
        }

        /// <summary>
        /// The first delete operation of the group opens "SELECT * INTO #alias FROM(" and each
        /// further one adds "UNION SELECT DISTINCT" of the same keys, so rows reached through
        /// several paths land in one temp table once. ") AS X;" is written only if something was
        /// appended, so groups without deletes leave no text.
        /// </summary>
        private void AppendTableVariable(StringBuilder sbVariables, TableVariableGroup variableGroup, ConditionalDeleteModel deleteData)
        {
            int i = 0;
            int originalLength = sbVariables.Length;
            foreach (DeleteDependantTable deleteInfo in variableGroup.ReferencingTables)
            {
                if (deleteInfo.DeleteOperations.IsEmpty())
                {
                    continue;
                }
                foreach (SingleDependantOperation depOper in deleteInfo.DeleteOperations)
                {
                    if (i == 0)
                    {
                        // Only the entry that opens the temp table receives an alias; the group's
                        // other entries get none, so their children reach a temp table through the
                        // ancestor walk in GetJoinConditions.
                        FillRecordAlias(deleteInfo, deleteData);
                        AppendTableVariableDeclaration(sbVariables, deleteInfo);
                    }
                    else
                    {
                        AppendTableVariableSelect(deleteInfo, sbVariables, true);
                    }
                    string joins = GetJoinConditions(deleteInfo, depOper.Fks);
                    string from = GetFromClause(deleteInfo.TableVariable);
                    // The full FROM plus JOIN is kept on the operation, but only the JOIN is
                    // appended because the declaration or select call already wrote the FROM.
                    depOper.FromWithJoinClause = from + joins;
                    sbVariables.Append(joins);
                    i++;
                    if (deleteInfo != variableGroup.ReferencingTables.Last())
                    {
                        sbVariables.AppendLine();
                    }
                }
            }
            if (sbVariables.Length != originalLength)
            {
                sbVariables.AppendLine(") AS X;");
            }
        }

        /// <summary>
        /// Joins to the nearest ancestor that owns a temp table; ancestors without an alias, such
        /// as FK-is-PK entries, are skipped.
        /// </summary>
        private string GetJoinConditions(DeleteDependantTable deleteInfo, List<ForeignKeyWpfEntity> fkGroup)
        {
            int i = 0;
            string previousTableAlias = GetTableVariableAlias(deleteInfo.Parent);
            string sb = " JOIN #" + previousTableAlias + " ON ";
            foreach (ForeignKeyWpfEntity deleteFk in fkGroup)
            {
                i++;
                ForeignKeyWpfEntity fk = GetExtendedFkForPkFkRelations(deleteInfo, deleteFk);

                sb += "[" + deleteInfo.TableVariable.TableAlias + "].[" + deleteFk.EndTwoColumn.Name + "] = #" + previousTableAlias + ".[" + fk.EndOneColumn.Name + "]";
                if (i != fkGroup.Count())
                {
                    sb += " AND ";
                }
            }
            return sb;
        }

        /// <summary>
        /// When the referenced column is both PK and FK, the parent's delete FK ending at that
        /// column supplies the grandparent's column instead. Example: B.Id is PK and FK to A.Id,
        /// C.BId references B.Id; C then joins #A on [c].[BId] = #A.[Id]. Only one level is
        /// followed, and without a match the original FK is kept.
        /// </summary>
        private ForeignKeyWpfEntity GetExtendedFkForPkFkRelations(DeleteDependantTable deleteInfo, ForeignKeyWpfEntity deleteFk)
        {
            if (deleteFk.EndOneColumn.IsForeignKey && deleteFk.EndOneColumn.IsPrimaryKey)
            {
                //crawl fk - pk relationships
                if (deleteInfo.Parent == null)
                {
                    return deleteFk;
                }
                return deleteInfo.Parent.DeleteOperations.SelectMany(d => d.Fks).FirstOrDefault(x => x.EndTwoColumn == deleteFk.EndOneColumn) ?? deleteFk;
            }
            return deleteFk;
        }

        /// <summary>
        /// Walks up through Parent until an alias is found, returning null when no ancestor has
        /// one.
        /// </summary>
        private string GetTableVariableAlias(DeleteDependantTable depTable)
        {
            if (!string.IsNullOrEmpty(depTable.TableVariable.Alias))
            {
                return depTable.TableVariable.Alias;
            }
            if (depTable.Parent == null)
            {
                return null;
            }
            return GetTableVariableAlias(depTable.Parent);
        }

        /// <summary>
        /// The wrapper group exists only for this call and is not added to the dictionary.
        /// </summary>
        private void AppendTableVariableDelete(StringBuilder sb, DeleteDependantTable deleteInfo)
        {
            TableVariableGroup group = new TableVariableGroup();
            group.ReferencingTables = new List<DeleteDependantTable>() { deleteInfo };
            group.Variable = deleteInfo.TableVariable;
            AppendTableVariableDelete(sb, group);
        }

        private void AppendTableVariableUpdate(StringBuilder sb, TableVariableGroup group)
        {
            List<DeleteDependantTable> updates = group.ReferencingTables.ToList();
            updates.AddRange(group.ReferencingTableFkIsAlsoPk.ToList());
            foreach (DeleteDependantTable deleteInfo in updates)
            {
                AppendTableVariableUpdate(sb, deleteInfo);
            }
        }

        /// <summary>
        /// FK-is-PK entries have no temp table of their own, so their rows are deleted by joining
        /// to the parent's temp table, after the group's own delete.
        /// </summary>
        private void AppendTableVariableDelete(StringBuilder sb, TableVariableGroup group)
        {
            if (IsMainTableOrHasDeletions(group)) //if is main table or has deletions
            {
                AppendTableVariableDelete(sb, group.Variable);
            }

            foreach (DeleteDependantTable depTable in group.ReferencingTableFkIsAlsoPk)
            {
                AppendTableVariableDeleteOnFkOnly(sb, depTable);
            }
        }

        private bool IsMainTableOrHasDeletions(TableVariableGroup group)
        {
            if (group.ReferencingTables.IsEmpty())
            {
                return false; //In case of fk=pk relationship
            }
            if (group.ReferencingTables.Count == 1 && group.ReferencingTables[0].Parent == null)
            {
                return true;//main table
            }
            if (group.ReferencingTables.Any(x => x.DeleteOperations.HasItems()))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Example for B.Id referencing the parent key Id through #D1: "DELETE [b] FROM T [b] JOIN
        /// #D1 ON [b].[Id] = #D1.[Id];". The parent must own a temp table.
        /// </summary>
        private void AppendTableVariableDeleteOnFkOnly(StringBuilder sb, DeleteDependantTable deleteInfo)
        {
            if (deleteInfo.DeleteOperations.IsEmpty())
            {
                return;
            }
            string previousTableAlias = deleteInfo.Parent.TableVariable.Alias; //not null
            string tableAlias = deleteInfo.TableVariable.TableAlias;
            foreach (SingleDependantOperation depOper in deleteInfo.DeleteOperations)
            {
                depOper.FromWithJoinClause = GetFromWithJoinClauseForOnlyFk(deleteInfo.TableVariable.Table.FullName, depOper, previousTableAlias, tableAlias);
                sb.AppendLine("DELETE [" + tableAlias + "]" + depOper.FromWithJoinClause + ";");
            }
        }

        private string GetFromWithJoinClauseForOnlyFk(string tableFullName, SingleDependantOperation operation, string alias, string tableAlias)
        {
            string sb = " FROM " + tableFullName + " [" + tableAlias + "] JOIN #" + alias + " ON ";
            foreach (ForeignKeyWpfEntity fk in operation.Fks)
            {
                sb += "[" + tableAlias + "].[" + fk.EndTwoColumn.Name + "] = #" + alias + ".[" + fk.EndOneColumn.Name + "]";
                if (fk != operation.Fks.Last())
                {
                    sb += " AND ";
                }
            }
            return sb;
        }

        /// <summary>
        /// Joins the table to its temp table on every primary-key column by name, which works
        /// because the temp table holds those same columns. A key (A, B) gives "[t].[A] = #D1.[A]
        /// AND [t].[B] = #D1.[B]"; the clause is also kept in FromWithJoinClauseForGroup.
        /// </summary>
        private void AppendTableVariableDelete(StringBuilder sb, TableVariable tableVariable)
        {
            string alias = tableVariable.Alias;
            string tableAlias = tableVariable.TableAlias;
            sb.Append("DELETE [" + tableAlias + "]");
            tableVariable.FromWithJoinClauseForGroup = " FROM " + tableVariable.Table.FullName + " [" + tableAlias + "] JOIN #" + alias + " ON ";
            foreach (ColumnWpfEntity fk in tableVariable.PrimaryKeys)
            {
                tableVariable.FromWithJoinClauseForGroup += "[" + tableAlias + "].[" + fk.Name + "] = #" + alias + ".[" + fk.Name + "]";
                if (fk != tableVariable.PrimaryKeys.Last())
                {
                    tableVariable.FromWithJoinClauseForGroup += " AND ";
                }
            }
            sb.Append(tableVariable.FromWithJoinClauseForGroup);
            sb.AppendLine(";");
        }

        /// <summary>
        /// With two or more FKs, all must sit on the same dependant table as the first.
        /// </summary>
        private bool AreAllFksAlsoPksPointingSameTable(List<ForeignKeyWpfEntity> foreignKeys)
        {
            //if no fks just return false
            if (foreignKeys.IsEmpty())
            {
                return false;
            }
            bool allFksArePks = foreignKeys.All(x => x.EndTwoColumn.IsPrimaryKey);
            if (!allFksArePks)
            {
                return false;
            }
            if (foreignKeys.Count == 1)
            {
                return true; //it is pk and there's only 1
            }
            return foreignKeys.All(f => f.EndTwoTable == foreignKeys.First().EndTwoTable);
        }

        private void AppendTableVariableDeclaration(StringBuilder sbVariables, DeleteDependantTable deleteInfo)
        {
            sbVariables.Append("SELECT * INTO #" + deleteInfo.TableVariable.Alias + " FROM(");
            AppendTableVariableSelect(deleteInfo, sbVariables, false);
        }

        /// <summary>
        /// A line break is added before UNION only when the buffer does not already end in one.
        /// useUnion is true only after a declaration was written, so the buffer is not empty when
        /// its last character is read.
        /// </summary>
        private void AppendTableVariableSelect(DeleteDependantTable deleteInfo, StringBuilder sbVariables, bool useUnion)
        {
            if (useUnion)
            {
                if (sbVariables[sbVariables.Length - 1] != '\n')
                {
                    sbVariables.AppendLine();
                }
                sbVariables.Append("UNION ");
            }
            sbVariables.Append("SELECT DISTINCT ");
            AppendPrimaryKeysWithAlias(deleteInfo, sbVariables);
            sbVariables.Append(GetFromClause(deleteInfo.TableVariable));
        }

        private string GetFromClause(TableVariable tableVariable)
        {
            return " FROM " + tableVariable.Table.FullName + " [" + tableVariable.TableAlias + "]";
        }

        /// <summary>
        /// Their names become the temp table's column names, which the later DELETE joins on.
        /// </summary>
        private void AppendPrimaryKeysWithAlias(DeleteDependantTable deleteInfo, StringBuilder sb)
        {
            foreach (ColumnWpfEntity column in deleteInfo.TableVariable.PrimaryKeys)
            {
                sb.Append("[" + deleteInfo.TableVariable.TableAlias + "].[" + column.Name + "]");
                if (column != deleteInfo.TableVariable.PrimaryKeys.Last())
                {
                    sb.Append(", ");
                }
            }
        }
    }
}
