/*
 * Saved settings of the global tree node: selection, index disabling, scripts run before and after
 * execution, script folder, seed values, explorer search text and tree sorting.
 */
using DataGenerator.Common.Enums;
namespace DataGenerator.Entities.Configuration
{
    public class GlobalNodeConfigurationEntity : DetailConfigurationEntity
    {
        public bool IsSelected { get; set; }
        public bool DisableAllIndexes { get; set; }
        public string ScriptAfterExecution { get; set; }
        public string ScriptBeforeExecution { get; set; }
        public string ScriptFolder { get; set; }
        /// <summary>
        /// Both Reseed and Seed are nullable, and null stores no value.
        /// </summary>
        public int? Reseed { get; set; }
        public int? Seed { get; set; }
        public string DbExplorerSearch { get; set; }
        public bool SortDesc { get; set; }
        public TreeSorting SelectedSorting { get; set; }
    }
}
