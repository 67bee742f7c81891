/*
 * Shows per-table information for the cached database, with a search box. Analyze loads the cached
 * database, builds one info entry per table and sorts them by existing row count, highest first.
 * It then publishes both the full list and a copy that search can filter. Setting SearchTablesInfo
 * filters that copy by table name without changing TablesInfo, so Analyze has to run first.
 */
using DataGenerator.Entities;
using DataGenerator.ViewModel.StartUp;
using DataLoaders;
using SharedComponents.Common.Enums;
using SharedComponents.Common.Logging;
using SharedComponents.WpfEntities;
using System.Collections.Generic;
using System.Linq;
using DataGenerator.Helpers;

namespace DataGenerator.ViewModel.Analyzers {
   public class TableInfoViewModel : BaseViewModel {

      #region Fields
      /// <summary>
      /// Set by PrepareData; Analyze reads it right after, so it must not be used before
      /// PrepareData runs.
      /// </summary>
      private DatabaseWpfEntity _db;
      private List<TableInfoEntity> _TablesInfo;
      private List<TableInfoEntity> _SearchableTablesInfo;
      private string _SearchTablesInfo;
      #endregion

      #region Properties
      public List<TableInfoEntity> TablesInfo {
         get { return _TablesInfo; }
         set {
            _TablesInfo = value;
            OnPropertyChanged(nameof(TablesInfo));
         }
      }

      /// <summary>
      /// A separate list from TablesInfo, replaced rather than edited, so filtering never changes
      /// the sorted full list.
      /// </summary>
      public List<TableInfoEntity> SearchableTablesInfo {
         get { return _SearchableTablesInfo; }
         set {
            _SearchableTablesInfo = value;
            OnPropertyChanged(nameof(SearchableTablesInfo));
         }
      }

      public string SearchTablesInfo {
         get { return _SearchTablesInfo; }
         set {
            _SearchTablesInfo = value;
            // The filter runs before the change notification, so bindings that react to
            // SearchTablesInfo already see the filtered list.
            SearchTablesInfoChanged();
            OnPropertyChanged(nameof(SearchTablesInfo));
         }
      }
      #endregion

      #region Methods
      #region Public methods
      public void Analyze() {
         PrepareData();

         // get the list of all tables
         List<TableInfoEntity> tableInfoList = new List<TableInfoEntity>();
         foreach (TableWpfEntity table in _db.Tables.Values) {
            TableInfoEntity info = new TableInfoEntity(table);
            tableInfoList.Add(info);
         }

         TablesInfo = tableInfoList.OrderByDescending(x => x.NumberOfExistingRows).ToList();
         // ToList makes a copy, so the searchable list starts out equal to the full list but
         // separate from it.
         SearchableTablesInfo = TablesInfo.ToList();
      }
      #endregion

      #region Private methods
      private void PrepareData() {
         Telemetry.Feature("TableInfo", TelemetryGroup.ProArea);
         _db = DataLoader.GetCachedDatabase(Settings.Connection.ConnectionString);
      }

      /// <summary>
      /// Matches any table whose name contains the term, ignoring case through ToLower on both
      /// sides. For example, "Ord" matches "SalesOrder" and "Orders". An empty or null term
      /// restores the full list.
      /// </summary>
      private void SearchTablesInfoChanged() {
         if (string.IsNullOrEmpty(SearchTablesInfo)) {
            SearchableTablesInfo = TablesInfo.ToList();
         } else {
            string searchTerm = SearchTablesInfo.ToLower();
            SearchableTablesInfo = TablesInfo.Where(x => x.TableName.ToLower().Contains(searchTerm)).ToList();
         }
      }
      #endregion
      #endregion
   }
}
