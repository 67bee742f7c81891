/*
 * Fills a foreign key column by choosing row indexes into the referenced primary key column's
 * generated values. For a unique FK, _pkIndexes is a pool with one flagged entry per PK row. Each
 * entry is used at most once, and the pool is rebuilt in ClearGeneratedData. For a non-unique FK,
 * any PK row may be chosen repeatedly. The parent's MultiColumnFkHelper stores the indexes chosen
 * for the current batch and attempt. Another column of the same key can then reuse them, so a
 * composite key points at the same PK rows.
 */
using DataGenerator.ViewModel.Columns;
using SharedComponents.Common.Enums;
using SharedComponents.WpfEntities;
using System.Collections.Generic;
using System.Linq;
using DataGenerator.Entities.Generators;
using DataGenerator.Helpers;
using DataGenerator.Resources.Languages;
using DataGenerator.ViewModel.Details;
using DataGenerator.ViewModel.Generators.Base;

namespace DataGenerator.ViewModel.Generators.ForeignKeyGen
{
    /// <summary>
    /// Values already generated for the referenced primary key column are reused for each cell.
    /// There is also an option of how many NULL and DEFAULT values to be included.
    /// </summary>
    public class ForeignKeyReusePkValuesGeneratorViewModel : NullAndDefaultGeneratorViewModel<ForeignKeyViewModel, NullAndDefaultEntity>
    {
        /// <summary>
        /// This pool is built in ClearGeneratedData only when the column is unique and the PK
        /// table's row count is known; otherwise it is null. Used entries are flagged rather than
        /// removed, until the purge in GetNextRandomIndex.
        /// </summary>
        private List<IdWithRemovedFlag> _pkIndexes;

        #region Generator manipulation and template

        /// <summary>
        /// Gets the template's details
        /// </summary>
        public override GeneratorTemplate TemplateDetails => GetTemplateDetails(Languages.genFkResuePkDescription);

        /// <summary>
        /// Gets the generator's name
        /// </summary>
        public override string GeneratorName => Languages.genForeignKeyReusePkValue;

        #endregion

        #region Properties

        /// <summary>
        /// Gets the referenced primary key column view model.
        /// </summary>
        public ColumnDetailViewModel PkColumnVM => ParentVM.PkColumnVM;

        #endregion

        #region Initializaiton

        public ForeignKeyReusePkValuesGeneratorViewModel(ForeignKeyViewModel columnDetailContentVM)
            : base(columnDetailContentVM)
        {
        }

        #endregion

        #region Generation functions

        /// <summary>
        /// Gets the generated value for cell
        /// </summary>
        /// <returns>Values taken from the referenced primary key column</returns>
        public override List<string> GenerateValues(int numberOfRows)
        {
            List<string> retVal = new List<string>(numberOfRows);
            PrepareNullAndDefaultIndexes(numberOfRows);
            // The indexes for the whole batch are chosen before the loop. A null entry becomes a
            // NULL cell.
            List<int?> pkIndexesToUse = GetPkIndexesToUseInBatch(numberOfRows);
            for (int i = 0; i < numberOfRows; i++)
            {
                if (!pkIndexesToUse[i].HasValue)
                {
                    retVal.Add(null);
                    continue;
                }

                int currentIndex = pkIndexesToUse[i].Value;
                // The PK column's values must already be generated, and the index must be below
                // its row count.
                string generatedVal = PkColumnVM.GeneratedAllValues[currentIndex];
                retVal.Add(generatedVal);
            }

            return retVal;
        }

        #endregion

        #region Get methods

        public override int GetNumberOfUniqueValues()
        {
            return PkColumnVM.GetNumberOfUniqueValues();
        }

        /// <summary>
        /// Calculates the average record size in bytes for the generator
        /// </summary>
        /// <returns>Average record size in bytes</returns>
        public override AverageRecordSizeWpfEntity GetAverageRecordSizeInBytes()
        {
            // Without a PK row count, no size can be estimated, so an empty size entity is
            // returned.
            if (!PkColumnVM.Column.Table.NumberOfRows.HasValue)
            {
                return new AverageRecordSizeWpfEntity();
            }

            long avgValueSize = PkColumnVM.GetAverageRecordSizeInBytes().InsertSize;

            // A nullable FK is treated as filled by an update operation. Its value size is then
            // reported as update size instead of insert size.
            if (IsFkFilledOnUpdate())
            {
                return CalculateAverageRecordSizeIncludingUpdateOperation(avgValueSize);
            }
            else
            {
                return CalculateAverageInsertSizeIncludingNullsAndDefaults(avgValueSize);
            }
        }

        #endregion

        public override void ClearGeneratedData()
        {
            base.ClearGeneratedData();
            // The index pool is rebuilt here, so every PK row becomes available again for a unique
            // FK.
            _pkIndexes = GetPkNumberOfRowsAsListOfIndexes();
        }

        private bool IsFkFilledOnUpdate()
        {
            return Column.IsNullable;
        }

        private AverageRecordSizeWpfEntity CalculateAverageRecordSizeIncludingUpdateOperation(long avgValueSize)
        {
            // The constructor argument is a fixed insert size. The update size is the PK value
            // size adjusted for the zip option.
            return new AverageRecordSizeWpfEntity(4) { UpdateSize = (long)CalculateAverageRecordSizeIncludingZipOption(avgValueSize) };
        }

        private List<int?> GetPkIndexesToUseInBatch(int numberOfRows)
        {
            // If another column of the same key has already chosen indexes for this batch and
            // attempt, those indexes are reused first. For example, 100 rows with 100 stored
            // indexes leaves 0 to choose, and the method returns at once. If only 60 were stored,
            // 40 new ones are appended.
            List<int?> retVal = GetAlreadyGeneratedIndexesForSharedFk(numberOfRows);
            numberOfRows -= retVal.Count;
            if (numberOfRows < 1)
            {
                return retVal;
            }

            for (int i = 0; i < numberOfRows; i++)
            {
                // Indexes listed in NullIndexes become null, so those cells are written as NULL
                // instead of using a PK row.
                if (NullIndexes.Contains(i))
                {
                    retVal.Add(null);
                    continue;
                }

                int nextIndex = GetNextRandomIndex();
                retVal.Add(nextIndex);
            }

            // Recording the batch and attempt next to the chosen indexes lets sibling FK columns
            // recognise and reuse this choice in AreAlreadyGeneratedIndexesForSharedFk.
            ParentVM.MultiColumnFkHelper.Attempt = ParentVM.Attempt;
            ParentVM.MultiColumnFkHelper.SelectedIndexes = retVal;
            ParentVM.MultiColumnFkHelper.BatchNumber = ParentVM.BatchNumber;

            return retVal;
        }

        private List<int?> GetAlreadyGeneratedIndexesForSharedFk(int numberOfRows)
        {
            if (AreAlreadyGeneratedIndexesForSharedFk())
            {
                return ParentVM.MultiColumnFkHelper.SelectedIndexes.Take(numberOfRows).ToList();
            }
            else
            {
                return new List<int?>();
            }
        }

        private bool AreAlreadyGeneratedIndexesForSharedFk()
        {
            // Either value being null means no indexes have been recorded yet.
            if (ParentVM.MultiColumnFkHelper.BatchNumber == null || ParentVM.MultiColumnFkHelper.Attempt == null)
            {
                return false;
            }
            if (ParentVM.MultiColumnFkHelper.BatchNumber == ParentVM.BatchNumber && ParentVM.MultiColumnFkHelper.Attempt == ParentVM.Attempt)
            {
                return true;
            }

            return false;
        }

        private int GetNextRandomIndex()
        {
            // For a unique FK, random pool entries are drawn until an unused one appears. After
            // more than 50 tries, used entries are purged so that the remaining draws hit only
            // unused rows. The chosen entry is then flagged, so it is never returned again.
            if (ParentVM.IsUnique)
            {
                IdWithRemovedFlag rowNumberWithRemovedFlag;
                int tries = 0;
                do
                {
                    if (tries > 50)
                    {
                        _pkIndexes.RemoveAll(x => x.IsRemoved);
                    }
                    tries++;
                    int randomIndex = Rand.Next(_pkIndexes.Count);
                    rowNumberWithRemovedFlag = _pkIndexes[randomIndex];
                } while (rowNumberWithRemovedFlag.IsRemoved);
                rowNumberWithRemovedFlag.IsRemoved = true;
                return rowNumberWithRemovedFlag.Id;
            }

            // For a non-unique FK, any PK row can be picked, and repeats are allowed. This
            // requires the PK table's row count to be set.
            return Rand.Next(PkColumnVM.Column.Table.NumberOfRows.Value);
        }

        private List<IdWithRemovedFlag> GetPkNumberOfRowsAsListOfIndexes()
        {
            // The pool is needed only for unique FKs. It is also null when the PK row count is
            // unknown.
            if (!ParentVM.IsUnique)
            {
                return null;
            }
            int? pkParentNumberOfRows = PkColumnVM.Column.Table.NumberOfRows;
            if (!pkParentNumberOfRows.HasValue)
            {
                return null;
            }
            int length = pkParentNumberOfRows.Value;
            IdWithRemovedFlag[] uniqueArray = new IdWithRemovedFlag[length];
            // Builds indexes 0 to n-1, all unused. For example, 3 PK rows give entries 0, 1 and 2
            // with the removed flag set to false.
            for (int i = 0; i < length; i++)
            {
                uniqueArray[i] = new IdWithRemovedFlag(i, false);
            }

            return uniqueArray.ToList();
        }
    }
}
