/*
 * Exposes user settings as static properties that read the main window's current settings view
 * model on every access, so callers always see the latest UI values rather than a snapshot.
 * Numeric settings are held as text and parsed on each read; ScriptFolder is the only value
 * assigned directly.
 */
using DataGenerator.DataAccess.Models;
using DataGenerator.ViewModel.StartUp;
using Newtonsoft.Json;
using System.IO;

namespace DataGenerator.Helpers
{
    /// <summary>
    /// Class containing several static varibles holding information about user settings.
    /// </summary>
    public static class Settings
    {
        /// <summary>
        /// Each read builds a new settings object, so one caller's changes never leak to others.
        /// Automatic type names and preserved references let polymorphic, shared or cyclic object
        /// graphs round-trip.
        /// </summary>
        public static JsonSerializerSettings JsonSettings =>
        new JsonSerializerSettings()
        {
            TypeNameHandling = TypeNameHandling.Auto,
            ReferenceLoopHandling = ReferenceLoopHandling.Serialize,
            PreserveReferencesHandling = PreserveReferencesHandling.Objects
        };

        private static DataGenerator.ViewModel.Flyouts.SettingsViewModel SettingsVM => MainWindowViewModel.Instance.SettingsVM;
        public static bool RemoteServer => SettingsVM.RemoteServer;
        public static string RemoteServerPath => SettingsVM.RemoteServerPath;
        /// <summary>
        /// int.Parse throws if the stored text is not a valid integer, and it reparses on every
        /// call.
        /// </summary>
        public static int MaxTryForUnique => int.Parse(SettingsVM.MaxTryForUnique);
        public static int BatchSize => int.Parse(SettingsVM.ScriptBatchSize);
        public static int Timeout => int.Parse(SettingsVM.Timeout);
        /// <summary>
        /// SqlCommand has command limit set to 65536. Add some margin error and that's 64 I suppose.
        /// </summary>
        public static int UpdateBinariesBatchSize => 64;
        public static bool SendTelemetry => SettingsVM.SendTelemetry;
        public static int PreviewSize => int.Parse(SettingsVM.PreviewSize);
        public static bool UseFullScriptNotation => SettingsVM.UseFullScriptNotation;
        /// <summary>
        /// Parallelism counts as enabled only when its option is both visible and checked; a hidden
        /// but checked option reads as off.
        /// </summary>
        public static bool UseParallelism => SettingsVM.UseParallelismVisibility == System.Windows.Visibility.Visible && SettingsVM.UseParallelism==true;
        /// <summary>
        /// The null-conditional read yields false when no settings view model exists yet.
        /// </summary>
        public static bool RibbonAutoHide => SettingsVM?.RibbonAutoHide ?? false;
        public static bool ZipScript => SettingsVM.ZipScript;
        public static bool ShowEstimatedScriptSize => SettingsVM.ShowEstimatedScriptSize;
        /// <summary>
        /// Null when no start view model is present.
        /// </summary>
        public static Connection Connection => MainWindowViewModel.Instance.StartVM?.CurrentConnection;

        /// <summary>
        /// Path to script folder.
        /// </summary>
        public static string ScriptFolder { get; set; }
    }
}
