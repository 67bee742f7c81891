/*
 * Root view model of the main window; it creates and holds the feature view models, tracks the
 * connection state, and blocks the window while connecting, saving or profiling. The constructor
 * publishes the instance through the static Instance property, which BaseViewModel.DefaultValues
 * reads, then builds the child view models and starts a script size estimator.
 * RefreshGeneratorDataAsync snapshots the configuration and reconnects on a background thread. It
 * then reinitializes the insert view model and the analyzers, waits, marks the window connected,
 * and compares the loaded schema with the snapshot. Saving serializes the configuration to JSON,
 * stores it as an archive entry on the current connection, and updates or creates the stored
 * connection depending on whether its Id is positive.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using DataGenerator.Common.Helper;
using DataGenerator.DataAccess.Common;
using DataGenerator.DataAccess.Models;
using DataGenerator.Entities;
using DataGenerator.Helpers;
using DataGenerator.Resources.Languages;
using DataGenerator.Resources.Messages;
using DataGenerator.ViewModel.Analyzers;
using DataGenerator.ViewModel.DefinedValues;
using DataGenerator.ViewModel.Flyouts;
using DataGenerator.ViewModel.Operations;
using DataLoaders;
using DataLoaders.Sql;
using Newtonsoft.Json;
using SharedComponents.Common.Enums;
using SharedComponents.Common.Logging;
using SharedComponents.Common.Logic;
using SharedComponents.WpfEntities;

namespace DataGenerator.ViewModel.StartUp
{
    /// <summary>
    /// Main windows view model
    /// </summary>
    public class MainWindowViewModel : BaseViewModel
    {
        #region Constants

        /// <summary>
        /// Milliseconds awaited after a reconnect before Connected is called: 3000 ms, i.e. 3
        /// seconds.
        /// </summary>
        private const int RECONNECT_DELAY = 3000;

        #endregion

        #region Properties

        /// <summary>
        /// Holds the most recently constructed instance; BaseViewModel.DefaultValues reaches
        /// InsertVM through it.
        /// </summary>
        public static MainWindowViewModel Instance { get; private set; }
        public SaveAsNewConnectionViewModel SaveAsConnVM { get; set; }
        public FooterMessageManager FooterManager { get; set; }
        public SettingsViewModel SettingsVM { get; set; }

        #region Operations

        public StartViewModel StartVM { get; set; }
        public InsertViewModel InsertVM { get; set; }
        public ExecuteViewModel ExecuteVM { get; set; }

        #endregion

        #region Analyzers

        public MissingIndexesOnFkColumnsViewModel MissingIndexesOnFkColumnsVM { get; set; }
        public MissingForeignKeysViewModel MissingForeignKeysVM { get; set; }
        public TableUsageViewModel TableUsageVM { get; set; }
        public IndexUsageViewModel IndexUsageVM { get; set; }
        public TableInfoViewModel TablesInfoVM { get; set; }

        #endregion

        #region Defines values

        public DictionariesViewModel DictionariesVM { get; set; }
        public CharacterSetsViewModel CharacterSetsVM { get; set; }
        public RegularExpressionsViewModel RegularExpressionsVM { get; set; }

        #endregion

        #region Control view visibility
        private Visibility _AddsRegionVisibility;
        public Visibility AddsRegionVisibility
        {
            get
            {
                return _AddsRegionVisibility;
            }
            set
            {
                _AddsRegionVisibility = value;
                OnPropertyChanged("AddsRegionVisibility");
            }
        }

        private Visibility _LicenceKeyViewVisibility;
        public Visibility LicenceKeyViewVisibility
        {
            get
            {
                return _LicenceKeyViewVisibility;
            }
            set
            {
                _LicenceKeyViewVisibility = value;
                OnPropertyChanged("LicenceKeyViewVisibility");
            }
        }

        private bool _IsWindowBlocked;
        /// <summary>
        /// The setter is private, so only ManageWindowAccessibility changes it, from the four busy
        /// flags.
        /// </summary>
        public bool IsWindowBlocked
        {
            get
            {
                return _IsWindowBlocked;
            }
            private set
            {
                _IsWindowBlocked = value;
                OnPropertyChanged("IsWindowBlocked");
            }
        }

        private bool _IsAnalyzingProfilerResults;
        public bool IsAnalyzingProfilerResults
        {
            get
            {
                return _IsAnalyzingProfilerResults;
            }
            set
            {
                _IsAnalyzingProfilerResults = value;
                // Each busy flag recomputes IsWindowBlocked before raising its own change, so the
                // window stays blocked until IsConnecting, IsProfiling, IsAnalyzingProfilerResults
                // and IsSaving are all false.
                ManageWindowAccessibility();
                OnPropertyChanged("IsAnalyzingProfilerResults");
            }
        }

        private bool _IsSaving;
        public bool IsSaving
        {
            get
            {
                return _IsSaving;
            }
            set
            {
                _IsSaving = value;
                ManageWindowAccessibility();
                OnPropertyChanged("IsSaving");
            }
        }

        private bool _IsProfiling;
        public bool IsProfiling
        {
            get
            {
                return _IsProfiling;
            }
            set
            {
                _IsProfiling = value;
                ManageWindowAccessibility();
                OnPropertyChanged("IsProfiling");
            }
        }

        private string _ConnectedTo;
        public string ConnectedTo
        {
            get
            {
                return _ConnectedTo;
            }
            set
            {
                _ConnectedTo = value;
                OnPropertyChanged("ConnectedTo");
            }
        }

        private bool _IsConnected;
        public bool IsConnected
        {
            get
            {
                return _IsConnected;
            }
            set
            {
                _IsConnected = value;
                OnPropertyChanged("IsConnected");
            }
        }

        private bool _IsConnecting;
        public bool IsConnecting
        {
            get
            {
                return _IsConnecting;
            }
            set
            {
                _IsConnecting = value;
                ManageWindowAccessibility();
                OnPropertyChanged("IsConnecting");
            }
        }

        // True if insert view model has been initialized
        public bool IsInsertVMInitialized { get; set; }

        private string _EstimatedScriptSize;
        public string EstimatedScriptSize
        {
            get
            {
                return _EstimatedScriptSize;
            }
            set
            {
                _EstimatedScriptSize = value;
                OnPropertyChanged("EstimatedScriptSize");
            }
        }

        /// <summary>
        /// Started in the constructor; nothing in this class stops it.
        /// </summary>
        private readonly ScriptSizeEstimator _scriptSizeEstimator;

        public BaseViewModel SelectedVM { get; set; }
        #endregion

        #endregion


        #region Constructors

        public MainWindowViewModel()
        {
            // Instance is assigned first so the view models created below can reach this object;
            // InsertVM is assigned only further down, so the view models built before it see it
            // still null.
            Instance = this;

            // Ticks every 2 seconds, but only between Start and Stop in
            // RefreshExistingNumberOfRowsAsync.
            _countingTimer.Interval = new TimeSpan(0, 0, 2);
            _countingTimer.Tick += _countingTimer_Tick;

            FooterManager = new FooterMessageManager();

            SettingsVM = new SettingsViewModel();

            // Fills the header text from the current connection settings, or empty when there is
            // no connection string.
            SetConnectedTo();

            StartVM = new StartViewModel();

            SaveAsConnVM = new SaveAsNewConnectionViewModel();

            DictionariesVM = new DictionariesViewModel();
            CharacterSetsVM = new CharacterSetsViewModel();
            RegularExpressionsVM = new RegularExpressionsViewModel();

            InsertVM = new InsertViewModel();

            ExecuteVM = new ExecuteViewModel();

            MissingIndexesOnFkColumnsVM = new MissingIndexesOnFkColumnsViewModel();
            MissingForeignKeysVM = new MissingForeignKeysViewModel();
            TableUsageVM = new TableUsageViewModel();
            IndexUsageVM = new IndexUsageViewModel();

            TablesInfoVM = new TableInfoViewModel();

            _scriptSizeEstimator = new ScriptSizeEstimator();
            _scriptSizeEstimator.Start();
        }

        #endregion

        #region Public methods

        public void ReloadLicenceVersion()
        {
            LicenceActivator.ReloadLicenceVersion(AppType.DataGenerator);

            // After the licence is reloaded, CheckLicenceVersion updates the settings view and
            // hides the licence key view.
            CheckLicenceVersion();
        }

        /// <summary>
        /// Save configuration with new name
        /// </summary>
        public void SaveAsNewConnection(string name)
        {
            // uložím novou konfiguraci
            StartVM.CurrentConnection.Name = name;
            // Runs synchronously on the caller's thread; a connection whose Id is not positive is
            // created and the recent-connections list is reloaded.
            SaveConfiguration();
        }

        /// <summary>
        /// Initializes viewmodels for new connection
        /// </summary>
        /// <param name="savedData"></param>
        public void InitializeViewModelsForNewConnection(SaveConfigurationEntity savedData)
        {
            // neinicializuje se pokud se nově načítá tabulka
            IsInsertVMInitialized = false;

            // deselect all nodes
            InsertVM.DeselectAllNodes(true);

            // reinicializace pro nové připojení
            InsertVM.Initialize(savedData, DataLoader.GetCachedDatabase(Settings.Connection.ConnectionString));
            // App.Args may be null, in which case null is passed as the table to preselect.
            InsertVM.PreselectTable(App.Args?.FullTableName);

            // inicializaci Insert VM řídí MainWindow
            IsInsertVMInitialized = true;

            // Delete script
            if (InsertVM.SelectedTables?.Count > 0)
            {
                // A delete script is generated only when at least one table is selected after
                // reinitialization.
                InsertVM.DeleteVM.GenerateDeleteScript(InsertVM.SelectedTables);
            }

            // The four analyzer view models are replaced after InsertVM has been initialized with
            // the cached database; TablesInfoVM is not recreated.
            RecreateViewModelsWithCachedDb();
        }

        /// <summary>
        /// Show message that connection is not saved yet
        /// </summary>
        public void ShowFooterMessageForNotSavedConnection()
        {
            // A connection with a positive Id counts as saved and gets no message; a missing
            // connection or an Id of null or zero shows the info message.
            if (StartVM.CurrentConnection?.Id > 0)
            {
                return;
            }

            FooterManager.ShowMessage(Resources.Messages.Messages.InfoNotSavedConnection, FooterInfoType.Info, true);
        }

        /// <summary>
        /// Recreates viewmodels that requires cached database
        /// </summary>
        public void RecreateViewModelsWithCachedDb()
        {
            // The new instances are assigned without raising property change notifications here.
            MissingIndexesOnFkColumnsVM = new MissingIndexesOnFkColumnsViewModel();
            MissingForeignKeysVM = new MissingForeignKeysViewModel();
            TableUsageVM = new TableUsageViewModel();
            IndexUsageVM = new IndexUsageViewModel();
        }

        /// <summary>
        /// Save connection
        /// </summary>
        public async Task SaveConfigurationAsync()
        {
            try
            {
                // Saving stops without a message when RemoveProfilingResults returns false.
                if (!InsertVM.RemoveProfilingResults())
                {
                    return;
                }

                if (IsConnectionAlreadySaved())
                {
                    // IsSaving blocks the window during the background save. The finally block
                    // resets it on every path, including the early return and the unsaved branch.
                    IsSaving = true;
                    await Task.Run(() =>
                    {
                        SaveConfiguration();
                    });
                }
                else
                {
                    // For an unsaved connection nothing is written here; a non-blocking window for
                    // naming the connection is shown instead.
                    SaveAsConnVM.PrepareWindow(this);
                    this.ShowModal(SaveAsConnVM);
                }
            }
            catch (Exception ex)
            {
                ShowError(ex, TelemetryGroup.Save);
            }
            finally
            {
                IsSaving = false;
            }
        }

        /// <summary>
        /// Reload generator data
        /// </summary>
        public async Task RefreshGeneratorDataAsync()
        {
            SaveConfigurationEntity config;

            IsConnecting = true;

            try
            {
                // The snapshot is taken before reconnecting, so its DbSchema still describes the
                // previously cached database. CompareLoadedSchema later compares the new schema
                // against it.
                config = GetConfigurationData();

                await Task.Run(() =>
                {
                    // Cache results, pokud se bude načítat nová data, tak se zachovají v profileru výsledky
                    InsertVM.CachedProfilingResultsWhenReloadingData = InsertVM.ProfilingResultTreeNode;

                    // getAllObjects is false for this reconnect; the returned result carries extra
                    // logs that are written locally and not sent.
                    var connectionResult = DataLoader.ConnectToDatabase(StartVM.CurrentConnection.ConnectionString, getAllObjects: false);
                    LogExtendedInfo(connectionResult.AdditionalNotSendLogs);

                    // The licence version is added to the connection result before it is sent as a
                    // telemetry event.
                    connectionResult.Add("LicenceVersion", LicenceActivator.LicenceVersion, true);
                    Telemetry.Info("Reconnected", TelemetryGroup.GenerateData, connectionResult);

                    // The reinitialization, including the delete script and the new analyzers,
                    // runs on the background thread.
                    InitializeViewModelsForNewConnection(config);

                    InsertVM.CachedProfilingResultsWhenReloadingData = null;
                });

                // After the delay, refresh: true makes Connected skip tab selection and the
                // ConnectedTo update, and only set the connection flags.
                await Task.Delay(RECONNECT_DELAY);

                Connected(refresh: true);

                // The schema is compared only after the window is marked connected; an exception
                // here is shown like any other failure.
                StartVM.CompareLoadedSchema(config);
            }
            catch (Exception ex)
            {
                ShowError(ex, TelemetryGroup.GenerateData);
            }
            finally
            {
                // Also clears IsConnecting when reconnecting fails, which unblocks the window.
                IsConnecting = false;
            }
        }

        public static void LogExtendedInfo(List<string> logs)
        {
            try
            {
                // Any exception from logging is swallowed, so a logging failure cannot interrupt a
                // reconnect.
                Logger.LogInfo(logs);
            }
            catch (Exception)
            {
            }
        }

        public async Task RefreshExistingNumberOfRowsAsync()
        {
            try
            {
                // will show number of tables being counted
                _countingTimer.Start();

                // The footer message stays visible until finally hides it by the same resource
                // key; the timer updates its tooltip in the meantime.
                FooterManager.ShowMessage(Resources.Messages.Messages.WarningLoadingCounts, FooterInfoType.JustWait, false, false);

                // Existing counts of all tables and views are reset to null before the new counts
                // are loaded.
                foreach (var table in InsertVM.Database.Tables.Values)
                {
                    table.NumberOfExistingRows = null;
                }

                foreach (var view in InsertVM.Database.Views.Values)
                {
                    view.NumberOfExistingRows = null;
                }

                // Counts are recomputed for the current connection and then copied into the table
                // and view entities.
                await DataLoader.RefreshExistingNumberOfRowsAsync(StartVM.CurrentConnection.ConnectionString);

                DataLoader.FillTablesWithNewCountValues(InsertVM.Database.Tables);
                DataLoader.FillViewsWithNewCountValues(InsertVM.Database.Views);
            }
            catch (Exception ex)
            {
                Logger.Exception(ex, TelemetryGroup.Count);

                // On failure the exception is logged and an error footer with full exception
                // details stays visible, since autoHide is false.
                FooterManager.ShowMessage(Resources.Messages.Messages.ErrorLoadingCounts, FooterInfoType.Error, autoHide: false, details: ex.ToString());
            }
            finally
            {
                FooterManager.HideMessages(Resources.Messages.Messages.WarningLoadingCounts);
                // The timer is stopped on every path, so tooltip updates end with the counting.
                _countingTimer.Stop();
            }
        }

        #endregion


        #region Counting tables

        /// <summary>
        /// DispatcherTimer raises Tick on the UI thread, so the footer tooltip can be set directly
        /// in the handler.
        /// </summary>
        private DispatcherTimer _countingTimer = new DispatcherTimer();

        private void _countingTimer_Tick(object sender, EventArgs e)
        {
            try
            {

                int processedTables = 0;
                int allTables = 0;

                List<DataLoaders.Entities.Db.ICountableEntity> tables = new List<DataLoaders.Entities.Db.ICountableEntity>();

                var progress = DataLoader.GetCountingProgress(StartVM.CurrentConnection.ConnectionString);

                // Processed count is all elements minus those still queued; e.g. 50 elements with
                // 12 queued gives "(38/50)".
                processedTables += progress.AllElements - progress.ElementsToProcess.Count;
                allTables += progress.AllElements;
                tables.AddRange(progress.ElementsToProcess);

                string message = string.Format("{0} ({1}/{2}){3}", Languages.lblCounting, processedTables, allTables, Environment.NewLine);

                // The tooltip lists at most 10 queued items. When more remain, a placeholder entry
                // named "..." is appended; e.g. 12 queued shows 10 names followed by that entry.
                if (tables.Count > 10)
                {
                    tables = tables.Take(10).ToList();
                    tables.Add(new DataLoaders.Entities.Db.TableEntity { Schema = string.Empty, Name = "..." });
                }

                message += string.Join(", ", tables.Select(x => x.FullName));

                FooterManager.SetTooltip(Resources.Messages.Messages.WarningLoadingCounts, message);
            }
            catch (Exception ex)
            {
                // Failures are only reported to telemetry, and the timer keeps ticking.
                Telemetry.Exception(ex, TelemetryGroup.Count, "Counting timer");
            }
        }

        #endregion

        #region Private methods

        public void Connected(bool refresh = false)
        {
            // On a first connection, analysis mode selects the analyzers tab and opens table
            // usage, and any other mode selects the script tab; ConnectedTo is refreshed. A
            // refresh skips all of this.
            if (!refresh)
            {
                if (StartVM.CurrentConnection.IsAnalysisMode)
                {
                    MainWindow.Instance.tabDataAnalyzers.IsSelected = true;
                    MainWindow.Instance.OpenTableUsageView(this, new System.Windows.RoutedEventArgs());
                }
                else
                {
                    MainWindow.Instance.tabGenerateScript.IsSelected = true;
                }

                SetConnectedTo();
            }

            IsConnected = true;
            // Clearing IsConnecting recomputes IsWindowBlocked through its setter.
            IsConnecting = false;
        }

        private void CheckLicenceVersion()
        {
            SettingsVM.CheckLicenceVersion();
            LicenceKeyViewVisibility = Visibility.Collapsed;
        }

        private void SaveConfiguration()
        {
            var savedData = GetConfigurationData();
            var dataInString = JsonConvert.SerializeObject(savedData, Settings.JsonSettings);

            // The serialized JSON is stored on the current connection as an archive entry in a
            // byte array.
            StartVM.CurrentConnection.Configuration = ScriptHelper.AddArchiveEntryToByteArray(dataInString);

            // A connection with a positive Id is updated. Otherwise a new row is created and the
            // recent-connections list is reloaded to include it.
            if (IsConnectionAlreadySaved())
            {
                var connectionDal = new ConnectionDal();
                connectionDal.Update(StartVM.CurrentConnection);
            }
            else
            {
                var connectionDal = new ConnectionDal();
                connectionDal.Create(StartVM.CurrentConnection);

                StartVM.ReloadRecentConnections();
            }
        }

        private SaveConfigurationEntity GetConfigurationData()
        {
            var dataManager = new ConfigurationDataManager();

            return new SaveConfigurationEntity
            {
                DbSchema = DataLoader.GetCachedDatabaseInfoToCompare(Settings.Connection.ConnectionString),
                Ribbon = dataManager.GetRibbonConfiguration(),
                Settings = dataManager.GetSettingsConfiguration(),
                GeneratorConfiguration = dataManager.GetGeneratorConfiguration()
            };
        }

        private void ManageWindowAccessibility()
        {
            IsWindowBlocked = IsConnecting || IsProfiling || IsAnalyzingProfilerResults || IsSaving;
        }

        private bool IsConnectionAlreadySaved()
        {
            // False when there is no current connection or its Id is null, zero or negative.
            return StartVM.CurrentConnection?.Id > 0;
        }

        private void SetConnectedTo()
        {
            // Without a connection or connection string the header is cleared; otherwise it shows
            // the server and database name taken from the connection string.
            if (Settings.Connection?.ConnectionString == null)
            {
                ConnectedTo = string.Empty;
                return;
            }

            string name = new SqlCommandsGenerator().GetDatabaseServerAndName(Settings.Connection.ConnectionString);
            ConnectedTo = Languages.lblConnectedTo + ": " + name;
        }

        #endregion
    }
}
