/*
 * Lists foreign key columns that have no index and belong to tables at or above a row-count
 * threshold, each paired with a generated index script. AnalyzeAsync runs the scan on a
 * thread-pool task, keeps IsWorking set for its duration and reports any exception through
 * ShowError. The results are sorted by row count, largest first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DataGenerator.Common.Helper;
using DataGenerator.Helpers;
using DataGenerator.ViewModel.StartUp;
using DataLoaders;
using SharedComponents.Common.Enums;
using SharedComponents.Common.Logging;
using SharedComponents.Common.Logic;
using SharedComponents.WpfEntities;
using DataLoaders.Entities.Db;

namespace DataGenerator.ViewModel.Analyzers
{
    public class MissingIndexesOnFkColumnsViewModel : BaseViewModel
    {
        #region dataMembers
        private DatabaseWpfEntity _db;

        /// <summary>
        /// Null disables the row filter; otherwise tables with fewer rows are skipped. With the
        /// default of 10000, a 9,999-row table is skipped and a 10,000-row table is scanned.
        /// </summary>
        private int? _ExistingRowsThreshold;
        public int? ExistingRowsThreshold
        {
            get { return _ExistingRowsThreshold; }
            set
            {
                _ExistingRowsThreshold = value;
                OnPropertyChanged("ExistingRowsThreshold");
            }
        }

        private MissingIndexOnFkInfo _SelectedMissingIndex;
        public MissingIndexOnFkInfo SelectedMissingIndex
        {
            get { return _SelectedMissingIndex; }
            set
            {
                _SelectedMissingIndex = value;
                OnPropertyChanged("SelectedMissingIndex");
            }
        }

        private List<MissingIndexOnFkInfo> _fkColumnsWithMissingIndexes;
        public List<MissingIndexOnFkInfo> FkColumnsWithMissingIndexes
        {
            get { return _fkColumnsWithMissingIndexes; }
            set
            {
                _fkColumnsWithMissingIndexes = value;
                OnPropertyChanged("FkColumnsWithMissingIndexes");
            }
        }

        #endregion
        public MissingIndexesOnFkColumnsViewModel()
        {
            ExistingRowsThreshold = 10000;
        }

        public async Task AnalyzeAsync()
        {
            IsWorking = true;

            try
            {
                await Task.Run(() => Analyze());
            }
            catch (Exception ex)
            {
                ShowError(ex, TelemetryGroup.MissingIndexes);
            }
            finally
            {
                // Cleared in finally, so the busy state ends whether the scan succeeds or fails.
                IsWorking = false;
            }
        }

        #region private methods
        /// <summary>
        /// Reloads the cached database on each run and resets the backing field directly, without a
        /// change notification.
        /// </summary>
        private void PrepareData()
        {
            Telemetry.Feature("MissIndexOnFk", TelemetryGroup.MissFkIndex);

            _db = DataLoader.GetCachedDatabase(Settings.Connection.ConnectionString);
            _fkColumnsWithMissingIndexes = new List<MissingIndexOnFkInfo>();
        }

        /// <summary>
        /// A column counts as part of a multi-column key when any foreign key whose EndTwoColumn is
        /// this column has a Group.
        /// </summary>
        private bool IsMultiColumnFk(ColumnWpfEntity column)
        {
            var fksWithEndTwo = _db.ForeignKeys.Where(x => x.EndTwoColumn == column).ToList();
            return fksWithEndTwo.Any(x => x.Group != null);
        }

        private void Analyze()
        {
            PrepareData();

            var fkColumnsWithMissingIndexes = new List<MissingIndexOnFkInfo>();

            foreach (var table in _db.Tables.Values)
            {
                if (ExistingRowsThreshold != null && (table.NumberOfExistingRows < ExistingRowsThreshold))
                    continue;

                foreach (var col in table.Columns.Values)
                {
                    // Columns in multi-column keys are left out, so only single-column foreign
                    // keys without an index are reported.
                    if (col.IsForeignKey && !col.HasIndex && !IsMultiColumnFk(col))
                    {
                        var fk = new MissingIndexOnFkInfo(col);
                        fk.Script = ScriptHelper.GenerateIndexScript(col.Name, null, col.Table.FullName);
                        fkColumnsWithMissingIndexes.Add(fk);
                    }
                }
            }

            // Assigning through the property raises the notification once, with the complete
            // sorted list.
            FkColumnsWithMissingIndexes = fkColumnsWithMissingIndexes.OrderByDescending(x=> x.NumberOfExistingRows).ToList();
        }
        #endregion
    }
}
