/*
 * Keeps a running estimate of the generated script's size on the insert screen. Start hooks a
 * four-second DispatcherTimer. Each tick checks whether estimation applies, sums byte estimates
 * over the selected tables, and writes the result in megabytes to the main view model. Per table,
 * each included column's view model supplies an average per-row size scaled by row count. The text
 * overhead of INSERT and UPDATE statements is added on top, shrunk by fixed ratios when the script
 * is zipped.
 */
using DataGenerator.Helpers;
using DataGenerator.Operations;
using DataGenerator.ViewModel.Details;
using DataGenerator.ViewModel.Generators.Base;
using DataGenerator.ViewModel.Operations;
using DataGenerator.ViewModel.StartUp;
using SharedComponents.Common.Enums;
using SharedComponents.Common.Logging;
using SharedComponents.WpfEntities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Threading;

namespace DataGenerator.Common.Helper
{
    public class ScriptSizeEstimator
    {
        /// <summary>
        /// 1024 × 1024 bytes.
        /// </summary>
        public const int BYTES_IN_MB = 1048576;
        private const string COLUMN_VALUE_SEPARATOR = ", ";
        /// <summary>
        /// Fraction of repeated statement text assumed to remain after zipping.
        /// </summary>
        private const double FULL_NOTATION_PATTERN_COMPRESSION_RATIO = 0.6;

        private readonly DispatcherTimer _estimateScriptSizeTimer = new DispatcherTimer();
        private MainWindowViewModel _mainVM = MainWindowViewModel.Instance;
        private InsertViewModel InsertVM => MainWindowViewModel.Instance.InsertVM;

        /// <summary>
        /// Because it is static, once any instance has started, Start on every instance returns at
        /// once, and nothing here sets it back.
        /// </summary>
        private static bool _isRunning;

        public void Start()
        {
            if(_isRunning)
            {
                return;
            }

            _isRunning = true;

            // Shows a starting value until the first tick, which comes four seconds later.
            _mainVM.EstimatedScriptSize = "0 MB";

            _estimateScriptSizeTimer.Interval = new TimeSpan(0, 0, 4);
            // The guard above keeps the handler attached only once; a second attachment would run
            // the estimate twice per tick.
            _estimateScriptSizeTimer.Tick += EstimateScriptSizeTimerTick;
            _estimateScriptSizeTimer.Start();
        }

        public void EstimateScriptSizeTimerTick(object sender, EventArgs e)
        {
            if (!ShouldEstimationBePerformed())
            {
                return;
            }
            try
            {
                var output = EstimateScriptSize();

                // Results under 5 MB show one decimal and larger ones show whole numbers: 3.14
                // gives "3.1 MB" and 12.6 gives "13 MB".
                int decimals = 0;

                if (output < 5)
                {
                    decimals = 1;
                }

                _mainVM.EstimatedScriptSize = $"{Math.Round(output, decimals)} MB";
            }
            catch (Exception ex)
            {
                // Failures are only logged, so the display keeps its previous value and the next
                // tick tries again.
                Logger.Exception(ex, TelemetryGroup.ScriptSizeEstimation);
            }
        }

        /// <summary>
        /// Skips the work when another screen is selected, while generation runs, before the insert
        /// view is initialised, or when the estimate is switched off in settings.
        /// </summary>
        private bool ShouldEstimationBePerformed()
        {
            if (!(_mainVM.SelectedVM is InsertViewModel))
            {
                return false;
            }

            if (_mainVM.InsertVM.InsertGenerationProcess?.IsExecuting == true)
            {
                return false;
            }

            if (_mainVM.IsInsertVMInitialized == false)
            {
                return false;
            }

            if (!Settings.ShowEstimatedScriptSize)
            {
                return false;
            }

            return true;
        }

        private double EstimateScriptSize()
        {
            AverageRecordSizeWpfEntity sizeOfAllRows = CalculateScriptSizeForTables();

            double totalSizeInMB = CalculateOverallScriptSizeInMB(sizeOfAllRows);

            return totalSizeInMB;
        }

        private double CalculateOverallScriptSizeInMB(AverageRecordSizeWpfEntity size)
        {
            const double ESTIMATED_SIZE_OF_NESTED_KEYWORDS_AS_PERCENTAGE = 1.07;

            // Adds insert, update and other bytes, converts the sum to MB and adds 7 %. For
            // example, 10,485,760 bytes gives 10 MB, shown as 10.7.
            return (size.InsertSize + size.UpdateSize + size.OtherSize) / (double)BYTES_IN_MB * ESTIMATED_SIZE_OF_NESTED_KEYWORDS_AS_PERCENTAGE;
        }

        private AverageRecordSizeWpfEntity CalculateScriptSizeForTables()
        {
            AverageRecordSizeWpfEntity sizeOfAllRows = new AverageRecordSizeWpfEntity();

            foreach (TableWpfEntity table in InsertVM.SelectedTables)
            {
                if (table.NumberOfRows == null || table.NumberOfRows == 0)
                {
                    continue;
                }

                List<ColumnWpfEntity> estimatedInsertColumns = new List<ColumnWpfEntity>();

                foreach (ColumnWpfEntity column in table.Columns.Values)
                {
                    if (!ShouldIncludeColumnInScriptSizeEstimation(column))
                    {
                        continue;
                    }

                    ColumnDetailViewModel columnVM = InsertVM.GetCachedColumnVM(column);
                    if (!_mainVM.IsViewModelValid(columnVM))
                    {
                        continue;
                    }

                    AverageRecordSizeWpfEntity rowSize = columnVM.GetAverageRecordSizeInBytes();

                    // Only columns that produce insert data join the list used for per-statement
                    // INSERT overhead.
                    if (rowSize.InsertSize > 0)
                    {
                        estimatedInsertColumns.Add(column);
                    }

                    if (rowSize.UpdateSize > 0)
                    {
                        // The UPDATE statement text is priced per row here, apart from the
                        // column's own UpdateSize, which rowSize still carries into the total
                        // below.
                        sizeOfAllRows.UpdateSize += ScriptSizeForColumnUpdateIncludingFullNotation(columnVM) * table.NumberOfRows.Value;
                    }

                    // Scales the per-row figures to the whole table before adding them up; 12
                    // bytes per row over 1000 rows adds 12,000.
                    rowSize.MultiplyAll(table.NumberOfRows.Value);
                    sizeOfAllRows += rowSize;
                }

                // Both run after the column loop so they see the complete list of columns with
                // insert data.
                sizeOfAllRows.InsertSize += ColumnsSizeForDefaultValuesIfNotFullNotation(table, estimatedInsertColumns);
                sizeOfAllRows.InsertSize += ScriptSizeForTableInsertIncludingFullNotation(table, estimatedInsertColumns);
            }

            return sizeOfAllRows;
        }

        /// <summary>
        /// If script is not in full notation, we add to INSERT the collection of default columns,
        /// we need to calculate how long that is in characters
        /// </summary>
        /// <param name="table"></param>
        /// <param name="estimatedInsertColumns"></param>
        /// <returns></returns>
        private long ColumnsSizeForDefaultValuesIfNotFullNotation(
            TableWpfEntity table,
            List<ColumnWpfEntity> estimatedInsertColumns)
        {
            // Full notation already names the columns in every INSERT, so no extra column list is
            // counted.
            if (Settings.UseFullScriptNotation)
            {
                return 0;
            }

            double percentageOfRowsWithDefaultValues = GetPercentageOfRowsWithDefaultValues(table, estimatedInsertColumns);
            if (percentageOfRowsWithDefaultValues == 0)
            {
                return 0;
            }

            StringBuilder sb = new StringBuilder();

            for (int i = 0; i < estimatedInsertColumns.Count - 2; i++)
            {
                sb.Append($"[{estimatedInsertColumns[i].Name}],");
            }

            // Extra bytes are rows × percent of rows with defaults ÷ 100 × list length. For
            // example, 1000 rows, 20 % and a 30-character list give 6000 bytes, or 4200 when
            // zipped.
            double ret = (table.NumberOfRows.Value) * percentageOfRowsWithDefaultValues / 100 * sb.Length;

            if (Settings.ZipScript)
            {
                ret *= 0.7;
            }

            return (long)ret;
        }

        /// <summary>
        /// Columns with the same priorities are replacing themselves and therfore their "number of null rows" is also replaced (being
        /// 100% like if the columns were separated, but with different priorirties)
        /// </summary>
        /// <param name="table"></param>
        /// <param name="estimatedInsertColumns"></param>
        /// <returns></returns>
        private double GetPercentageOfRowsWithDefaultValues(TableWpfEntity table, List<ColumnWpfEntity> estimatedInsertColumns)
        {
            double percentOfDefaultValues = 0;

            foreach (ColumnWpfEntity column in estimatedInsertColumns)
            {
                if (column.HasDefaultValue)
                {
                    var columnVM = InsertVM.GetCachedColumnVM(column);

                    double currentColumnPercentOfDefaultValues = 0;

                    foreach (var generatorVM in columnVM.SelectedGeneratorsVMs)
                    {
                        if (generatorVM is INullAndDefaultGeneratorViewModel generatorWithDefaultVM)
                        {
                            // A generator's percentage is weighted by the share of table rows it
                            // covers: 40 % defaults from a generator covering 500 of 1000 rows
                            // adds 20.
                            currentColumnPercentOfDefaultValues += generatorWithDefaultVM.GetPercentOfDefaultValues() / ((double)table.NumberOfRows.Value / generatorVM.NumberOfRows.Value);
                        }
                    }

                    // Columns combine like independent events, so 20 % and 50 % give 20 + 50 − 10
                    // = 60 %, without counting rows where both default twice.
                    double intersection = percentOfDefaultValues * currentColumnPercentOfDefaultValues / 100;
                    percentOfDefaultValues = percentOfDefaultValues + currentColumnPercentOfDefaultValues - intersection;
                }
            }

            // Per-generator sums can push a column past 100, so the result is capped.
            if (percentOfDefaultValues > 100)
            {
                percentOfDefaultValues = 100;
            }

            return percentOfDefaultValues;
        }

        /// <summary>
        /// Per-row UPDATE overhead for one column. It counts the "&lt;column&gt; = WHERE " text,
        /// the full statement prefix in full notation, and the primary-key WHERE clause.
        /// </summary>
        private long ScriptSizeForColumnUpdateIncludingFullNotation(ColumnDetailViewModel columnVM)
        {
            TableWpfEntity table = columnVM.Column.Table;

            long ret = 0;

            string s1 = columnVM.Column.Name + " = WHERE ";

            if (Settings.UseFullScriptNotation)
            {
                s1 = $"UPDATE {table.FullName} SET ;{s1}";
            }

            ret += s1.Length;

            ret += CalculateSizeOfUpdateWhereClauseForPk(table);

            if (Settings.ZipScript)
            {
                // The zip ratio applies here whether or not full notation is on.
                ret = (long)(ret * FULL_NOTATION_PATTERN_COMPRESSION_RATIO);
            }

            int percentOfNullRows = columnVM.GetPercentOfNullValues();
            int percentOfDefaultValues = columnVM.GetPercentOfDefaultValues();

            // Rows that get null or default produce no update text, so only the rest count, using
            // integer math. For example, 40 bytes with 10 % nulls and 15 % defaults leaves 40 × 75
            // / 100 = 30.
            ret = ret * (100 - percentOfNullRows - percentOfDefaultValues) / 100;

            return ret;
        }

        /// <summary>
        /// For each primary-key column it adds "&lt;name&gt; = " plus that column's average
        /// inserted value size. Every key after the first also adds " AND ", so two keys add one
        /// AND.
        /// </summary>
        public long CalculateSizeOfUpdateWhereClauseForPk(TableWpfEntity table)
        {
            long ret = 0;

            var pkColumns = table.Columns.Values.Where(c => c.IsPrimaryKey);
            foreach (var pkColumn in pkColumns)
            {
                var columnVM = InsertVM.GetCachedColumnVM(pkColumn);

                ret += (columnVM.Column.Name + " = ").Length;
                ret += columnVM.GetAverageRecordSizeInBytes().InsertSize;

                if (columnVM.Column != pkColumns.First())
                {
                    ret += " AND ".Length;
                }
            }

            return ret;
        }

        /// <summary>
        /// Per-row INSERT overhead, multiplied by the table's row count at the end. It counts two
        /// quote characters per column that needs quotes. Full notation adds the INSERT INTO …
        /// VALUES () frame plus "[name]," per column, and only that part is compressed when
        /// zipping. The ", " separators are added afterwards, for example 4 bytes per row for three
        /// columns.
        /// </summary>
        private long ScriptSizeForTableInsertIncludingFullNotation(TableWpfEntity table, List<ColumnWpfEntity> columns)
        {
            if (columns.Count == 0)
            {
                return 0;
            }

            long ret = 0;

            if (Settings.UseFullScriptNotation)
            {
                string s1 = $"INSERT INTO {table.FullName}() VALUES ()";
                ret += s1.Length;
            }

            foreach (var column in columns)
            {
                if (BaseOperation.DoesTypeNeedQuotas(column))
                {
                    ret += 2;
                }

                if (Settings.UseFullScriptNotation)
                {
                    ret += $"[{column.Name}],".Length;
                }
            }

            if (Settings.UseFullScriptNotation && Settings.ZipScript)
            {
                ret = (long)(ret * FULL_NOTATION_PATTERN_COMPRESSION_RATIO);
            }

            ret += (columns.Count - 1) * COLUMN_VALUE_SEPARATOR.Length;

            return ret * table.NumberOfRows.Value;
        }

        private bool ShouldIncludeColumnInScriptSizeEstimation(ColumnWpfEntity column)
        {
            // If column not generated, skip
            if (!column.IsChecked)
            {
                return false;
            }

            // If column is identity, skip
            if (column.IsAutoGenerated)
            {
                return false;
            }

            return true;
        }
    }
}
