/*
 * Lists the indexes of every table in the cached database for the current connection, ordered by
 * IndexUseage from highest to lowest, and filters them by a search term. GetView calls Initialize,
 * which loads Indexes and then applies the current search term. Each later change to SearchIndex
 * runs the filter again, rebuilding SearchableIndexes and recomputing TotalSize over the rows that
 * remain.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using static DataGenerator.Helpers.Settings;
using DataGenerator.ViewModel.StartUp;
using DataLoaders;
using SharedComponents.Common.Enums;
using SharedComponents.Common.Logging;
using SharedComponents.WpfEntities;


namespace DataGenerator.ViewModel.Analyzers
{
    public class IndexUsageViewModel : BaseViewModel
    {
        #region Model

        private double _TotalSize;
        public double TotalSize
        {
            get => _TotalSize;
            set
            {
                _TotalSize = value;
                OnPropertyChanged(nameof(TotalSize));
            }
        }

        private List<IndexWpfEntity> _Indexes;
        public List<IndexWpfEntity> Indexes
        {
            get => _Indexes;
            set
            {
                _Indexes = value;
                OnPropertyChanged(nameof(Indexes));
            }
        }

        private List<IndexWpfEntity> _SearchableIndexes;
        public List<IndexWpfEntity> SearchableIndexes
        {
            get => _SearchableIndexes;
            set
            {
                _SearchableIndexes = value;
                OnPropertyChanged(nameof(SearchableIndexes));
            }
        }

        private string _SearchIndex;
        public string SearchIndex
        {
            get => _SearchIndex;
            set
            {
                _SearchIndex = value;
                // The filter reads Indexes, so it must already be loaded (GetView does this)
                // before this setter runs.
                SearchIndexChanged();
                OnPropertyChanged(nameof(SearchIndex));
            }
        }
        #endregion

        public override UserControl GetView()
        {
            // Reloads from the cache each time the view is requested, so the list shows the cached
            // database as it is at that moment, with any existing SearchIndex applied again.
            Initialize();
            return base.GetView();
        }

        private void Initialize()
        {
            Telemetry.Feature("IndexUsage", TelemetryGroup.IndexUsage);
            Indexes = DataLoaders.DataLoader.GetCachedDatabase(Connection.ConnectionString).Tables.SelectMany(x=>x.Value.Indexes)
                    .OrderByDescending(x => x.IndexUseage).ToList();
            SearchIndexChanged();
        }

        private void SearchIndexChanged()
        {
            if (string.IsNullOrEmpty(SearchIndex))
            {
                // A null or empty term shows all indexes; ToList builds a new list instead of
                // sharing the Indexes instance.
                SearchableIndexes = Indexes.ToList();
            }
            else
            {
                string searchTerm = SearchIndex.ToLower();
                // Matching is a case-insensitive substring test on the table's full name or the
                // index name. For example, the term "ord" keeps an index named IX_Order on any
                // table, and also every index on a table whose full name contains "Ord".
                SearchableIndexes = Indexes.Where(x => x.Table.FullName.ToLower().Contains(searchTerm) || x.Name.ToLower().Contains(searchTerm))
                    .ToList();
            }

            // Only the rows currently shown are totalled, so the figure shrinks as the filter
            // narrows.
            TotalSize = SearchableIndexes.Sum(x => x.IndexSizeMB);
        }
    }
}
