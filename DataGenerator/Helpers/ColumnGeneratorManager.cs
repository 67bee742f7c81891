/*
 * Splits a column's rows among its selected generators and, for each batch, decides which
 * generator produces each row. On the first batch it loads a remaining-row count from each
 * generator's NumberOfRows. Every batch then uses up those counts in list order or in random
 * order. For each row index it records the generator, plus that generator's position within the
 * batch, in BatchData, and then counts rows per generator into Baskets. Switching between count
 * and percent quantity mode changes which fields are editable and recomputes the other figure for
 * every generator, with the last generator taking whatever is left.
 */
using DataGenerator.ViewModel.StartUp;
using System;
using System.Collections.Generic;
using System.Linq;
using SharedComponents.Common.Enums;
using DataGenerator.ViewModel.Columns;
using DataGenerator.ViewModel.Details;
using DataGenerator.ViewModel.Generators.Base;

namespace DataGenerator.Helpers
{
    public class ColumnGeneratorManager : BaseViewModel
    {
        private int _batchSize;
        private readonly ColumnDetailViewModel columnVM;

        /// <summary>
        /// Rows each generator still has to produce across all batches. It is filled on batch 0 and
        /// decremented as rows are assigned, so it carries over from one batch to the next.
        /// </summary>
        private Dictionary<BaseColumnGeneratorViewModel, int> _numberOfDataPerGenerator;
        /// <summary>
        /// Must be set before a random-order batch with more than one generator, because
        /// GetRandomGenerator calls Next on it.
        /// </summary>
        public Random Rand { get; set; }

        private GeneratorQuantity _SelectedQuantity;
        private GeneratorOrder _SelectedOrder;

        /// <summary>
        /// Row counts per generator for the latest batch only. A generator that got no rows in that
        /// batch has no key.
        /// </summary>
        public Dictionary<BaseColumnGeneratorViewModel, BasketData> Baskets { get; set; }
        /// <summary>
        /// Read from the column view model. A value of 0 marks the first batch, which reloads the
        /// remaining counts.
        /// </summary>
        public int Batch
        {
            get 
            {
                return columnVM.BatchNumber;
            }
        }

        /// <summary>
        /// Maps each row index within the current batch, starting at 0, to its generator and index
        /// in that generator. It is replaced on every PrepareNewBatch.
        /// </summary>
        public Dictionary<int, IndexInBatchData> BatchData { get; set; }

        public List<GeneratorOrder> OrderItems
        {
            get
            {
                return new List<GeneratorOrder>() { GeneratorOrder.Ordered, GeneratorOrder.Random };
            }
        }
        public List<GeneratorQuantity> QuantityItems
        {
            get
            {
                return new List<GeneratorQuantity>() { GeneratorQuantity.Number, GeneratorQuantity.Percent };
            }
        }

        public GeneratorQuantity SelectedQuantity
        {
            get
            {
                return _SelectedQuantity;
            }
            set
            {
                _SelectedQuantity = value;
                // Setting the mode immediately changes which fields are read-only and recomputes
                // counts or percents, so columnVM must already be assigned.
                SelectedQuantityChanged();
                OnPropertyChanged();
            }
        }
        public GeneratorOrder SelectedOrder
        {
            get
            {
                return _SelectedOrder;
            }
            set
            {
                _SelectedOrder = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Identity columns always use ordered generation, and other columns take the default
        /// order. columnVM is stored before SelectedQuantity is set because that setter reads the
        /// selected generators.
        /// </summary>
        public ColumnGeneratorManager(ColumnDetailViewModel columnVM)
        {
            _batchSize = Settings.BatchSize;

            this.columnVM = columnVM;
            if (columnVM is IdentityViewModel)
            {
                SelectedOrder = GeneratorOrder.Ordered;
            }
            else 
            {
                SelectedOrder = DefaultValues.ColumnGeneratorOrderType;
            }
            SelectedQuantity = DefaultValues.ColumnGeneratorQuantityType;
        }

        public void PrepareNewBatch(int numberOfDataToGenerate)
        {
            // BatchData is rebuilt from scratch on each call. Only batch 0 reloads the remaining
            // counts, so later batches continue where the previous one stopped.
            BatchData = new Dictionary<int,IndexInBatchData>();
            if (Batch == 0)
            {
                PrepareNumberOfDataPerGenerators();
            }

            if (SelectedOrder == GeneratorOrder.Ordered)
            {
                PrepareNewOrderedBatch(numberOfDataToGenerate);
            }
            else
            {
                PrepareNewRandomBatch(numberOfDataToGenerate);
            }
            // Baskets is computed from the finished BatchData, so this call must come after the
            // ordered or random pass.
            GroupBatchDataIntoBaskets();
        }

        public void RecalculateNumberOfRows()
        {
            // Recomputes whichever figure the current mode does not edit: percents from counts in
            // Number mode, and counts from percents in Percent mode.
            if (SelectedQuantity == GeneratorQuantity.Number)
            {
                RecalculatQuantityeNumberOfRows();
            }
            else
            {
                RecalculatQuantityePercentOfRows();
            }
        }

        public void ManageGeneratorQuantityAccessibility()
        {
            foreach (BaseColumnGeneratorViewModel gen in columnVM.SelectedGeneratorsVMs)
            {
                // The last generator is always read-only because its share is derived as the
                // remainder. The continue also skips its validation call.
                if (gen.IsLastGenerator)
                {
                    gen.IsQuantityNumberReadOnly = true;
                    gen.IsQuantityPercentReadOnly = true;
                    continue;
                }

                if (SelectedQuantity == GeneratorQuantity.Number)
                {
                    gen.IsQuantityPercentReadOnly = true;
                    gen.IsQuantityNumberReadOnly = false;
                }
                else
                {
                    gen.IsQuantityPercentReadOnly = false;
                    gen.IsQuantityNumberReadOnly = true;
                }

                gen.ValidateQuantityPropertyChange();
            }
        }

        private void GroupBatchDataIntoBaskets()
        {
            // Example: BatchData rows for A, A and B give Baskets with A holding 2 rows and B
            // holding 1.
            Baskets = BatchData.Values.GroupBy(x => x.Generator)
                .Select(g => new { Key = g.Key, Count = g.Count() })
                .ToDictionary(k => k.Key, v => new BasketData() { NumberOfRows = v.Count });
        }

        private BaseColumnGeneratorViewModel GetRandomGenerator()
        {
            // A single generator is returned without checking its remaining count.
            if (columnVM.SelectedGeneratorsVMs.Count == 1)
            {
                return columnVM.SelectedGeneratorsVMs[0];
            }

            int randomIndex = Rand.Next(columnVM.SelectedGeneratorsVMs.Count);

            BaseColumnGeneratorViewModel generator = null;
            // The scan starts at a random index and walks forward, wrapping from the end back to
            // 0, until it finds a generator with rows left. For example, with three generators, a
            // start of 2 and only the first still having rows, it checks index 2 and then 0.
            for (int i = randomIndex; ; i++)
            {
                if (i == columnVM.SelectedGeneratorsVMs.Count)
                {
                    i = 0;
                }
                generator = columnVM.SelectedGeneratorsVMs[i];
                if (_numberOfDataPerGenerator[generator] != 0)
                {
                    break;
                }
            }
          
            return generator;
        }

        private void PrepareNewRandomBatch(int numberOfDataToGenerate)
        {
            // Counts each generator's rows within this batch only, so IndexInGenerator restarts at
            // 0 in every batch. A draw of A, B, A gives indices 0, 0 and 1.
            Dictionary<BaseColumnGeneratorViewModel, int> indexInGenerators = new Dictionary<BaseColumnGeneratorViewModel, int>();
            for (int i = 0; i < numberOfDataToGenerate; i++)
            {
                BaseColumnGeneratorViewModel gen = GetRandomGenerator();
                // Decrementing here keeps exhausted generators out of later draws, both in this
                // batch and in later ones.
                _numberOfDataPerGenerator[gen] -= 1;
 
                if (!indexInGenerators.ContainsKey(gen))
                {
                    indexInGenerators.Add(gen, 0);
                }
                else 
                {
                    indexInGenerators[gen] = indexInGenerators[gen] + 1;
                }

                IndexInBatchData indexInBatch = new IndexInBatchData(indexInGenerators[gen], gen);
                BatchData.Add(i, indexInBatch);
            }

        }

        private void PrepareNewOrderedBatch(int numberOfDataToGenerate)
        {
            int indexInGenerator = 0;
            // Starts from the first dictionary entry that still has rows left, and the index
            // within it starts at 0.
            BaseColumnGeneratorViewModel gen = _numberOfDataPerGenerator.First(x=> x.Value != 0).Key;

            for (int i = 0; i < numberOfDataToGenerate; i++)
            {
                

                // The entry is built before the decrement and the index update, so it captures
                // this row's own index.
                IndexInBatchData indexInGen = new IndexInBatchData(indexInGenerator, gen);

                _numberOfDataPerGenerator[gen] -= 1;
                // Example: with A at 2 remaining and B at 3, a batch of 4 gives (0,A), (1,A),
                // (0,B), (1,B) and leaves B with 1. After a generator runs out, later list entries
                // with nothing left are skipped, and past the last entry gen becomes null.
                if (_numberOfDataPerGenerator[gen] == 0)
                {
                    gen = GetNextOrderedGenerator(gen, columnVM.SelectedGeneratorsVMs);
                    while (gen != null && _numberOfDataPerGenerator[gen] == 0)
                    {
                        gen = GetNextOrderedGenerator(gen, columnVM.SelectedGeneratorsVMs);
                    }
                    indexInGenerator = 0;
                }
                else 
                {
                    indexInGenerator += 1;
                }
                BatchData.Add(i, indexInGen);
            }
        }

        /// <summary>
        /// Returns the entry after gen in the list. It returns null when gen is the last entry or
        /// is not in the list, because the loop stops before the final index.
        /// </summary>
        private BaseColumnGeneratorViewModel GetNextOrderedGenerator(BaseColumnGeneratorViewModel gen, IList<BaseColumnGeneratorViewModel> gens)
        {
            for (int i = 0; i < gens.Count - 1; i++)
            {
                if(gens[i] == gen)
                {
                    return gens[i + 1];
                } 
            }
            return null;
        }

        //first batch
        private void PrepareNumberOfDataPerGenerators()
        {
            // Uses NumberOfRows.Value, so every selected generator needs a row count by the time
            // of the first batch.
            _numberOfDataPerGenerator = new Dictionary<BaseColumnGeneratorViewModel, int>();

            foreach (BaseColumnGeneratorViewModel gen in columnVM.SelectedGeneratorsVMs)
            {
                _numberOfDataPerGenerator.Add(gen, gen.NumberOfRows.Value);
            }
        }

        /// <summary>
        /// Maps a row index over the whole column to a generator by subtracting each generator's
        /// row count in list order. With counts 3 and 5, index 4 becomes 1 after the first
        /// generator and falls in the second. An index past the total returns null.
        /// </summary>
        private BaseColumnGeneratorViewModel GetGeneratorForOrderedTotalIndex(int totalIndex)
        {
            for (int i = 0; i < columnVM.SelectedGeneratorsVMs.Count; i++)
            {
                if (columnVM.SelectedGeneratorsVMs[i].NumberOfRows > totalIndex)
                {
                    return columnVM.SelectedGeneratorsVMs[i];
                }
                totalIndex -= columnVM.SelectedGeneratorsVMs[i].NumberOfRows.Value;
            }
            return null;
        }

        private void SelectedQuantityChanged()
        {
            // Runs on every SelectedQuantity assignment, including the one in the constructor.
            ManageGeneratorQuantityAccessibility();
            RecalculateNumberOfRows();
        }

        /// <summary>
        /// Each generator before the last gets the table row count times its percent, divided by
        /// 100 with truncation. The last gets the leftover rows (never below 0) and 100 minus the
        /// others' percents (never below 0). Example: 10 rows with 33% and 33% gives 3 and 3, and
        /// the last gets 4 rows and 34%.
        /// </summary>
        private void RecalculatQuantityePercentOfRows()
        {
            int generatorCountRowsSum = 0;
            int generatorPercentRowsSum = 0;

            foreach (BaseColumnGeneratorViewModel gen in columnVM.SelectedGeneratorsVMs)
            {
                if (gen.IsLastGenerator)
                {
                    if (generatorPercentRowsSum > 100)
                    {
                        generatorPercentRowsSum = 100;
                    }
                    int lastGenPercent = 100 - generatorPercentRowsSum;

                    if (lastGenPercent != gen.PercentOfRows)
                    {
                        gen.PercentOfRows = lastGenPercent;
                    }
                    // Because the other counts are truncated, rows lost to rounding go to the last
                    // generator.
                    int lastGenCount = columnVM.Column.Table.NumberOfRows.GetValueOrDefault() - generatorCountRowsSum;
                    if (lastGenCount < 0)
                    {
                        lastGenCount = 0;
                    }
                    gen.NumberOfRows = lastGenCount;
                }
                else
                {
                    generatorPercentRowsSum += gen.PercentOfRows.GetValueOrDefault();

                    // Without a positive table row count the percents cannot be turned into
                    // counts, so the count is cleared.
                    if (columnVM.Column.Table.NumberOfRows > 0)
                    {
                        int genCount = (columnVM.Column.Table.NumberOfRows.Value * gen.PercentOfRows.GetValueOrDefault()) / 100;
                        generatorCountRowsSum += genCount;
                        gen.NumberOfRows = genCount;
                    }
                    else
                    {
                        gen.NumberOfRows = null;
                    }
                }
            }
        }

        /// <summary>
        /// Each generator before the last gets its rounded share of the table rows as a percent.
        /// That share is reduced if it would push the running total past 100. Example: 3 table rows
        /// with counts 1 and 1 give 33% and 33%, and the last generator gets 1 row and 34%.
        /// </summary>
        private void RecalculatQuantityeNumberOfRows()
        {
            int generatorCountRowsSum = 0;
            int generatorPercentRowsSum = 0;

            foreach (BaseColumnGeneratorViewModel gen in columnVM.SelectedGeneratorsVMs)
            {
                if (gen.IsLastGenerator)
                {
                    int lastGenCount = columnVM.Column.Table.NumberOfRows.GetValueOrDefault() - generatorCountRowsSum;
                    if (lastGenCount < 0)
                    {
                        lastGenCount = 0;
                    }
                    if (lastGenCount != gen.NumberOfRows)
                    {
                        gen.NumberOfRows = lastGenCount;
                    }
                    // The running total is capped at 100, so this is never negative. Without a
                    // positive table row count no percents are added, and the last generator gets
                    // 100.
                    gen.PercentOfRows = 100 - generatorPercentRowsSum;
                }
                else
                {
                    generatorCountRowsSum += gen.NumberOfRows.GetValueOrDefault();

                    if (columnVM.Column.Table.NumberOfRows > 0)
                    {
                        // Math.Round uses banker's rounding by default, so an exact half such as
                        // 12.5 becomes 12.
                        int genPercent = (int)Math.Round((((double)gen.NumberOfRows.GetValueOrDefault() / columnVM.Column.Table.NumberOfRows.Value) * 100));
                        if(generatorPercentRowsSum + genPercent > 100)
                        {
                            genPercent = 100 - generatorPercentRowsSum;
                        }
                        generatorPercentRowsSum += genPercent;
                        gen.PercentOfRows = genPercent;
                    }
                    else
                    {
                        gen.PercentOfRows = null;
                    }
                }
            }
        }
    }

}
