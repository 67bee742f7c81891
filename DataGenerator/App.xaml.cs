/*
 * Handles application startup and shutdown. OnStartup reads the command-line arguments and then
 * starts four background tasks that run in parallel. One connects to the database named in the
 * arguments, or uses a recent cache of it. One sets up telemetry, and one prepares the local
 * SQLite database. The last waits for that database result and shuts the app down if it failed.
 * Other code reads the results through the static task properties. OnExit and the domain-wide
 * unhandled-exception handler both record the session length and dispose telemetry.
 */
using DataGenerator.Common;
using DataGenerator.Common.Helper;
using SharedComponents.Common.Helpers;
using DataGenerator.Entities.Configuration;
using DataGenerator.Resources.Messages;
using DataLoaders;
using SharedComponents.Common;
using SharedComponents.Common.Enums;
using SharedComponents.Common.Extensions;
using SharedComponents.Common.Logging;
using SharedComponents.WpfEntities;
using System;
using System.Security.Principal;
using System.Threading.Tasks;
using System.Windows;
using DataGenerator.DataAccess.Common;

namespace DataGenerator
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Set in OnStartup and used by LogApplicationEnd to report how long the session ran.
        /// </summary>
        private DateTime _appStart;
        public static InitAppArgs Args { get; set; }
        public static Task InitializationTask { get; private set; }
        public static Task<bool> DatabaseInitializationTask { get; private set; }
        public static Task InitializeTelemetryTask { get; private set; }

        public static Task<InitAppArgs> ArgsConnectionTask { get; set; }
        /// <summary>
        /// Four hours: a cached database whose LoadDate is older than this is ignored by
        /// GetCachedDb.
        /// </summary>
        private static TimeSpan TOO_OLD_DB_CACHE = new TimeSpan(4, 0, 0);
        public static string ArgsConnectionString { get; private set; }

        protected override void OnStartup(StartupEventArgs e)
        {
            // Must run before ArgsConnectionTask starts, because ConnectToDatabaseFromArgs reads
            // the static Args it fills in.
            LoadArgs(e.Args);

            ArgsConnectionTask = Task.Run(() =>
            {
                return ConnectToDatabaseFromArgs();
            });

            // Runs after the connection task has started, so that task may read
            // DataLoader.UseExtendedLogs before this sets it.
            LoadExtendedLoggingConfiguration();
            _appStart = DateTime.Now;
            log4net.Config.XmlConfigurator.Configure();
            // created before the main window, whose view models wait on them
            InitializeTelemetryTask = Task.Run(() =>
            {
                InitializeTelemetry();
            });
            DatabaseInitializationTask = Task.Run(() =>
            {
                return InitDataGeneratorDatabase();
            });
            // Started after DatabaseInitializationTask is assigned, because InitializeData blocks
            // on that task's Result.
            InitializationTask = Task.Run(() => { InitializeData(); });

            base.OnStartup(e);

            // Since Tooltips do not render well on AeroPeekWindow, enable visibility until it is closed by the user
            System.Windows.Controls.ToolTipService.ShowDurationProperty.OverrideMetadata(typeof(DependencyObject), new FrameworkPropertyMetadata(Int32.MaxValue));
        }

        /// <summary>
        /// Return DatabaseWpfEntity cached db information or null if db parameters weren't found in the cache
        /// </summary>
        /// <param name="connectionString">Connection to the db</param>
        /// <param name="dbId">Id of the db</param>
        public static DatabaseWpfEntity GetCachedDb(string connectionString, int dbId)
        {
            // Ids below 1 are treated as no database, so a missing or unparsed id (left at its
            // default) never reaches the cache.
            if (string.IsNullOrEmpty(connectionString) || dbId < 1)
            {
                return null;
            }

            DatabaseWpfEntity cachedDb = null;

            try
            {
                cachedDb = DataLoader.GetCachedDatabase(connectionString, dbId);
                if (cachedDb == null)
                {
                    return null;
                }

                // too old cache
                if (cachedDb.LoadDate < DateTime.Now - TOO_OLD_DB_CACHE)
                {
                    return null;
                }
            }
            catch (Exception e)
            {
                // log and continue connecting with live db
                Telemetry.Exception(e, TelemetryGroup.HandledException, "DgLoadCache");
            }

            return cachedDb;
        }

        /// <summary>
        /// Runs on a pool thread. It returns null when no connection string was passed. Otherwise
        /// it returns the result of Args.Clone(), which holds either a live connection's telemetry
        /// or the cache date.
        /// </summary>
        private InitAppArgs ConnectToDatabaseFromArgs()
        {
            if (string.IsNullOrEmpty(Args?.ConnectionString))
            {
                return null;
            }

            var result = Args.Clone();

            try
            {
                var cachedDb  = GetCachedDb(result.ConnectionString, result.DatabaseId);
                if (cachedDb == null)
                {
                    result.ConnectionTelemetryData = DataLoader.ConnectToDatabase(result.ConnectionString, false);
                }
                else
                {
                    // On a cache hit no live connection is made, so there is no connection
                    // telemetry and an empty TelemetryData is created for the flags below.
                    result.ConnectionTelemetryData = new TelemetryData();
                    result.CacheDate = cachedDb.LoadDate;
                }
                
                result.ConnectionTelemetryData.Add("DgLoadedFromCache", cachedDb != null, true);
                result.ConnectionTelemetryData.Add("ArgsLoad", true, true);
            }
            catch (Exception e)
            {
                result.ErrorConnectingToDb = true;
                // This task can run before InitializeTelemetryTask finishes, so the exception is
                // logged only once telemetry is ready. Otherwise only the error flag records it.
                if (InitializeTelemetryTask?.IsCompleted == true)
                {
                    Logger.Exception(e, TelemetryGroup.HandledException);
                }
            }

            return result;
        }

        private void LoadExtendedLoggingConfiguration()
        {
            try
            {
                // Only the exact value "1" turns extended logs on. A missing key gives null and so
                // false, and any exception leaves the previous value.
                DataLoader.UseExtendedLogs = System.Configuration.ConfigurationManager.AppSettings["ExtendedLogging"] == "1";
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The arguments are positional: connection string, database id, full table name. With
        /// none, Args stays null.
        /// </summary>
        private void LoadArgs(string[] args)
        {
            if (args == null || args.Length == 0)
            {
                return;
            }

            Args = new InitAppArgs();

            if (args.Length >= 1)
            {
                Args.ConnectionString = args[0];
                Args.ConnectionName = GetConnectionName(Args.ConnectionString);
                ArgsConnectionString = Args.ConnectionString;
            }

            if (args.Length > 1)
            {
                int dbId;
                // A non-numeric id is ignored, leaving DatabaseId at its default, which
                // GetCachedDb rejects.
                if (int.TryParse(args[1], out dbId))
                {
                    Args.DatabaseId = dbId;
                }
            }

            if (args.Length > 2)
            {
                Args.FullTableName = args[2];
            }
        }

        /// <summary>
        /// Example: "Data Source=srv;Initial Catalog=Sales;" splits into "Data Source=srv" and
        /// "Initial Catalog=Sales", and the second token's key matches, so it returns "Sales". Keys
        /// are compared lowercased but not trimmed, and the first matching token wins.
        /// </summary>
        private string GetConnectionName(string connectionString)
        {
            if (string.IsNullOrEmpty(connectionString))
            {
                return string.Empty;
            }

            var tokens = connectionString.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var token in tokens)
            {
                var keyValue = token.Split('=');
                if (keyValue != null && keyValue.Length > 1)
                {
                    if (keyValue[0].ToLower() == "initial catalog" || keyValue[0].ToLower() == "database")
                    {
                        return keyValue[1];
                    }
                }
            }

            return string.Empty;
        }

        protected override void OnExit(ExitEventArgs e)
        {
            LogApplicationEnd();
        }

        private void LogApplicationEnd()
        {
            // Measured from the time taken in OnStartup.
            var usefullDuration = DateTime.Now - _appStart;
            var telemetryData = new TelemetryData("Duration", usefullDuration.Format());
            Telemetry.Info("App End", TelemetryGroup.AppEnd, telemetryData);
            // Runs last so the "App End" event is sent before telemetry is disposed.
            Telemetry.Dispose();
        }

        private void InitializeData()
        {
            try
            {
                // Registered here on the background initialization thread, so exceptions thrown
                // before this point are not seen by these handlers.
                AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
                Application.Current.DispatcherUnhandledException += Current_DispatcherUnhandledException;

                Converter.GetExistingOffsets();

                // Blocks this pool thread until InitDataGeneratorDatabase has finished.
                if (DatabaseInitializationTask.Result == false)
                {
                    MessageBox.Show(Messages.ErrorMissingSqliteDatabase);
                    // Waits for telemetry to be initialized before sending the validation event.
                    InitializeTelemetryTask.Wait();
                    Telemetry.Info("Missing Sqlite DB", TelemetryGroupExt.ValidationError);
                    // The shutdown is queued on the UI dispatcher at background priority because
                    // this code runs off the UI thread.
                    Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                    {
                        Application.Current.Shutdown();
                    }));
                }
            }
            catch (Exception excepcion)
            {
                Logger.Exception(excepcion, TelemetryGroup.AppStart);
                // Uses Dispatcher.Invoke so the message box is shown on the UI thread.
                Application.Current.Dispatcher.Invoke(() => MessageBox.Show(excepcion.ToString()));
            }
        }

        private bool InitDataGeneratorDatabase()
        {
            try
            {
                // A false result from this method makes InitializeData show the missing-database
                // message and shut down.
                CommonDal.InitDataGeneratorDatabase();
                return true;
            }
            catch (Exception excepcion)
            {
                MessageBox.Show(excepcion.ToString());
                Logger.Exception(excepcion, TelemetryGroup.AppStart);
                return false;
            }
        }

        private void InitializeTelemetry()
        {
            // The base data is gathered before Telemetry.Initialize and sent with the "App Start"
            // event.
            var baseTelemetryData = HardwareAndAppInfo.GetBaseTelemetryData(typeof(App));
            Telemetry.Initialize(GetTelemetryKey());
            Telemetry.Info("App Start", TelemetryGroup.AppStart, baseTelemetryData);
        }

        private string GetTelemetryKey()
        {
            return "YOUR_TELEMETRY_KEY";
        }

        private void Current_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            // e.Handled is left unset, so WPF still treats the exception as unhandled after it is
            // reported.
            if (e.Exception!=null)
            {
                Telemetry.Exception(e.Exception, TelemetryGroup.UnhandledSyncException);
            }
        }

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // The cast gives null when the thrown object is not an Exception.
            Logger.Exception(e.ExceptionObject as Exception, TelemetryGroup.UnhandledSyncException);

            LogApplicationEnd();
        }
    }
}
