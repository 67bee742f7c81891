using DataGenerator.ViewModel.Details;
using DataGenerator.ViewModel.Operations;
using DataGenerator.ViewModel.StartUp;
using SharedComponents;
using SharedComponents.WpfEntities;
using SharedComponents.WpfEntities.Base;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;

namespace DataGenerator.Helpers
{
    /// <summary>
    /// A helper class that provides functionality for the current batch number for 
    /// generating values for columns.
    /// </summary>
    [DebuggerDisplay("Table: {Table.Name}, Index {BatchIndex}, Batch {BatchNumber}/{NumberOfBatches}")]
    public class TableScriptData
    {
        /// <summary>
        /// Copied from Settings at construction; later changes to Settings.BatchSize do not affect
        /// this table's index arithmetic.
        /// </summary>
        private int _batchSize;
        /// <summary>
        /// Remaining row quota per custom generator for the whole operation; decremented on each
        /// row assigned and never reset between batches.
        /// </summary>
        private Dictionary<CustomGeneratorDetailViewModel, int> _numberOfDataPerGenerator;
        /// <summary>
        /// Output column, then batch-local row index, to the generator filling that cell; rebuilt
        /// for every batch.
        /// </summary>
        private Dictionary<ColumnWpfEntity, Dictionary<int, CustomGeneratorDetailViewModel>> _cgPerColumn;

        public bool HasGeneratedInsertScriptHeader { get; set; }
        public TableWpfEntity Table { get; set; }
        public List<ColumnDetailViewModel> Columns { get; set; }
        public List<ColumnDetailViewModel> PrimaryKeyColumns { get; set; }
        public int NumberOfBatches { get; set; }
        public int NumberOfDataToGenerate { get; set; }
        public int BatchIndex { get; set; }
        public int BatchNumber { get; set; }
        public StringBuilder InsertStringBuilder { get; set; }
        public StringBuilder UpdateStringBuilder { get; set; }
        public MultipleColumnUniqueConstraintManager MultipleColumnUniqueConstraintManager { get; set; }

        public TableScriptData(TableWpfEntity table)
        {
            _batchSize = Settings.BatchSize;
            Table = table;
            NumberOfBatches = GetNumberOfBatches();
            // Quotas are filled once per table, so they span all batches.
            FillCustomGeneratorsNumberOfRowsToGenerate();
        }

        public void CalculateNumberOfRowsInBatch(int batchNumber)
        {
            //number of rows calculated as step back (Number Of Rows - (BatchNumber * BatchSize))
            BatchNumber = batchNumber;
            // Rows left after earlier batches, capped at the batch size: 2500 rows with size 1000
            // gives 1000 for batch 0 and 500 for batch 2.
            int numberOfRows = (Table.NumberOfRows.Value) - (batchNumber * _batchSize);
            if (numberOfRows > _batchSize)
            {
                numberOfRows = _batchSize;
            }
            NumberOfDataToGenerate = numberOfRows;
        }

        public void PrepareDataForNewBatch()
        {
            //initialize the stringbuilder object with size big enough to store the entire batch
            //row per batchsize * 5 (assumption is that a value takes in average 5 characters)
            int valueSize = Columns.Count * 5;
            //batchsize * value size
            InsertStringBuilder = new StringBuilder(valueSize * Settings.BatchSize);
            UpdateStringBuilder = new StringBuilder();
            // Must run after CalculateNumberOfRowsInBatch, because the loop covers
            // NumberOfDataToGenerate rows and uses BatchNumber for the total index.
            PrepareCustomGeneratorBatchData();
        }

        public int GetNumberOfRowsGeneratedByCg(ColumnDetailViewModel columnVM)
        {
            //if column does not have a cg
            if (!_cgPerColumn.ContainsKey(columnVM.Column))
            {
                // 0 for columns with no custom generator; otherwise the number of rows in the
                // current batch it fills.
                return default(int);
            }
            return _cgPerColumn[columnVM.Column].Count;
        }

        public bool IsGeneratedByCustomGenerator(ColumnDetailViewModel columnVM)
        {
            //if column does not have a cg
            if (!_cgPerColumn.ContainsKey(columnVM.Column))
            {
                return false;
            }
            //there is no generated value for this batch index
            if (!_cgPerColumn[columnVM.Column].ContainsKey(BatchIndex))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns a custom generator detail vm that is used for the spcified row.
        /// </summary>
        /// <returns>There usually should only be one, but there is no constraint that would prevent
        /// using multiple generators for a single row.</returns>
        public List<CustomGeneratorDetailViewModel> GetCgsUsedForRow()
        {
            // Distinct collapses a generator that fills several columns of the same row into one
            // entry.
            return _cgPerColumn.Where(x => x.Value.ContainsKey(BatchIndex))
                .Select(x => x.Value[BatchIndex])
                .Distinct()
                .ToList();
        }

        /// <summary>
        /// Returns a custom generator detail vm that is used for the spcified row and column.
        /// </summary>
        /// <returns>There usually should only be one, but there is no constraint that would prevent
        /// using multiple generators for a single row.</returns>
        public CustomGeneratorDetailViewModel GetCgsUsedForRow(ColumnDetailViewModel columnVM)
        {
            // No guard: call only when IsGeneratedByCustomGenerator is true for the column,
            // otherwise the indexer throws KeyNotFoundException.
            return _cgPerColumn[columnVM.Column][BatchIndex];
        }

        private int GetTotalOperationNumber(int index)
        {
            // Converts a batch-local index to a whole-operation index, e.g. batch 1, size 1000,
            // index 7 gives 1007.
            return (BatchNumber * _batchSize) + index;
        }

        public int GetTotalOperationNumber()
        {
            return (BatchNumber * _batchSize) + BatchIndex;
        }

        private void FillCustomGeneratorsNumberOfRowsToGenerate()
        {
            _numberOfDataPerGenerator = new Dictionary<CustomGeneratorDetailViewModel, int>();
            var insertVM = MainWindowViewModel.Instance.InsertVM;
            //get number of data to generate for cg for whole operation
            foreach (var cg in Table.CustomGeneratorsList.CustomGenerators)
            {
                var cgDetail = insertVM.GetCachedDetailVM<CustomGeneratorDetailViewModel>(cg);
                // Quota for the whole operation, not per batch.
                int numberOfGenerate = cgDetail.GetNumberOfRowsToGenerate();
                _numberOfDataPerGenerator.Add(cgDetail, numberOfGenerate);
            }
        }

        private void PrepareCustomGeneratorBatchData()
        {
            //<output, <rowNumber, cgDetailVM>>
            _cgPerColumn = new Dictionary<ColumnWpfEntity, Dictionary<int, CustomGeneratorDetailViewModel>>();
            //check if there are cgs
            if (Table.CustomGeneratorsList.CustomGenerators?.Count < 1)
            {
                return;
            }
            // Zero is excluded also because ShouldUseRandomGeneratorForThisIteration divides by
            // the row count.
            if (Table.NumberOfRows == null || Table.NumberOfRows == 0)
            {
                return;
            }
            //populate cg detail vms and then sort them
            var cgDetailVMs = GetCgDetailViewModels();
            if (cgDetailVMs.Count == 0)
            {
                return;
            }
            //for each row
            for (int index = 0; index < NumberOfDataToGenerate; index++)
            {
                // Start rows are compared with this total index, so they count across all batches.
                int totalOperationIndex = GetTotalOperationNumber(index);

                //iterations that can be used in this batch. if at least two cg use a single column
                //only one of those cgs can be used
                HashSet<ColumnWpfEntity> iterationColumns = new HashSet<ColumnWpfEntity>();
                //for each cgDetailVM check if they needs values and are based on order
                //and should be used as data source for this iteration
                foreach (var cgDetailVM in cgDetailVMs)
                {
                    //check if it belongs to the valid columns
                    if (CanUseCgForIteration(cgDetailVM, totalOperationIndex, iterationColumns))
                    {
                        foreach (var column in cgDetailVM.CgInfo.CustomGenerator.Outputs)
                        {
                            if (iterationColumns.Contains(column) == false)
                            {
                                iterationColumns.Add(column);
                            }
                        }
                        // Stored under the batch-local index, which is what BatchIndex is later
                        // compared against.
                        AddCgToListOfUsedGenerators(cgDetailVM, index);
                    }
                }
            }
        }

        /// <summary>
        /// Checks there are enough rows among possible select columns
        /// and that row index is within valid range of indexes that should be generated 
        /// by this generator
        /// </summary>
        /// <param name="cgDetailVM"></param>
        /// <param name="index"></param>
        /// <param name="iterationColumns">Columns from group of which only one cg should be used</param>
        /// <returns></returns>
        private bool CanUseCgForIteration(CustomGeneratorDetailViewModel cgDetailVM, int index,
            HashSet<ColumnWpfEntity> iterationColumns)
        {
            if (cgDetailVM.CgInfo?.CustomGenerator?.Outputs == null)
            {
                return false;
            }
            if (cgDetailVM.CgInfo.CustomGenerator.Outputs.Count < 1)
            {
                return false;
            }
            //check quota for number of rows that can be used to generate
            //cg outputs
            if (_numberOfDataPerGenerator[cgDetailVM] < 1)
            {
                return false;
            }
            //already is using this column
            if (cgDetailVM.CgInfo.CustomGenerator.Outputs.Any(o => iterationColumns.Contains(o)))
            {
                return false;
            }
            //check if row index is within range specified by cg
            if (IsCgWithinValidIterationRange(cgDetailVM, index) == false)
            {
                return false;
            }
            // Non-random generators fill every row from their start row until the quota runs out.
            if (cgDetailVM.SelectedOrder == SharedComponents.Common.Enums.GeneratorOrder.Random)
            {
                if (ShouldUseRandomGeneratorForThisIteration(cgDetailVM, index) == false)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// based on the the propensity try a dice role - 25 % of cgs should be used in 25% of cases etc.
        /// </summary>
        /// <param name="cgDetailVM"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        private bool ShouldUseRandomGeneratorForThisIteration(CustomGeneratorDetailViewModel cgDetailVM, int index)
        {
            //get propensity
            double propensity = cgDetailVM.GetNumberOfRowsToGenerate() / (double)Table.NumberOfRows.Value;
            //and use dice roll to determine whether to use or not
            if (cgDetailVM.Rand.NextDouble() <= propensity)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Checks that iteration index is not before the start iteration.
        /// </summary>
        /// <param name="cgDetailVM"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        private bool IsCgWithinValidIterationRange(CustomGeneratorDetailViewModel cgDetailVM, int index)
        {
            // Only a lower bound; the upper end is limited by the quota alone.
            return cgDetailVM.GetStartRowIndex() <= index;
        }

        /// <summary>
        /// Gets custom generator detail view models in the right generation order.
        /// </summary>
        private List<CustomGeneratorDetailViewModel> GetCgDetailViewModels()
        {
            // LocalOrder sets priority among generators sharing output columns.
            var cgs = Table.CustomGeneratorsList.CustomGenerators.OrderBy(x => x.LocalOrder).ToList();

            var insertVM = MainWindowViewModel.Instance.InsertVM;
            List<CustomGeneratorDetailViewModel> sortedDetailVMs = new List<CustomGeneratorDetailViewModel>();
            foreach (var cgWpfEntity in cgs)
            {
                var cgDetailVM = insertVM.GetCachedDetailVM<CustomGeneratorDetailViewModel>(cgWpfEntity);
                sortedDetailVMs.Add(cgDetailVM);
            }
            return sortedDetailVMs;
        }

        /// <summary>
        /// Adds Cg into collection that stores cg data for next item and updates number
        /// of rows that are left to be generated by selected cg.
        /// </summary>
        /// <param name="usedCgDetailVM"></param>
        /// <param name="index"></param>
        private void AddCgToListOfUsedGenerators(CustomGeneratorDetailViewModel usedCgDetailVM, int index)
        {
            //update number of rows left to be generated
            _numberOfDataPerGenerator[usedCgDetailVM]--;

            //for each column specify that it is generated by cg
            foreach (var output in usedCgDetailVM.CgInfo.CustomGenerator.Outputs)
            {
                if (!_cgPerColumn.ContainsKey(output))
                {
                    _cgPerColumn.Add(output, new Dictionary<int, CustomGeneratorDetailViewModel>());
                }
                // Dictionary.Add throws on a duplicate index; CanUseCgForIteration rejects any
                // generator whose outputs are already claimed for this row, so no column gets two
                // generators on one row.
                _cgPerColumn[output].Add(index, usedCgDetailVM);
            }
        }

        private int GetNumberOfBatches()
        {
            if (Table.NumberOfRows == null)
            {
                return 0;
            }
            // Rounds up so a partial last batch counts, e.g. 2001 rows with size 1000 gives 3
            // batches.
            return (int)Math.Ceiling((double)Table.NumberOfRows.Value / _batchSize);
        }
    }
}
