using DataGenerator.Resources.Messages;
using DataGenerator.ViewModel.Columns;
using DataGenerator.ViewModel.Details;
using DataGenerator.ViewModel.Generators.Base;
using DataGenerator.ViewModel.Operations;
using SharedComponents;
using SharedComponents.Common.Helpers;
using SharedComponents.DataContainers.Common;
using SharedComponents.WpfEntities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace DataGenerator.Helpers
{
    /// <summary>
    /// Checks for multi column unique constraints.
    /// </summary>
    public class MultipleColumnUniqueConstraintManager
    {
        /// <summary>
        /// Counter for the current row, incremented on every check and compared against
        /// Settings.MaxTryForUnique.
        /// </summary>
        public int Attempt { get; set; }
        /// <summary>
        /// Per tracked constraint, the hashes of value combinations already accepted for this
        /// table.
        /// </summary>
        public Dictionary<UniqueConstraintWpfEntity, HashSet<string>> Constraints { get; set; }
        public HashSet<UniqueConstraintWpfEntity> FailedConstraints { get; set; }
        /// <summary>
        /// Hashes of the current row, kept until the row passes so only accepted combinations are
        /// added to Constraints.
        /// </summary>
        public Dictionary<UniqueConstraintWpfEntity, string> TempHashes { get; set; }
        protected TableScriptData TableData { get; set; }

        public MultipleColumnUniqueConstraintManager(TableScriptData data)
        {
            TableData = data;
            // Virtual call from the constructor: an override runs before the derived constructor
            // body, so it must rely only on the table argument.
            PrepareConstraints(data.Table);
        }

        /// <summary>
        /// Every uq constraint that is in the hashset is re-created and row is cleaned of uq constraint hash.
        /// </summary>
        public void MarkRowAsValid(RowEntity row)
        {
            MarkRowAsValidInternal(row, false);
        }

        /// <summary>
        /// Regenerates the row until it does not use a value that is not already used on table.
        /// </summary>
        public void CheckUniqueConstraintsOnMultipleColumns(RowEntity row, InsertViewModel insertVM)
        {
            //if the table does not have a mulltipel column uq, do nothing
            if (Constraints.Count == 0)
            {
                return;
            }
            // Reset per row; AreConstraintsFullfilled increments it, so the first check makes it
            // 1.
            Attempt = 0;
            // The loop ends only once no tracked constraint has the row's hash already in its set.
            while (AreConstraintsFullfilled(row) == false)
            {
                MarkRowAsInvalid(row);
                // FailedConstraints is replaced on every check, so only constraints that failed in
                // this pass are regenerated.
                foreach (var constraint in FailedConstraints)
                {
                    //regenerate one column
                    foreach (var column in constraint.Columns)
                    {
                        ColumnDetailViewModel columnVM = insertVM.GetCachedColumnVM(column);
                        // Columns that cannot be regenerated keep their value; if none of a failed
                        // constraint's columns can change, the hash repeats until the attempt
                        // limit is reached.
                        if (CanRegenerateValue(row, columnVM))
                        {
                            // Current attempt is handed to the column VM before generating; it is
                            // reset to 0 once the constraint is handled.
                            columnVM.Attempt = Attempt;
                            row.UniqueConstraintChangingColumn = column;
                            row[column].Value = RegenerateValue(row, columnVM);
                        }
                    }
                    //cleanup all data for columns after regenerating uq constraint
                    CleanDataAfterRegeneratingUniqueConstraint(constraint, insertVM);
                }
                // Reports the error once Attempt exceeds Settings.MaxTryForUnique, e.g. with a
                // limit of 100 on the 101st failed check.
                CheckMaxTry(TableData.Table);
            }
            //when the values exit the while loop they are correct and do not violate any constraints
            row.UniqueConstraintChangingColumn = null;
            MarkRowAsValid(row);
            // Hashes are recorded only after the row passes, so rejected combinations never block
            // later rows.
            AddTempHashes();
        }

        protected void AddTempHashes()
        {
            foreach (var hashTemp in TempHashes)
            {
                // TempHashes keys are always taken from Constraints.Keys, so this lookup finds an
                // entry; a hash already present is not added twice.
                Constraints[hashTemp.Key].Add(hashTemp.Value);
            }
        }

        /// <summary>
        /// Prepares multiple columns constraints to be used for uniqaueness check.
        /// Some columns are excluded: primart key because it is not possible to regenerate primary keys in this context
        /// multi column fk because that would break the fk constraints, unique constraints with a single column
        /// because those are handled using other methods.
        /// </summary>
        protected virtual void PrepareConstraints(TableWpfEntity table)
        {
            Constraints = new Dictionary<UniqueConstraintWpfEntity, HashSet<string>>();
            foreach (var uq in table.UniqueConstraints)
            {
                if (uq.IsPrimaryKeyConstraint)
                {
                    //not possible to regenerate primary keys
                    continue;
                }
                if (uq.Columns.Count < 2)
                {
                    //single uqs are handled using other methods
                    continue;
                }
                Constraints.Add(uq, new HashSet<string>());
            }
        }

        /// <summary>
        /// Returns true if all uniqaueness constraints are fulfilled, false otherwise.
        /// </summary>
        protected bool AreConstraintsFullfilled(RowEntity row)
        {
            // Incremented before checking, so Attempt counts every check including the one that
            // passes.
            Attempt++;
            // Both collections are recreated per check; a row marked invalid keeps its reference
            // to the previous set.
            TempHashes = new Dictionary<UniqueConstraintWpfEntity, string>();
            FailedConstraints = new HashSet<UniqueConstraintWpfEntity>();
            foreach (var constraint in Constraints.Keys)
            {
                string hash = GetHash(constraint, row);
                // Stored even when the constraint fails, so TempHashes always covers every tracked
                // constraint.
                TempHashes[constraint] = hash;
                if (Constraints[constraint].Contains(hash))
                {
                    FailedConstraints.Add(constraint);
                    continue;
                }
            }
            return FailedConstraints.Count == 0;
        }

        protected void CheckMaxTry(TableWpfEntity table)
        {
            if (Attempt > Settings.MaxTryForUnique)
            {
                CommonHelper.Exception(Messages.ErrorUnableToGenerateMultiColumnUniqueValues, table.FullName);
            }
        }

        protected string GetHash(UniqueConstraintWpfEntity uniqueConstraint, RowEntity row)
        {
            // Only checked, non-null columns contribute, each prefixed with "C": values 1 and 2
            // give "C1C2". Rows (null, x) and (x, null) therefore hash alike, as do rows where
            // every column is null or unchecked.
            StringBuilder sb = new StringBuilder();
            //get checked columns
            foreach (var column in uniqueConstraint.Columns)
            {
                if (column.IsChecked && !row[column].IsNullValue)
                {
                    string value = row[column].Value;
                    sb.Append($"C{value}");
                }
            }
            return CommonHelper.GetStringSha256Hash(sb.ToString());
        }

        protected void MarkRowAsInvalid(RowEntity row)
        {
            MarkRowAsValidInternal(row, true);
        }

        protected void MarkRowAsValidInternal(RowEntity row, bool isInValid)
        {
            row.ValidUniqueConstraints = isInValid;
            if (isInValid == true)
            {
                row.FailedConstraints = FailedConstraints;
            }
            else
            {
                row.FailedConstraints = null;
            }
            row.Attempt = Attempt;
        }

        protected virtual string RegenerateValue(RowEntity row, ColumnDetailViewModel columnVM)
        {
            string value = string.Empty;
            // Rows filled by a custom generator are regenerated by rerunning its FillRowData on
            // the whole row, which may also overwrite its other output columns.
            if (TableData.IsGeneratedByCustomGenerator(columnVM))
            {
                var cgUsed = TableData.GetCgsUsedForRow(columnVM);
                cgUsed.CgInfo.CustomGenerator.FillRowData(row);
                value = row[columnVM.Column].Value;
            }
            else
            {
                value = columnVM.GenerateNewValue(TableData);
                // Only the batch slot is updated here; GeneratedAllValues keeps its earlier value.
                columnVM.GeneratedBatchValues[TableData.BatchIndex] = value;
            }
            return value;
        }

        protected virtual bool CanRegenerateValue(RowEntity row, ColumnDetailViewModel columnVM)
        {
            //should not regenerate columns that are not generated
            ColumnWpfEntity column = columnVM.Column;
            if (column.IsChecked == false)
            {
                return false;
            }
            //should not regenerate primary key columns
            //currently those are never used in this object
            //as they are separate column (odlvm could theoretically use primary key column)
            //as either if it is a single or multicolumn pk it is not used in a multicolumn uq
            if (column.IsPrimaryKey)
            {
                return false;
            }
            //should not regenerate multi column fks key columns
            //as those break relationship
            //currently this is covered partially - multi column fk still needs to be checked for unique constraint
            //but fk does not
            //used to cover sst generator because it might be possible to regenerate and keep the relationship
            //only multi column fks would break
            if (IsPartOfMulltiColumnFk(column))
            {
                return false;
            }
            //columns using generator that assumes certain order of values - currently only dictionary
            if (IsUsingDictionaryWithImportantOrderOfValues(columnVM))
            {
                return false;
            }
            return true;
        }

        protected bool IsUsingDictionaryWithImportantOrderOfValues(ColumnDetailViewModel columnVM)
        {
            // Generator is looked up for the current batch index, so the result can differ from
            // row to row.
            var generator = columnVM.GetGeneratorForBatchIndex(TableData.BatchIndex) as IDictionaryGeneratorViewModel;
            if (generator == null)
            {
                return false;
            }
            return generator.IsOrderImportant;
        }

        protected bool IsPartOfMulltiColumnFk(ColumnWpfEntity column)
        {
            if (column.IsForeignKey == false)
            {
                return false;
            }
            //multi column uq are the second column in the fk pair
            var fks = column.Table.ForeignKeys.Where(fk => fk.Group != null && fk.EndTwoColumn == column);
            return fks.Any();
        }

        /// <summary>
        /// It is possible that when re-generating rows when resolving unique constraint issues
        /// all values can't be used up, so after regenerating columns the data needs to be cleared for the 
        /// full failed uniqueconstraint.
        /// </summary>
        private void CleanDataAfterRegeneratingUniqueConstraint(UniqueConstraintWpfEntity uc, InsertViewModel insertVM)
        {
            foreach (var column in uc.Columns)
            {
                ColumnDetailViewModel columnVM = insertVM.GetCachedColumnVM(column);
                // Reset after each failed constraint so the column and the multi-column FK helper
                // do not carry the attempt count on.
                columnVM.Attempt = 0;
                if (columnVM is ForeignKeyViewModel)
                {
                    ((ForeignKeyViewModel)columnVM).MultiColumnFkHelper.Attempt = 0;
                }
            }
        }
    }
}
