/*
 * Saved application settings. Timeout, ScriptBatchSize, PreviewSize and MaxTryForUnique are kept
 * as strings, and no parsing or range check happens in this class.
 */
namespace DataGenerator.Entities.Configuration
{
    public class SettingsConfigurationEntity
    {
        public bool RemoteServer { get; set; }
        public string RemoteServerPath { get; set; }
        public string Timeout { get; set; }
        public string ScriptBatchSize { get; set; }
        public string PreviewSize { get; set; }
        public string MaxTryForUnique { get; set; }
        public bool UseParallelism { get; set; }
        public bool UseFullScriptNotation { get; set; }
        public bool RibbonAutoHide { get; set; }
        public bool ZipScript { get; set; }
        public bool ShowEstimatedScriptSize { get; set; }
        public bool SendTelemetry { get; set; }
    }
}
