/*
 * Validates an insert configuration before rows are generated. It checks columns, generators,
 * dictionaries, unique constraints, foreign keys, custom generators and views, and records each
 * problem against the offending entity through the base class's AddError and AddErrors. Derived
 * validators call the protected checks in their own order and can override how unique constraints
 * are collected and checked. Several checks stop early once MessageManager reports errors, so the
 * order in which a derived class calls them decides which later checks still run. Per-column
 * settings are read from the column view models that InsertVM caches, not from the column entities
 * themselves.
 */
using DataGenerator.DataAccess.Models;
using DataGenerator.Helpers;
using DataGenerator.Resources.Messages;
using DataGenerator.ViewModel.Columns;
using DataGenerator.ViewModel.Details;
using DataGenerator.ViewModel.Generators.Base;
using DataGenerator.ViewModel.Generators.IdentityGen;
using DataGenerator.ViewModel.Operations;
using SharedComponents.Common.Enums;
using SharedComponents.Interfaces;
using SharedComponents.WpfEntities;
using SharedComponents.WpfEntities.Base;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DataGenerator.Validators
{
    public abstract class InsertGenerationProcessValidator : BaseProcessValidator
    {
        /// <summary>
        /// Supplies the selected views and the cached column view models that most checks read.
        /// </summary>
        protected InsertViewModel InsertVM { get; set; }
        /// <summary>
        /// Only derived classes set this; while it is true, ValidateColumns checks every column,
        /// checked or not, and skips the unselected nullable unique check.
        /// </summary>
        public bool IsPreviewing { get; protected set; }

        public InsertGenerationProcessValidator(InsertViewModel toValidate)
        {
            InsertVM = toValidate;
        }

        /// <summary>
        /// A column is fully checked when it is selected or when previewing. Otherwise only the
        /// nullable-with-unique-constraint rule applies.
        /// </summary>
        protected void ValidateColumns(List<ColumnWpfEntity> columns)
        {
            foreach (ColumnWpfEntity column in columns)
            {
                if (column.IsChecked || IsPreviewing)
                {
                    ValidateNotSupportedType(column);
                    // HasErrors is queried without naming the column, so a column with an
                    // unsupported type never reaches the generator checks below, and earlier
                    // errors can skip them too.
                    if (MessageManager.HasErrors)
                    {
                        continue;
                    }

                    // The cached view model holds the column's generator setup, which every
                    // following check inspects.
                    ColumnDetailViewModel columnVM = InsertVM.GetCachedColumnVM(column);

                    GetValidationErrors(columnVM);
                    ValidateSelectedGenerators(columnVM);
                    ValidateSumOfNullsAndDefaultsError(columnVM);
                    ValidateDictionary(columnVM);
                    ValidateSeedAndStepOverlaps(columnVM);

                    // The column view model's own messages are added only if none of the checks
                    // above recorded an error.
                    if (MessageManager.HasErrors)
                    {
                        continue;
                    }

                    AddErrors(columnVM, columnVM.GetErrorMessages());
                }
                else
                {
                    ValidateNullableColumnWithUniqueConstraint(column);
                }
            }
        }

        /// <summary>
        /// Reports an overlap when two seed-and-step generators on one identity column would
        /// produce a shared value. Only identity columns with at least two such generators are
        /// examined.
        /// </summary>
        private void ValidateSeedAndStepOverlaps(ColumnDetailViewModel columnVM)
        {
            IdentityViewModel columnIdVM = columnVM as IdentityViewModel;
            if (columnIdVM == null)
            {
                return;
            }

            List<IdentitySeedAndStepGeneratorViewModel> identityVMs = GetGeneratorsOfType<IdentitySeedAndStepGeneratorViewModel>(columnIdVM);
            if (identityVMs.Count < 2)
            {
                return;
            }

            // sorted by seed ASC
            identityVMs = identityVMs.OrderBy(x => int.Parse(x.Data.Seed)).ToList();
            // Each generator is compared with every generator whose seed is not lower; the first
            // shared value found adds one error and ends the method.
            for (int i = 0; i < identityVMs.Count; i++)
            {
                var generator = identityVMs[i];

                int seed = int.Parse(generator.Data.Seed);
                int step = int.Parse(generator.Data.Step);
                int numberOfRows = generator.NumberOfRows.GetValueOrDefault();
                // Example: seed 1, step 2, 3 rows gives the values 1, 3, 5 and a lastNumber of 7.
                int lastNumber = seed + step * numberOfRows;

                for (int j = i + 1; j < identityVMs.Count; j++)
                {
                    var nextGenerator = identityVMs[j];
                    int nextGeneratorSeed = int.Parse(nextGenerator.Data.Seed);
                    // A later seed above lastNumber skips the exact comparison. In the example, a
                    // generator seeded at 9 is skipped, while one seeded at 5 is compared.
                    if (nextGeneratorSeed > lastNumber)
                    {
                        continue;
                    }

                    var values = GetSeedAndStepValues(int.Parse(generator.Data.Seed), int.Parse(generator.Data.Step), generator.NumberOfRows.GetValueOrDefault());

                    int nextNumberOfRows = nextGenerator.NumberOfRows.GetValueOrDefault();
                    int nextStep = int.Parse(nextGenerator.Data.Step);

                    // Example: a next generator with seed 5, step 10 and 2 rows yields 5 and 15.
                    // Because 5 is in {1, 3, 5}, the error is added.
                    for (int k = 0; k < nextNumberOfRows; k++)
                    {
                        int enumValue = nextGeneratorSeed + nextStep * k;
                        if (values.Contains(enumValue))
                        {
                            AddError(columnVM, Messages.ErrorMultipleSeedAndStepOverlaps, columnVM.Column.Name);
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds the set seed, seed+step, … for numberOfRows values; zero or negative rows give an
        /// empty set.
        /// </summary>
        private HashSet<int> GetSeedAndStepValues(int seed, int step, int numberOfRows)
        {
            HashSet<int> values = new HashSet<int>();
            for (int rowIndex = 0; rowIndex < numberOfRows; rowIndex++)
            {
                values.Add(seed + step * rowIndex);
            }
            return values;
        }

        /// <summary>
        /// Filters the column's selected generators down to those of type T, keeping their order.
        /// </summary>
        private List<T> GetGeneratorsOfType<T>(ColumnDetailViewModel columnVM) where T : BaseColumnGeneratorViewModel
        {
            List<T> generatorInstances = new List<T>();
            foreach (BaseColumnGeneratorViewModel gen in columnVM.SelectedGeneratorsVMs)
            {
                if (gen is T x)
                {
                    generatorInstances.Add(x);
                }
            }

            return generatorInstances;
        }

        /// <summary>
        /// Keeps a constraint if at least one of its columns is checked, even when its other
        /// columns are not.
        /// </summary>
        private List<UniqueConstraintWpfEntity> GetOnlySelectedUniqueConstraints(TableWpfEntity table)
        {
            List<UniqueConstraintWpfEntity> selectedConstraints = new List<UniqueConstraintWpfEntity>();
            foreach (UniqueConstraintWpfEntity uc in table.UniqueConstraints)
            {
                if (uc.Columns.Any(c => c.IsChecked))
                {
                    selectedConstraints.Add(uc);
                }
            }

            return selectedConstraints;
        }

        /// <summary>
        /// Applies only to an unselected nullable column. It adds an error when a one-column unique
        /// constraint covers exactly this column, matched by FullName.
        /// </summary>
        private void ValidateNullableColumnWithUniqueConstraint(ColumnWpfEntity column)
        {
            if (!column.IsNullable || column.IsChecked)
            {
                return;
            }

            var oneColumnConstraint = column.Table.UniqueConstraints
                .Where(x => x.IsOneColumnConstraint)
                .FirstOrDefault(x => x.Columns.FirstOrDefault().FullName == column.FullName);

            if (oneColumnConstraint != null)
            {
                AddError(column, Messages.ErrorNotSelectedUniqueNullableColumn, column.Name);
            }
        }

        private void ValidateNotSupportedType(ColumnWpfEntity column)
        {
            if (column.IsNotSupported)
            {
                AddError(column, Messages.ErrorNotSupportedType, column.Type, column.Name);
            }
        }

        /// <summary>
        /// Check for ONE to ZERO relationship if there are enough rows generated
        /// </summary>
        protected void CheckForOneToZeroEnoughValues(List<TableWpfEntity> tables)
        {
            if (MessageManager.HasErrors)
            {
                return;
            }

            foreach (TableWpfEntity table in tables)
            {
                List<ForeignKeyWpfEntity> oneToZeroForeignKeys = table.ForeignKeys.FindAll(fk => fk.Relationship == ForeignKeyType.OneToZero);
                foreach (ForeignKeyWpfEntity foreignKey in oneToZeroForeignKeys)
                {
                    int? oneNumberOfRows = foreignKey.EndOneTable.NumberOfRows;
                    int? twoNumberOfRows = foreignKey.EndTwoTable.NumberOfRows;

                    // The HasValue tests restate what the lifted comparison already gives: if
                    // either count is null, the comparison is false.
                    if (oneNumberOfRows < twoNumberOfRows && oneNumberOfRows.HasValue && twoNumberOfRows.HasValue)
                    {
                        AddError(table, Messages.ErrorNotEnoughRowsForOneToZeroRelation, foreignKey.EndTwoTable.Name, foreignKey.EndOneTable.Name);
                    }
                }
            }
        }

        /// <summary>
        /// True only for a unique column whose selected dictionary has at least one value carrying
        /// a distribution.
        /// </summary>
        private bool IsUniqueWithDistribution(ColumnDetailViewModel columnVM, IDictionaryGeneratorViewModel dictGenVM)
        {
            return columnVM.IsUnique && dictGenVM.SelectedDictionary.Values.Any(x => x.Distribution != null);
        }

        /// <summary>
        /// Each dictionary generator reports at most one problem, checked in this order: missing
        /// dictionary, unique column with distribution, then too few values for ordered data. The
        /// null check comes first because the later two read SelectedDictionary.Values.
        /// </summary>
        private void ValidateDictionary(ColumnDetailViewModel columnVM)
        {
            foreach (var gen in columnVM.SelectedGeneratorsVMs)
            {
                if (gen is IDictionaryGeneratorViewModel dictGenVM)
                {
                    if (dictGenVM.SelectedDictionary == null)
                    {
                        AddError(columnVM, Messages.ErrorNotSelectedDictionary, columnVM.Column.Name);
                        continue;
                    }

                    if (IsUniqueWithDistribution(columnVM, dictGenVM))
                    {
                        AddError(columnVM, Messages.ErrorDictionaryUniqueDistribution, columnVM.Column.Name);
                        continue;
                    }

                    if (!IsEnoughValuesInDictionaryForOrderedData(columnVM, gen, dictGenVM))
                    {
                        AddError(columnVM, Messages.ErrorNotEnoughValuesInDictionaryForImportantOrder, columnVM.Column.Name);
                        continue;
                    }
                }
            }
        }

        /// <summary>
        /// A generator's own messages and its validation errors are collected only after it is
        /// confirmed that at least one generator is selected.
        /// </summary>
        private void ValidateSelectedGenerators(ColumnDetailViewModel columnVM)
        {
            if (!ValidateAtLeastOneSelectedGenerator(columnVM))
            {
                return;
            }

            foreach (BaseColumnGeneratorViewModel gen in columnVM.SelectedGeneratorsVMs)
            {
                AddErrors(gen, gen.GetErrorMessages());
                GetValidationErrors(gen);
            }
        }

        private bool ValidateAtLeastOneSelectedGenerator(ColumnDetailViewModel columnVM)
        {
            if (columnVM.SelectedGeneratorsVMs.Count > 0)
            {
                return true;
            }

            // The result comes from AddError, so the caller relies on its return value to decide
            // whether to go on.
            return AddError(columnVM, Messages.ErrorMissingGenerators, columnVM.Column.Name);
        }

        /// <summary>
        /// Each generator that handles null and default values is checked on its own. Example: 60%
        /// nulls plus 50% defaults is 110 and adds an error, while exactly 100 passes.
        /// </summary>
        private void ValidateSumOfNullsAndDefaultsError(ColumnDetailViewModel columnVM)
        {
            foreach (var gen in columnVM.SelectedGeneratorsVMs)
            {
                if (gen is INullAndDefaultGeneratorViewModel nullAndDefaultGenerator)
                {
                    if (nullAndDefaultGenerator.GetPercentOfNullValues() + nullAndDefaultGenerator.GetPercentOfDefaultValues() > 100)
                    {
                        AddError(gen, Messages.ErrorMoreThan100PercentOfNullsAndDefaults, columnVM.Column.Name);
                    }
                }
            }
        }

        /// <summary>
        /// Ordered data uses each dictionary value at most once, so the row count must not exceed
        /// the number of values. Example: 10 rows against 8 values fails, and a generator without a
        /// row count also fails.
        /// </summary>
        private bool IsEnoughValuesInDictionaryForOrderedData(ColumnDetailViewModel columnVM, BaseColumnGeneratorViewModel gen, IDictionaryGeneratorViewModel dictGenVM)
        {
            if (dictGenVM.IsOrderImportant == false)
            {
                return true;
            }

            if (gen.NumberOfRows == null)
            {
                return false;
            }

            int dictionaryValuesCount = dictGenVM.SelectedDictionary.Values.Count;
            return gen.NumberOfRows <= dictionaryValuesCount && gen.NumberOfRows != null;
        }

        private void ValidateNotSelectedCgColumns(TableWpfEntity table)
        {
            //check if every output column of custom generator is checked
            foreach (var cg in table.CustomGeneratorsList.CustomGenerators)
            {
                // Collects the names of this generator's output columns that are not checked, so
                // one error can list all of them.
                List<string> notSelectedColumns = cg.CustomGenerator.Outputs
                    .Where(x => !x.IsChecked)
                    .Select(x => x.Name)
                    .ToList();

                if (notSelectedColumns.Count > 0)
                {
                    string columnsConcatinated = string.Join(",", notSelectedColumns);
                    AddError(table, Messages.ErrorNotSelectedColumnsForCg, cg.Name, columnsConcatinated);
                }
            }
        }

        /// <summary>
        /// Adds one error for the table when two or more of its custom generators share a
        /// GlobalOrder value.
        /// </summary>
        private void ValidateCustomGeneratorGlobalOrderForTable(TableWpfEntity table)
        {
            if (table.CustomGeneratorsList.CustomGenerators?.Count < 1)
            {
                return;
            }

            // Example: orders 1, 2, 2 form a group of size two, so the error is added once.
            bool customGeneratorWithSameGlobalOrder = table.CustomGeneratorsList.CustomGenerators
                .GroupBy(cg => cg.GlobalOrder)
                .Where(g => g.Count() > 1)
                .Any();
            
            if(customGeneratorWithSameGlobalOrder)
            {
                AddError(table, Messages.ErrorCustomGeneratorGlobalOrderForTable);
            }
        }

        private void ValidateCgIsNotUsingAutoGeneratedColumns(TableWpfEntity table)
        {
            // custom generator must not use auto generated output column
            var cgWithAutoGeneratedColumn = table.CustomGeneratorsList.CustomGenerators
                .Where(cg => cg.CustomGenerator.Outputs.Any(o => o.IsAutoGenerated))
                .ToList();

            foreach (var cg in cgWithAutoGeneratedColumn)
            {
                AddError(table, Messages.ErrorCustomGeneratorAutoGeneratedOutput, cg.CustomGenerator.GeneratorName);
            }
        }

        /// <summary>
        /// One error for the table is enough, however many custom generator outputs are primary key
        /// columns.
        /// </summary>
        private void ValidateCustomGeneratorIsNotPrimaryKey(TableWpfEntity table)
        {
            if (!table.CustomGeneratorsList.CustomGenerators.SelectMany(cg => cg.CustomGenerator.Outputs).Where(o => o.IsPrimaryKey).Any())
            {
                return;
            }

            AddError(table, Messages.ErrorCustomGeneratorOutputWithPK);
        }

        /// <summary>
        /// If table has custom generators, validate if they are set up correctly.
        /// </summary>
        protected void ValidateCustomGenerator(TableWpfEntity table)
        {
            // The four table-level checks run first, then each generator's own messages are added
            // against that generator.
            ValidateNotSelectedCgColumns(table);
            ValidateCustomGeneratorGlobalOrderForTable(table);
            ValidateCustomGeneratorIsNotPrimaryKey(table);
            ValidateCgIsNotUsingAutoGeneratedColumns(table);
            
            foreach (var cg in table.CustomGeneratorsList.CustomGenerators)
            {
                AddErrors(cg, cg.CustomGenerator.GetErrorMessages());
            }
        }

        /// <summary>
        /// Each table is checked against every constraint returned by
        /// GetUniqueConstraintsToValidateUniquness, and each constraint can add its own error.
        /// </summary>
        protected virtual void CheckUniqueValues(List<TableWpfEntity> tables)
        {
            foreach (TableWpfEntity table in tables)
            {
                List<UniqueConstraintWpfEntity> uniqueConstraintsToValidate = GetUniqueConstraintsToValidateUniquness(table);
                foreach (UniqueConstraintWpfEntity uc in uniqueConstraintsToValidate)
                {
                    ValidateEnoughPossibilities(table, uc);
                }
            }
        }

        protected void ValidateMultiColumnFK(TableWpfEntity table)
        {
            // Only foreign keys that have a group number and share it with at least one other key
            // are treated as multi-column keys.
            Dictionary<int?, IGrouping<int?, ForeignKeyWpfEntity>> multiFkColumnsGroups = table.ForeignKeys
                .Where(fk => fk.Group != null)
                .GroupBy(fk => fk.Group)
                .Where(g => g.Count() > 1)
                .ToDictionary(k => k.Key, v => v);

            foreach (var multiFkColumnGroup in multiFkColumnsGroups)
            {
                ColumnWpfEntity firstColumn = multiFkColumnGroup.Value.First().EndTwoColumn;
                // Example: a group of two keys whose referencing columns are one checked and one
                // unchecked adds an error naming the group number.
                if (multiFkColumnGroup.Value.Any(c => c.EndTwoColumn.IsChecked != firstColumn.IsChecked))
                {
                    AddError(table, Messages.ErrorMultiColumnFkNotAllColumnsChecked, multiFkColumnGroup.Key);
                }
            }
        }

        /// <summary>
        /// Each table used by a selected view must be checked; if it is, every column the view uses
        /// must be checked as well.
        /// </summary>
        protected void ValidateViews()
        {
            foreach (ViewWpfEntity view in InsertVM.SelectedViews)
            {
                foreach (ViewTableWpfEntity vt in view.Tables.Values)
                {
                    // When the whole table is unchecked, that one error stands for it and its
                    // columns are not listed.
                    if (!vt.Table.IsChecked)
                    {
                        AddError(view, Messages.ErrorViewMissingTable, vt.Table.FullName);
                        continue;
                    }

                    List<string> columnsNotChecked = new List<string>();
                    List<ViewColumnWpfEntity> usedViewColumns = vt.Columns.Values.Where(c => c.IsUsedByView).ToList();
                    foreach (ViewColumnWpfEntity vc in usedViewColumns)
                    {
                        if (!vc.Column.IsChecked)
                        {
                            columnsNotChecked.Add(vc.Column.Name);
                        }
                    }
                    if (columnsNotChecked.Count > 0)
                    {
                        AddError(view, Messages.ErrorViewMissingColumns, vt.Table.FullName, string.Join(", ", columnsNotChecked));
                    }
                }
            }
        }

        /// <summary>
        /// The count comes from the column view model, which reduces the number of unique values to
        /// the number of rows.
        /// </summary>
        protected long GetUniquePossibilities(ColumnWpfEntity column, TableScriptData helperData)
        {
            long uniquePossibilities = 1;

            ColumnDetailViewModel columnVM = InsertVM.GetCachedColumnVM(column);
            return uniquePossibilities * columnVM.GetNumberOfUniqueValuesReducedToNumberOfRows();
        }

        /// <summary>
        /// Begins with the selected unique constraints and adds a one-column constraint for each
        /// checked column whose view model is marked unique. Columns that already have a one-column
        /// constraint, matched by Name, are not added again.
        /// </summary>
        protected virtual List<UniqueConstraintWpfEntity> GetUniqueConstraintsToValidateUniquness(TableWpfEntity table)
        {
            List<UniqueConstraintWpfEntity> uniqueConstraintsToValidate = GetOnlySelectedUniqueConstraints(table);

            foreach (ColumnWpfEntity column in table.Columns.Values)
            {
                if (column.IsChecked &&
                    InsertVM.GetCachedColumnVM(column).IsUnique &&
                    uniqueConstraintsToValidate.Find(x => x.Columns.Count == 1 && x.Columns[0].Name == column.Name) == null)
                {
                    // The added constraint exists only for this check and holds just the one
                    // column.
                    UniqueConstraintWpfEntity wpfUniqueConstraintForSingleColumn = new UniqueConstraintWpfEntity()
                    {
                        Columns = new List<ColumnWpfEntity>() { column },
                    };

                    uniqueConstraintsToValidate.Add(wpfUniqueConstraintForSingleColumn);
                }
            }

            return uniqueConstraintsToValidate;
        }

        /// <summary>
        /// Multiplies the unique counts of the constraint's columns and compares the product with
        /// the table's row count.
        /// </summary>
        protected void ValidateEnoughPossibilities(TableWpfEntity table, UniqueConstraintWpfEntity uniqueConstraint)
        {
            // create helper for generators for each column.
            // Hepler data e.g. if string unique generator is not selected than helper data for given column is empty.
            TableScriptData helperData = new TableScriptData(table);
            long uniquePossibilities = 1;

            //calculate count of unique values for each column
            foreach (ColumnWpfEntity column in uniqueConstraint.Columns)
            {
                // Example: columns offering 3 and 4 unique values allow 3 × 4 = 12 combinations.
                uniquePossibilities *= GetUniquePossibilities(column, helperData);
            }

            // Rows equal to the number of possibilities still pass. With 12 possibilities, 12 rows
            // pass and 20 rows add an error listing the constraint's columns.
            if (table.NumberOfRows <= uniquePossibilities)
            {
                return;
            }

            string uniqueColumns = string.Join(", ", uniqueConstraint.Columns.ConvertAll(x => x.Name));
            AddError(table, Messages.ErrorCanNotProvideUniqueValuesOnColumns, table.NumberOfRows, uniqueColumns);
        }
    }
}
