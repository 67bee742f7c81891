/*
 * Shows tables of the cached database sorted by usage, with a case-insensitive search on full
 * names and a running total of the listed tables' sizes in megabytes. The table list is reloaded
 * each time the view is requested. Any current search term is then applied again, and the total is
 * recomputed from whatever rows remain visible.
 */
using DataGenerator.ViewModel.StartUp;
using DataLoaders;
using SharedComponents.Common.Enums;
using SharedComponents.Common.Logging;
using SharedComponents.WpfEntities;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using DataGenerator.Helpers;

namespace DataGenerator.ViewModel.Analyzers {
   public class TableUsageViewModel : BaseViewModel {

      #region Fields
      private double _TotalSize;
      private List<TableWpfEntity> _Tables;
      private List<TableWpfEntity> _SearchableTables;
      private string _SearchTables;
      #endregion

      #region Properties
      public double TotalSize {
         get { return _TotalSize; }
         set {
            _TotalSize = value;
            OnPropertyChanged(nameof(TotalSize));
         }
      }
      public List<TableWpfEntity> Tables {
         get { return _Tables; }
         set {
            _Tables = value;
            OnPropertyChanged(nameof(Tables));
         }
      }

      public List<TableWpfEntity> SearchableTables {
         get { return _SearchableTables; }
         set {
            _SearchableTables = value;
            OnPropertyChanged(nameof(SearchableTables));
         }
      }

      public string SearchTables {
         get { return _SearchTables; }
         set {
            _SearchTables = value;
            SearchTablesChanged();
            OnPropertyChanged(nameof(SearchTables));
         }
      }
      #endregion

      #region Overriden methods
      /// <summary>
      /// Initialize runs before the base view is built, so each request for the view reloads tables
      /// from the cache and reapplies the search.
      /// </summary>
      public override UserControl GetView() {
         Initialize();
         return base.GetView();
      }
      #endregion

      #region Methods
      #region Private methods
      private void Initialize() {
         Telemetry.Feature("TableUsage", TelemetryGroup.ProArea);
         
         // Sorted by TableUsage, highest first; the filter below keeps this order.
         Tables = DataLoader.GetCachedDatabase(Settings.Connection.ConnectionString).Tables.Values.OrderByDescending(x => x.TableUsage).ToList();
         // Reapplies the current search term so a reload keeps the existing filter and total.
         SearchTablesChanged();
      }

      /// <summary>
      /// Filters on full name, so schema-qualified text also matches. For example, tables of 10.5
      /// MB and 2 MB left after filtering give a TotalSize of 12.5; no matches give 0, because Sum
      /// of an empty sequence is zero.
      /// </summary>
      private void SearchTablesChanged() {
         if (string.IsNullOrEmpty(SearchTables)) {
            SearchableTables = Tables.ToList();
         } else {
            string searchTerm = SearchTables.ToLower();
            SearchableTables = Tables.Where(x => x.FullName.ToLower().Contains(searchTerm)).ToList();
         }

         // recalculate total size with a shrank or expanded memory
         TotalSize = SearchableTables.Sum(x => x.TableSizeMB);
      }
      #endregion
      #endregion
   }
}
