/*
 * Backs the start screen, where a database connection is typed in, picked from recent ones or
 * passed in through startup arguments. ConnectAsync builds a new connection from the form fields.
 * ConnectToSelectedRecentConnection also loads that connection's saved configuration in parallel
 * with connecting. Both connect on a background task, initialise the main view models, persist or
 * update the connection on a task that is not awaited, and reset the form through
 * FinishConnectionProcess. Database data comes from the startup-argument task, the in-app cache or
 * a fresh load, in that order.
 */
using DataGenerator.Common;
using DataGenerator.Common.Helper;
using DataGenerator.DataAccess.Common;
using DataGenerator.DataAccess.Models;
using DataGenerator.Entities;
using DataGenerator.Helpers;
using DataGenerator.Resources.Messages;
using DataGenerator.StrategiesAndDefaults;
using DataGenerator.ViewModel.StartUp;
using Newtonsoft.Json;
using SharedComponents.Common.Enums;
using SharedComponents.Common.Helpers;
using SharedComponents.Common.Logging;
using SharedComponents.Common.Logic;
using SharedComponents.WpfEntities;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace DataGenerator.ViewModel.Operations
{
    public class StartViewModel : BaseViewModel
    {
        /// <summary>
        /// Upper bound on how many stored connections ReloadRecentConnections lists.
        /// </summary>
        const int NUMBER_OF_RECENT_CONNECTIONS = 16;

        /// <summary>
        /// Set when GetDbConnectionFromArgs supplies the connection, and cleared again once the
        /// row-count refresh starts.
        /// </summary>
        private bool _isDbConnectedFromArgs = false;

        private bool _IsAnalysisMode = false;
        public bool IsAnalysisMode
        {
            get => _IsAnalysisMode;
            set { _IsAnalysisMode = value; OnPropertyChanged(nameof(IsAnalysisMode)); }
        }

        private bool _IsNewVersionAvailable = false;
        public bool IsNewVersionAvailable
        {
            get => _IsNewVersionAvailable;
            set { _IsNewVersionAvailable = value; OnPropertyChanged(nameof(IsNewVersionAvailable)); }
        }

        public Connection CurrentConnection { get; set; }

        public DefaultsViewModel DefaultVM { get; set; }

        private bool _IsConnectEnabled = false;
        public bool IsConnectEnabled
        {
            get => _IsConnectEnabled;
            set { _IsConnectEnabled = value; OnPropertyChanged(nameof(IsConnectEnabled)); }
        }

        private Connection _SelectedConnection;
        public Connection SelectedConnection
        {
            get => _SelectedConnection;
            // Picking a recent connection copies its connection string into the form and clears
            // Name, through SelectedConnectionChanged.
            set { _SelectedConnection = value; SelectedConnectionChanged(); OnPropertyChanged(nameof(SelectedConnection)); }
        }

        private string _PreselectedTable;
        public string PreselectedTable
        {
            get => _PreselectedTable;
            set { _PreselectedTable = value; OnPropertyChanged(nameof(PreselectedTable)); }
        }

        private List<Connection> _RecentConnections;
        public List<Connection> RecentConnections
        {
            get => _RecentConnections;
            set { _RecentConnections = value; OnPropertyChanged(nameof(RecentConnections)); }
        }

        private string _Name;
        public string Name
        {
            get { return _Name; }
            // Name and ConnectionString both recompute IsConnectEnabled, so connecting is enabled
            // only while both are filled.
            set { _Name = value; CheckIsConnectEnabled(); OnPropertyChanged(nameof(Name)); }
        }
        private string _ConnectionString;
        public string ConnectionString
        {
            get { return _ConnectionString; }
            set { _ConnectionString = value; CheckIsConnectEnabled(); OnPropertyChanged(nameof(ConnectionString)); }
        }

        /// <summary>
        /// Validation messages per property name: both form fields are required.
        /// </summary>
        public override string this[string columnName]
        {
            get
            {
                if (columnName == nameof(Name)) { return (string)Check(columnName, true).Required(); }
                if (columnName == nameof(ConnectionString)) { return (string)Check(columnName, true).Required(); }
                return base[columnName];
            }
        }

        public StartViewModel()
        {
            // DefaultVM must exist before any connect, because GetConnection serialises it.
            CreateNewDefaultsViewModel();
            ReloadRecentConnections();
        }

        public void OpenDefaults()
        {
            ShowModal(DefaultVM);
        }

        public void OpenCreator()
        {
            var vm = new ConnectionStringCreatorViewModel();
            var ret = OpenModalWindow(vm);
            // A cancelled or closed creator dialog leaves the form untouched.
            if (ret == false) { return; }

            ConnectionString = vm.ConnectionString;
            // The database name is only a fallback; a name already typed is kept.
            if (string.IsNullOrEmpty(Name)) { Name = vm.DatabaseName; }
        }

        /// <summary>
        /// Appends the pooling settings that are not already present, matching case-insensitively.
        /// For example, Server=x becomes Server=x;Min Pool Size=200;Max Pool
        /// Size=1000;Pooling=true; while an existing Min Pool Size keeps its own value. The Pooling
        /// check looks for the exact text Pooling=true; including its semicolon.
        /// </summary>
        public void AddPooling()
        {
            string conString = ConnectionString ?? string.Empty;
            // A separator is added first so appended pairs never merge with the last existing
            // value; an empty string gets no leading semicolon.
            if (conString.Length > 0 && !conString.EndsWith(";"))
            {
                conString += ";";
            }
            if (!conString.ToLower().Contains("Min Pool Size".ToLower()))
            {
                conString += "Min Pool Size=200;";
            }
            if (!conString.ToLower().Contains("Max Pool Size".ToLower()))
            {
                conString += "Max Pool Size=1000;";
            }
            if (!conString.ToLower().Contains("Pooling=true;".ToLower()))
            {
                conString += "Pooling=true;";
            }

            ConnectionString = conString;
        }

        public async Task ConnectAsync(bool saveConnection)
        {
            // The connection, including the serialised defaults, is captured before DefaultVM is
            // replaced below.
            Connection connection = GetConnection();

            MainWindowViewModel.Instance.IsConnecting = true;
            // The defaults used for this connection move to the insert screen, and the start
            // screen gets a fresh set of standard defaults for the next connection.
            MainWindowViewModel.Instance.InsertVM.DefaultValues = DefaultVM;
            CreateNewDefaultsViewModel();
            try
            {
                // The blocking work runs on the thread pool: waiting on the argument task, the
                // cache lookup or a schema load.
                await Task.Run(() =>
                {
                    CurrentConnection = connection;

                    TelemetryData conData = ConnectToDatabase(connection);
                    MainWindowViewModel.LogExtendedInfo(conData.AdditionalNotSendLogs);
                    Telemetry.Info("Connected", TelemetryGroup.Generating, conData);

                    MainWindowViewModel.Instance.InitializeViewModelsForNewConnection(null);

                    // Saving, or the not-saved footer message, runs on its own task and is not
                    // awaited, so connecting does not wait on the local store.
                    AddNewConnectionAsyncFireAndForget(saveConnection, connection);
                    LicenceActivator.LogClientKey(AppType.DataGenerator, LicenceActivator.LicenceVersion);
                });

                // Runs back on the calling context after the background work, resetting the form
                // and signalling the main window.
                FinishConnectionProcess(connection);

                // Analysis-mode connections skip counting existing table rows.
                if (!connection.IsAnalysisMode)
                {
                    await RefreshExistingNumberOfRowsAsync();
                }
            }
            catch (SqlException ex)
            {
                // SQL errors set Telemetry.BlockOneErrorSubmit and pass false as the last
                // ShowError argument, unlike other exceptions.
                Telemetry.BlockOneErrorSubmit = true;
                ShowError(ex, TelemetryGroup.Generating, Messages.ErrorUnableToConnectDB, connection.ConnectionString, false);
            }
            catch (Exception ex)
            {
                ShowError(ex, TelemetryGroup.Generating, Messages.ErrorUnableToConnectDB, connection.ConnectionString);
            }
            finally
            {
                // Cleared on every outcome, so ShouldNotReloadDatabase does not block later
                // attempts.
                MainWindowViewModel.Instance.IsConnecting = false;
            }
        }

        private void AddNewConnectionAsyncFireAndForget(bool saveConnection, Connection connection)
        {
            Task.Run(() =>
            {
                // When saving was declined, only a footer notice is shown and nothing is written.
                if (!saveConnection)
                {
                    MainWindowViewModel.Instance.ShowFooterMessageForNotSavedConnection();
                    return;
                }

                new ConnectionDal().Create(connection);
                // Reloads after Create so the recent list can include the new entry;
                // RecentConnections is assigned from this background task.
                ReloadRecentConnections();
            });
        }

        public async Task CheckNewVersionAsync()
        {
            IsNewVersionAvailable = await LicenceActivator.CheckNewVersionAsync(AppType.DataGenerator, typeof(MainWindowViewModel));
        }

        public void DeletePreselectedTable()
        {
            PreselectedTable = null;
            // Clearing App.Args also lets ReloadRecentConnections return stored connections
            // instead of an empty list.
            App.Args = null;
        }

        public void DeleteRecentConnection(Connection connection)
        {
            new ConnectionDal().Delete(connection);
            ReloadRecentConnections();
        }

        public async Task ConnectToSelectedRecentConnection(Connection connection)
        {
            // Ignores null, a click made while another connection is in progress, and the
            // connection that is already current (same Id).
            if (ShouldNotReloadDatabase(connection)) { return; }

            MainWindowViewModel.Instance.IsConnecting = true;

            SaveConfigurationEntity savedData = null;
            try
            {
                await Task.Run(() =>
                {
                    // Configuration is read from the local store in parallel with the database
                    // connection. The Wait below joins both before the main view models are
                    // initialised with the saved data.
                    Task<SaveConfigurationEntity> loadConfig = Task.Run(() =>
                    {
                        return LoadConfiguration(connection);
                    });

                    TelemetryData conData = ConnectToDatabase(connection);
                    MainWindowViewModel.LogExtendedInfo(conData.AdditionalNotSendLogs);
                    Telemetry.Info("Connected", TelemetryGroup.Generating, conData);
                    loadConfig.Wait();

                    savedData = loadConfig.Result;

                    CurrentConnection = connection;
                    MainWindowViewModel.Instance.InitializeViewModelsForNewConnection(savedData);

                    // The new LastUsed timestamp is persisted, and the recent list reloaded, on a
                    // separate task that is not awaited.
                    connection.LastUsed = DateTime.Now;
                    Task.Run(() =>
                    {
                        new ConnectionDal().Update(connection);
                        ReloadRecentConnections();
                    });
                    LicenceActivator.LogClientKey(AppType.DataGenerator, LicenceActivator.LicenceVersion);
                });

                // These steps run on the calling context after the background work, since they set
                // UI settings and can open modal windows.
                LoadUIThreadSettings(savedData);

                Task rowFiller = null;
                if (!connection.IsAnalysisMode)
                {
                    // The row-count refresh starts here but is awaited only at the end, so it
                    // overlaps with the schema comparison and the messages.
                    rowFiller = RefreshExistingNumberOfRowsAsync();
                }

                CompareLoadedSchema(savedData);
                ShowConfigurationMessages();
                FinishConnectionProcess(connection);

                if (!connection.IsAnalysisMode)
                {
                    await rowFiller;
                }
            }
            catch (Exception ex)
            {
                ShowError(ex, TelemetryGroup.Generating, Messages.ErrorUnableToConnectDB, connection.ConnectionString);
            }
            finally
            {
                MainWindowViewModel.Instance.IsConnecting = false;
            }
        }

        private TelemetryData ConnectToDatabase(Connection connection)
        {
            // The argument task is used at most once: it is dropped right afterwards, so later
            // connections never reuse it.
            TelemetryData data = GetDbConnectionFromArgs(connection);
            App.ArgsConnectionTask = null;

            if (data != null)
            {
                return data;
            }

            // The cache is keyed by connection string plus database id; a failed id lookup yields
            // 0.
            int dbId = GetDatabaseId(connection);
            SharedComponents.WpfEntities.DatabaseWpfEntity cachedDb = App.GetCachedDb(connection.ConnectionString, dbId);

            if (cachedDb == null)
            {
                // With no cached copy, the database is loaded from the server without fetching all
                // objects.
                data = DataLoaders.DataLoader.ConnectToDatabase(connection.ConnectionString, getAllObjects: false);
            }
            else
            {
                ShowLoaderFromCacheFooterMessage(cachedDb.LoadDate);
                // A cache hit produces no connection telemetry beyond the flag added below.
                data = new TelemetryData();
            }

            // Not reached when the data came from the startup arguments, so that path carries no
            // DgLoadedFromCache entry.
            data.Add("DgLoadedFromCache", cachedDb != null);
            return data;
        }

        private int GetDatabaseId(Connection connection)
        {
            try
            {
                DataLoaders.Entities.Db.DatabaseEntity db = new DataLoaders.Entities.Db.DatabaseEntity();
                new DataLoaders.Sql.DbInformationDal(connection.ConnectionString).GetDatabaseId(db);

                return db.Id;
            }
            catch (Exception ex)
            {
                Telemetry.Exception(ex, TelemetryGroup.Generating, "GetDbId");
                // Errors are logged to telemetry and 0 is returned, which then serves as the id
                // for the cache lookup.
                return default;
            }
        }

        private Task RefreshExistingNumberOfRowsAsync()
        {
            Task task = MainWindowViewModel.Instance.RefreshExistingNumberOfRowsAsync();
            // The startup-argument connection counts only until the first row refresh starts.
            _isDbConnectedFromArgs = false;

            return task;
        }

        private TelemetryData GetDbConnectionFromArgs(Connection connection)
        {
            string connectionString = connection.ConnectionString;

            // Usable only when a startup connection task exists and its connection string is
            // exactly the one being opened.
            if (App.ArgsConnectionTask != null && App.ArgsConnectionString == connectionString)
            {
                // Blocks the background thread until the startup connection finishes.
                App.ArgsConnectionTask.Wait();

                // A failed startup connection, or one without telemetry, falls through to null, so
                // ConnectToDatabase connects normally.
                if (!App.ArgsConnectionTask.Result.ErrorConnectingToDb && App.ArgsConnectionTask.Result.ConnectionTelemetryData != null)
                {
                    if (App.ArgsConnectionTask.Result.CacheDate != null)
                    {
                        ShowLoaderFromCacheFooterMessage(App.ArgsConnectionTask.Result.CacheDate.Value);
                    }

                    _isDbConnectedFromArgs = true;
                    return App.ArgsConnectionTask.Result.ConnectionTelemetryData;
                }
            }

            return null;
        }

        private void ShowLoaderFromCacheFooterMessage(DateTime cacheDate)
        {
            string message = string.Format(Messages.InfoDbLoadedFromCache, cacheDate);
            MainWindowViewModel.Instance.FooterManager.ShowMessage(message, FooterInfoType.Info, true);
        }

        private void ShowConfigurationMessages()
        {
            if (ConfigurationDataManager.ConfigurationLoadErrors == null) { return; }

            // Errors are shown as dash-prefixed lines in one message box and then cleared, so each
            // appears only once.
            StringBuilder sb = new StringBuilder();
            foreach (string msg in ConfigurationDataManager.ConfigurationLoadErrors)
            {
                sb.Append("- ");
                sb.AppendLine(msg);
            }

            if (sb.Length > 0)
            {
                System.Windows.MessageBox.Show(sb.ToString());
            }

            ConfigurationDataManager.ConfigurationLoadErrors.Clear();
        }

        public void LoadUIThreadSettings(SaveConfigurationEntity savedData)
        {
            // Missing saved data or settings leave the current UI settings as they are.
            if (savedData?.Settings == null) { return; }

            MainWindowViewModel.Instance.SettingsVM.RibbonAutoHide = savedData.Settings.RibbonAutoHide;
        }

        public void CompareLoadedSchema(SaveConfigurationEntity savedData)
        {
            // Runs only when the saved configuration holds a schema. The current structure comes
            // from the cached database info for the current connection, and the difference dialog
            // opens only if at least one difference is found.
            if (savedData?.DbSchema == null) { return; }

            DataLoaders.SchemaComparison.CompareDatabase newDb = DataLoaders.DataLoader.GetCachedDatabaseInfoToCompare(CurrentConnection.ConnectionString);
            List<DataLoaders.SchemaComparison.SchemaDifferenceEntity> diffrencies = DataLoaders.SchemaComparison.SchemaComparer.Compare(savedData.DbSchema, newDb);
            if (diffrencies.Count == 0) { return; }

            Progress.SchemaDifferenceViewModel vm = new Progress.SchemaDifferenceViewModel(confirmation: false);
            vm.Differences = diffrencies;
            ShowModal(vm);
        }

        private void FinishConnectionProcess(Connection connection)
        {
            PreselectedTable = null;
            IsAnalysisMode = false;
            // Setting SelectedConnection to null clears Name and ConnectionString through
            // SelectedConnectionChanged, which also turns IsConnectEnabled off.
            SelectedConnection = null;

            MainWindowViewModel.Instance.Connected();
        }

        private SaveConfigurationEntity LoadConfiguration(Connection connect)
        {
            // Configuration and default values are read again from the store by Id and copied onto
            // the passed object; the defaults also go straight to the insert screen.
            Connection originalConnection = new ConnectionDal().Get(connect.Id);
            connect.Configuration = originalConnection.Configuration;
            connect.DefaultValues = originalConnection.DefaultValues;
            MainWindowViewModel.Instance.InsertVM.DefaultValues = JsonConvert.DeserializeObject<DefaultsViewModel>(originalConnection.DefaultValues);

            return LoadSavedData(connect);
        }

        private void CreateNewDefaultsViewModel()
        {
            // Detaches the old defaults model from its view before replacing it.
            if (DefaultVM != null) { DefaultVM.View = null; }

            DefaultVM = new DefaultsViewModel();
            DefaultVM.FillDefaultValues(new StandardValues());
        }

        public void InitAppArgs()
        {
            if (App.Args == null) { return; }

            if (!string.IsNullOrEmpty(App.Args.ConnectionString))
            {
                ConnectionString = App.Args.ConnectionString;
                PreselectedTable = App.Args.FullTableName;

                // For a table name such as dbo.[Orders], the split gives two parts and the name
                // becomes Preselected Orders; a single-part name falls back to the connection name
                // from the arguments.
                string[] tablesplit = App.Args.FullTableName?.Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
                if (tablesplit?.Length > 1)
                {
                    Name = $"Preselected {tablesplit[1].Trim('[', ']')}";
                }
                else
                {
                    Name = App.Args.ConnectionName;
                }
            }
        }

        private SaveConfigurationEntity LoadSavedData(Connection connect)
        {
            // No stored configuration yields an empty entity, while an empty archive entry yields
            // null; callers guard against null with null-conditional checks.
            if (connect.Configuration == null)
            {
                return new SaveConfigurationEntity();
            }

            string data = DataGenerator.Common.Helper.ScriptHelper.LoadArchiveEntryFromByteArray(connect.Configuration);
            if (string.IsNullOrEmpty(data)) { return null; }

            return JsonConvert.DeserializeObject<SaveConfigurationEntity>(data, Settings.JsonSettings);
        }

        private void SelectedConnectionChanged()
        {
            Name = string.Empty;
            ConnectionString = SelectedConnection?.ConnectionString ?? string.Empty;
        }

        private bool ShouldNotReloadDatabase(Connection connection)
        {
            return
                connection == null ||
                MainWindowViewModel.Instance.IsConnecting ||
                CurrentConnection?.Id == connection?.Id;
        }

        private Connection GetConnection()
        {
            // Defaults are stored as the JSON of DefaultVM, which LoadConfiguration deserialises
            // back for recent connections.
            return new Connection
            {
                ConnectionString = ConnectionString,
                Name = Name,
                LastUsed = DateTime.Now,
                IsAnalysisMode = IsAnalysisMode,
                DefaultValues = JsonConvert.SerializeObject(DefaultVM)
            };
        }

        private void CheckIsConnectEnabled()
        {
            IsConnectEnabled =
                !string.IsNullOrEmpty(Name) &&
                !string.IsNullOrEmpty(ConnectionString);
        }

        public void ReloadRecentConnections()
        {
            // Blocks until the local database initialisation finishes; if it failed, or the app
            // was started with arguments, the list is empty.
            if (!App.DatabaseInitializationTask.Result || App.Args != null)
            {
                RecentConnections = new List<Connection>();
                return;
            }

            RecentConnections = new ConnectionDal().GetMostRecentConnections(NUMBER_OF_RECENT_CONNECTIONS);
        }
    }
}
