/*
 * Fills a foreign-key column so that rows form a tree over the primary-key values generated for
 * the same rows. Each row is either a root, which points to its own key or holds null, or a child,
 * which takes the key of a random recorded row below the maximum nesting level. ClearGeneratedData
 * resets the candidate list, the root count and the batch size, which then carry across
 * GenerateValues calls, so it must run before generating. Row positions become indexes into
 * PkColumnVM.GeneratedAllValues through the parent's batch number.
 */
using DataGenerator.ViewModel.Columns;
using DataGenerator.ViewModel.Generators.Base;
using DataGenerator.Resources.Languages;
using System.Collections.Generic;
using DataGenerator.Helpers;
using SharedComponents.WpfEntities;
using System;
using System.Windows;
using DataGenerator.Entities.Generators;
using System.Linq;
using DataGenerator.Resources.Messages;
using DataGenerator.ViewModel.Details;

namespace DataGenerator.ViewModel.Generators.ForeignKeyGen
{
    public class ForeignKeyRandomHierarchyGeneratorViewModel
        : BaseColumnGeneratorViewModel<ForeignKeyViewModel, ForeignKeyRandomHierarchyEntity>
    {
        #region Constants

        /// <summary>
        /// Upper cap on the per-row chance of starting a new root, applied in GetRootChances.
        /// </summary>
        private const double MAX_ROOT_CHANCE = 0.5;

        #endregion

        #region Members

        /// <summary>
        /// Rows that may still become parents, each holding an index into
        /// PkColumnVM.GeneratedAllValues and a depth. Roots have depth 0.
        /// </summary>
        private List<IndexWithLevel> _pkIndexWithLevel;
        private int _batchSize;
        /// <summary>
        /// Counts roots across all batches since the last ClearGeneratedData and is compared with
        /// MaxNumberOfRoots.
        /// </summary>
        private int _alreadyCreatedRootCount;
        private Visibility _VisibilityPercentOfNullRoots;

        #endregion

        #region Properties

        public override string GeneratorName => Languages.genHierarchy;
        public override GeneratorTemplate TemplateDetails => GetTemplateDetails(Languages.genFkRandomHierarchyDescription);

        public ColumnDetailViewModel PkColumnVM => ParentVM.PkColumnVM;

        public Visibility VisibilityPercentOfNullRoots
        {
            get
            {
                return _VisibilityPercentOfNullRoots;
            }
            set
            {
                _VisibilityPercentOfNullRoots = value;
                OnPropertyChanged(nameof(VisibilityPercentOfNullRoots));
            }
        }

        #endregion

        #region Construction

        public ForeignKeyRandomHierarchyGeneratorViewModel(ForeignKeyViewModel columnDetailContentVM)
            : base(columnDetailContentVM)
        {
            Data.MaxNumberOfRoots = DefaultValues.HierarchyMaxNumberOfRoots;
            Data.MaxNestingLevel = DefaultValues.HierarchyMaxNestingLevel;
            Data.PercentOfNullRoots = DefaultValues.HierarchyPercentOfNullRoots;

            // The percent-of-null-roots field is shown only for nullable columns, because
            // IsSelfReferencingRoot ignores the percentage otherwise.
            VisibilityPercentOfNullRoots = SharedComponents.Common.Helpers.Converter.ParseVisibility(Column.IsNullable);
        }


        
        #endregion

        #region Methods

        public override int GetNumberOfUniqueValues()
        {
            // Delegates to the primary-key column, since every value written is one of its
            // generated keys or null.
            return PkColumnVM.GetNumberOfUniqueValues();
        }

        public override List<string> GenerateValues(int numberOfRows)
        {
            List<string> values = new List<string>(numberOfRows);

            for (int i = 0; i < numberOfRows; i++)
            {
                if (IsRoot(i))
                {
                    AddRootValue(values, i);
                }
                else
                {
                    // A parent is drawn uniformly from every recorded candidate, roots included.
                    // Example: with MaxNestingLevel 3, a child of a level 1 row gets level 2 and
                    // is itself added as a candidate.
                    int randomIndex = Rand.Next(_pkIndexWithLevel.Count);
                    IndexWithLevel pkIndexWithLevel = _pkIndexWithLevel[randomIndex];
                    // Reads the key generated for the parent row, so GeneratedAllValues must
                    // already hold values up to that index.
                    string pkValue = PkColumnVM.GeneratedAllValues[pkIndexWithLevel.Index];
                    values.Add(pkValue);

                    int currentLevel = pkIndexWithLevel.Level + 1;
                    // Rows at the maximum level are written but not recorded, so no deeper level
                    // appears. With MaxNestingLevel 1, children are never recorded and only roots
                    // act as parents.
                    if (currentLevel < Data.MaxNestingLevel)
                    {
                        int totalIndex = GetTotalIndex(i);
                        _pkIndexWithLevel.Add(new IndexWithLevel(totalIndex, currentLevel));
                    }
                }
            }
            return values;
        }

        public override AverageRecordSizeWpfEntity GetAverageRecordSizeInBytes()
        {
            if (!PkColumnVM.Column.Table.NumberOfRows.HasValue)
            {
                return new AverageRecordSizeWpfEntity();
            }

            long pkRecordSize = 0;
            // The primary-key size is used only when the key column is this same column. Otherwise
            // 0 is passed to the base calculation.
            if (PkColumnVM.Column == Column)
            {
                pkRecordSize = PkColumnVM.GetAverageRecordSizeInBytes().InsertSize;
            }

            long recordSize = (long)CalculateAverageRecordSizeIncludingZipOption(pkRecordSize);
            return new AverageRecordSizeWpfEntity(recordSize);
        }

        public override void ClearGeneratedData()
        {
            base.ClearGeneratedData();

            // The batch size is captured here so that GetTotalIndex uses one value for the whole
            // run.
            _batchSize = Settings.BatchSize;
            _alreadyCreatedRootCount = 0;

            _pkIndexWithLevel = new List<IndexWithLevel>();
        }

        public override List<string> GetErrorMessages()
        {
            List<string> messages = base.GetErrorMessages();

            if (!IsEnoughAccessibleValues())
            {
                messages.Add(
                    string.Format(
                        Messages.ErrorNotEnoughValuesForHierarchy,
                        Column.Name));
            }

            return messages;
        }

        private bool IsEnoughAccessibleValues()
        {
            // With nesting above 1, children are also recorded as parents, so the check passes
            // without looking at the row count.
            if (Data.MaxNestingLevel > 1)
            {
                return true;
            }

            // When NumberOfRows has no value, the lifted comparison below is false and the check
            // passes. Otherwise it passes only while the table has no more rows than
            // MaxNumberOfRoots.
            var totalCount = Column.Table.NumberOfRows;
            int maxRoots = Data.MaxNumberOfRoots;

            return totalCount > maxRoots
                ? false
                : true;
        }

        private void AddRootValue(List<string> values, int i)
        {
            int totalIndex = GetTotalIndex(i);
            // Roots are recorded at level 0 before their value is chosen, so even a null root can
            // later be picked as a parent.
            _pkIndexWithLevel.Add(new IndexWithLevel(totalIndex, 0));
            _alreadyCreatedRootCount++;

            if (IsSelfReferencingRoot(i))
            {
                // A self-referencing root points to the key of its own row.
                string pkValue = PkColumnVM.GeneratedAllValues[totalIndex];
                values.Add(pkValue);
            }
            else
            {
                values.Add(null);
            }
        }

        private int GetTotalIndex(int i)
        {
            // Example: with batch size 1000, row 5 of batch 2 maps to index 2005.
            return (ParentVM.BatchNumber * _batchSize) + i;
        }

        private bool AreChancesFullfiled(double chances)
        {
            // NextDouble returns a value in [0, 1), so a chance of 1 always succeeds and a chance
            // of 0 never does.
            return (Rand.NextDouble() < chances);
        }

        private bool IsSelfReferencingRoot(int i)
        {
            // Non-nullable columns can't hold null, so their roots always reference themselves.
            if (!Column.IsNullable)
            {
                return true;
            }

            // Example: PercentOfNullRoots 25 gives a 0.75 chance of self-reference and 0.25 of
            // null.
            double selfReferencingChances = 1 - (Data.PercentOfNullRoots / 100.0);
            return AreChancesFullfiled(selfReferencingChances);
        }

        private bool IsRoot(int i)
        {
            // The first row is always a root, so the candidate list is non-empty before any child
            // draws from it.
            if (_alreadyCreatedRootCount == 0)
            { return true; }

            // Once the root limit is reached, every later row becomes a child.
            if (Data.MaxNumberOfRoots <= _alreadyCreatedRootCount)
            { return false; }

            // With MaxNestingLevel 0, every row becomes a root until the root limit is reached.
            if (Data.MaxNestingLevel == 0)
            { return true; }

            double rootChances = GetRootChances();

            return AreChancesFullfiled(rootChances);
        }

        private double GetRootChances()
        {
            // Example: 10 roots over 1000 rows give 0.01, while 800 over 1000 give 0.8, which is
            // capped to 0.5. NumberOfRows.Value throws when the row count has no value.
            double rootChancesFunction = (double)Data.MaxNumberOfRoots / Column.Table.NumberOfRows.Value;

            return rootChancesFunction > MAX_ROOT_CHANCE
                ? MAX_ROOT_CHANCE
                : rootChancesFunction;
        }

        #endregion

        #region Cache

        [System.Diagnostics.DebuggerDisplay("Index:{Index}|Level:{Level}")]
        private class IndexWithLevel
        {
            public int Index { get; set; }
            public int Level { get; set; }

            public IndexWithLevel(int index, int level)
            {
                Index = index;
                Level = level;
            }
        }
        #endregion
    }

}
