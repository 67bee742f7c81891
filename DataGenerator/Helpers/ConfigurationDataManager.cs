/*
 * Moves configuration between the main window's view models and configuration entities, in both
 * directions. The Get methods read the settings view model and the insert view model (through the
 * InsertVM shortcut) and copy their values into new entities. The Set methods copy a loaded
 * entity's values back onto those same view models. GetGeneratorConfiguration walks the loaded
 * database tree (schemas, global node, tables, groups, views) and asks the cached detail view
 * models for their own configuration objects. Load problems are gathered in one static list shared
 * by every caller.
 */
using DataGenerator.Entities;
using DataGenerator.Entities.Configuration;
using DataGenerator.Entities.Configuration.Columns;
using DataGenerator.ViewModel.Details;
using DataGenerator.ViewModel.Operations;
using DataGenerator.ViewModel.StartUp;
using SharedComponents.WpfEntities;
using System.Collections.Generic;
using SharedComponents.WpfEntities.Base;

namespace DataGenerator.Helpers {
   public class ConfigurationDataManager {
      #region Properties
      /// <summary>
      /// Static, so errors from every instance pile up in one list; AddError only appends to it,
      /// and nothing in this class ever clears it.
      /// </summary>
      public static List<string> ConfigurationLoadErrors { get; set; } = new List<string>();

      /// <summary>
      /// Looked up through the main window singleton on every access, so each read or write below
      /// reaches whichever insert view model the main window holds at that moment.
      /// </summary>
      public InsertViewModel InsertVM {
         get { return MainWindowViewModel.Instance.InsertVM; }
      }
      #endregion

      #region Methods
      #region Public methods
      /// <summary>
      /// The message is a composite format string. For example, "Table {0} lacks {1}" with "Orders"
      /// and "Id" stores "Table Orders lacks Id". A placeholder index with no matching argument
      /// makes string.Format throw FormatException, and then nothing is added.
      /// </summary>
      public static void AddError(string message, params string[] parameters)
      {
         message = string.Format(message, parameters);
         ConfigurationLoadErrors.Add(message);
      }

      #region Save configuration
      /// <summary>
      /// Builds a fresh entity from the settings view model's current values so they can be saved;
      /// later changes in the view model do not reach the returned entity.
      /// </summary>
      public SettingsConfigurationEntity GetSettingsConfiguration() {
         return new SettingsConfigurationEntity() {
            MaxTryForUnique = MainWindowViewModel.Instance.SettingsVM.MaxTryForUnique,
            PreviewSize = MainWindowViewModel.Instance.SettingsVM.PreviewSize,
            RemoteServer = MainWindowViewModel.Instance.SettingsVM.RemoteServer,
            RemoteServerPath = MainWindowViewModel.Instance.SettingsVM.RemoteServerPath,
            RibbonAutoHide = MainWindowViewModel.Instance.SettingsVM.RibbonAutoHide,
            ScriptBatchSize = MainWindowViewModel.Instance.SettingsVM.ScriptBatchSize,
            ShowEstimatedScriptSize = MainWindowViewModel.Instance.SettingsVM.ShowEstimatedScriptSize,
            Timeout = MainWindowViewModel.Instance.SettingsVM.Timeout,
            UseFullScriptNotation = MainWindowViewModel.Instance.SettingsVM.UseFullScriptNotation,
            UseParallelism = MainWindowViewModel.Instance.SettingsVM.UseParallelism,
            ZipScript = MainWindowViewModel.Instance.SettingsVM.ZipScript,
            SendTelemetry = MainWindowViewModel.Instance.SettingsVM.SendTelemetry
         };
      }

      public void SetSettingsConfiguration(SettingsConfigurationEntity settings) {
         // A null entity leaves every setting as it is instead of resetting it.
         if(settings == null) {
            return;
         }

         MainWindowViewModel.Instance.SettingsVM.MaxTryForUnique = settings.MaxTryForUnique;
         MainWindowViewModel.Instance.SettingsVM.SendTelemetry = settings.SendTelemetry;
         MainWindowViewModel.Instance.SettingsVM.PreviewSize = settings.PreviewSize;
         MainWindowViewModel.Instance.SettingsVM.RemoteServer = settings.RemoteServer;
         MainWindowViewModel.Instance.SettingsVM.RemoteServerPath = settings.RemoteServerPath;
         MainWindowViewModel.Instance.SettingsVM.ScriptBatchSize = settings.ScriptBatchSize;
         MainWindowViewModel.Instance.SettingsVM.ShowEstimatedScriptSize = settings.ShowEstimatedScriptSize;
         MainWindowViewModel.Instance.SettingsVM.Timeout = settings.Timeout;
         MainWindowViewModel.Instance.SettingsVM.UseFullScriptNotation = settings.UseFullScriptNotation;
         MainWindowViewModel.Instance.SettingsVM.UseParallelism = settings.UseParallelism;
         MainWindowViewModel.Instance.SettingsVM.ZipScript = settings.ZipScript;
      }

      /// <summary>
      /// Captures the ribbon toggles held on the insert view model into a new entity for saving.
      /// </summary>
      public RibbonConfigurationEntity GetRibbonConfiguration() {
         return new RibbonConfigurationEntity() {
            ExecuteAfterGeneration = InsertVM.ExecuteAfterGeneration,
            GroupTablesAndViews = InsertVM.GroupTablesAndViews,
            IncludeBackup = InsertVM.IncludeBackup,
            IncludeDeleteScript = InsertVM.IncludeDeleteScript,
            RemoveScriptAfterExecution = InsertVM.RemoveScriptAfterExecution,
            ShowDbExplorerSearch = InsertVM.ShowDbExplorerSearch,
            ShowGlobal = InsertVM.ShowGlobal,
            ShowFullNames = InsertVM.ShowFullNames,
            ShowTableDetailInfo = InsertVM.ShowTableDetailInfo,
            ShowOnlySelectedAndRequiredColumns = InsertVM.ShowOnlySelectedAndRequiredColumns,
            ShowAutoAndNullabeNSColumns = InsertVM.ShowAutoAndNullabeNSColumns,
            ShowProfilingResultsGroupped = InsertVM.ShowProfilingResultsGroupped,
            ShowSchema = InsertVM.ShowSchema,
            UseTruncate = InsertVM.UseTruncate,
            ShowTreeSummary = InsertVM.ShowTreeSummary,
            ShowViews = InsertVM.ShowViews
         };
      }

      public void SetRibbonConfiguration(RibbonConfigurationEntity ribbon) {
         // As with settings, a null entity leaves the current ribbon state unchanged.
         if (ribbon == null) {
            return;
         }

         InsertVM.ExecuteAfterGeneration = ribbon.ExecuteAfterGeneration;
         InsertVM.GroupTablesAndViews = ribbon.GroupTablesAndViews;
         InsertVM.IncludeBackup = ribbon.IncludeBackup;
         InsertVM.IncludeDeleteScript = ribbon.IncludeDeleteScript;
         InsertVM.RemoveScriptAfterExecution = ribbon.RemoveScriptAfterExecution;
         InsertVM.ShowDbExplorerSearch = ribbon.ShowDbExplorerSearch;
         InsertVM.ShowGlobal = ribbon.ShowGlobal;
         InsertVM.ShowFullNames = ribbon.ShowFullNames;
         InsertVM.ShowTableDetailInfo = ribbon.ShowTableDetailInfo;
         InsertVM.ShowOnlySelectedAndRequiredColumns = ribbon.ShowOnlySelectedAndRequiredColumns;
         InsertVM.ShowAutoAndNullabeNSColumns = ribbon.ShowAutoAndNullabeNSColumns;
         InsertVM.ShowProfilingResultsGroupped = ribbon.ShowProfilingResultsGroupped;
         InsertVM.ShowSchema = ribbon.ShowSchema;
         InsertVM.UseTruncate = ribbon.UseTruncate;
         InsertVM.ShowTreeSummary = ribbon.ShowTreeSummary;
         InsertVM.ShowViews = ribbon.ShowViews;
      }

      /// <summary>
      /// Fills the entity in a fixed order: schemas, the global node, tables with their columns,
      /// triggers and custom generators, the combined table and view groups, and finally views.
      /// </summary>
      public GeneratorConfigurationEntity GetGeneratorConfiguration() {
         GeneratorConfigurationEntity generatorConfig = new GeneratorConfigurationEntity();

         // schemas
         foreach (SchemaWpfEntity schema in InsertVM.Database.Schemas) {
            // A schema is stored only by name with its expanded and selected tree state.
            SchemaConfigurationEntity schemaConfig = new SchemaConfigurationEntity();
            schemaConfig.IsExpanded = schema.IsExpanded;
            schemaConfig.IsSelected = schema.IsSelected;
            schemaConfig.Name = schema.Name;

            generatorConfig.Schemas.Add(schemaConfig);
         }

         // global configuration
         generatorConfig.GlobalNode = GetDetailConfiguration<GlobalNodeConfigurationEntity>(InsertVM.GlobalTreeNode);

         // tables and their columns, triggers and generators
         foreach (TableWpfEntity table in InsertVM.Database.Tables.Values) {
            // Table, column, trigger, generator and global settings come from their cached detail
            // view models, not from the tree entities themselves.
            var tableConfig = GetDetailConfiguration<TableConfigurationEntity>(table);

            // table columns
            foreach (ColumnWpfEntity column in table.Columns.Values) {
               var columnConfig = GetDetailConfiguration<ColumnConfigurationEntity>(column);
               // If a column has no cached detail view model, columnConfig is null and is still
               // added, so Columns can hold null entries.
               tableConfig.Columns.Add(columnConfig);
            }

            // table trigers
            foreach (TriggerWpfEntity trigger in table.TriggersList.Triggers) {
               var triggerConfig = GetDetailConfiguration<TriggerConfigurationEntity>(trigger);
               tableConfig.Triggers.Add(triggerConfig);
            }

            // custom generators
            foreach (CustomGeneratorInfoWpfEntity generator in table.CustomGeneratorsList.CustomGenerators) {
               var customGeneratorConfig = GetDetailConfiguration<CustomGeneratorConfigurationEntity>(generator);
               tableConfig.CustomGenerators.Add(customGeneratorConfig);
            }

            generatorConfig.Tables.Add(tableConfig);
         }

         // configuration of combined table and views list node
         foreach (ITreeViewElement groupNode in InsertVM.CachedGrouppedTablesAndViews.Values) {
            // Group nodes are stored by Key with their tree state only.
            var grouppedNodeConfig = new GroupConfigurationEntity();
            grouppedNodeConfig.IsExpanded = groupNode.IsExpanded;
            grouppedNodeConfig.IsSelected = groupNode.IsSelected;
            grouppedNodeConfig.Key = groupNode.Key;

            generatorConfig.Groups.Add(grouppedNodeConfig);
         }

         // views
         GetViewConfigurations(generatorConfig);

         return generatorConfig;
      }

      /// <summary>
      /// Finds the detail view model cached for the node and returns its configuration typed as T.
      /// The result is null when no view model is cached for the node, or when its configuration is
      /// not a T.
      /// </summary>
      private T GetDetailConfiguration<T>(ITreeViewElement node) where T : DetailConfigurationEntity {
         BaseDetailViewModel cachedDetailVM = InsertVM.GetBaseCachedDetailVM(node);
         if (cachedDetailVM == null) {
            return default(T);
         }

         DetailConfigurationEntity cachedDetailConfig = cachedDetailVM.GetConfiguration();
         // The "as" cast gives null instead of throwing when the cached view model returns a
         // different configuration type.
         return cachedDetailConfig as T;
      }

      /// <summary>
      /// Adds one entity per view. Each entity holds the view's tree state, its tables identified
      /// by the underlying table's full name, and the selected state of their columns.
      /// </summary>
      private void GetViewConfigurations(GeneratorConfigurationEntity generatorConfig) {
         foreach (ViewWpfEntity view in InsertVM.Database.Views.Values) {
            var viewConfig = new ViewConfigurationEntity();
            viewConfig.FullName = view.FullName;
            viewConfig.IsSelected = view.IsSelected;
            viewConfig.IsChecked = view.IsChecked;
            viewConfig.IsExpanded = view.IsExpanded;

            foreach (ViewTableWpfEntity viewTable in view.Tables.Values) {
               var viewTableConfig = new ViewTableConfigurationEntity();
               viewTableConfig.FullName = viewTable.Table.FullName;
               viewTableConfig.IsSelected = viewTable.IsSelected;
               viewTableConfig.IsExpanded = viewTable.IsExpanded;

               foreach (ITreeViewElement treeViewElement in viewTable.TreeNodes) {
                  // Only column nodes are recorded; any other kind of node in TreeNodes is
                  // skipped.
                  if (treeViewElement is ViewColumnWpfEntity) {
                     var column = treeViewElement as ViewColumnWpfEntity;

                     var viewColumnConfig = new ViewColumnConfigurationEntity();
                     // A view column is kept by its source column's name and its selection only;
                     // its expanded state is not stored.
                     viewColumnConfig.Name = column.Column.Name;
                     viewColumnConfig.IsSelected = column.IsSelected;

                     viewTableConfig.Columns.Add(viewColumnConfig);
                  }
               }

               viewConfig.Tables.Add(viewTableConfig);
            }

            generatorConfig.Views.Add(viewConfig);
         }
      }
      #endregion
      #endregion
      #endregion
   }
}
