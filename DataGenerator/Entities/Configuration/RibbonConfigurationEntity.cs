/*
 * Saved ribbon toggles: script execution and backup options, which tree elements and names are
 * shown, summary and profiling display, and the use of truncate. Every member is a plain bool
 * auto-property, so a new instance has all of them false.
 */
namespace DataGenerator.Entities.Configuration
{
    public class RibbonConfigurationEntity
    {
        public bool ExecuteAfterGeneration { get; set; }
        public bool RemoveScriptAfterExecution { get; set; }
        public bool IncludeBackup { get; set; }
        public bool IncludeDeleteScript { get; set; }
        public bool ShowSchema { get; set; }
        public bool GroupTablesAndViews { get; set; }
        public bool ShowViews { get; set; }
        public bool ShowDbExplorerSearch { get; set; }
        public bool ShowGlobal { get; set; }
        public bool ShowFullNames { get; set; }
        public bool ShowOnlySelectedAndRequiredColumns { get; set; }
        public bool ShowTreeSummary { get; set; }
        public bool ShowProfilingResultsGroupped { get; set; }
        public bool ShowTableDetailInfo { get; set; }
        public bool UseTruncate { get; set; }
        public bool ShowAutoAndNullabeNSColumns { get; set; }
    }
}
