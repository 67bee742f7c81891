/*
 * Saved state of one table: row count, check, selection and expansion flags, before and after
 * scripts, and seed. It also keeps the tree state of the custom-generator and trigger sub-lists,
 * along with per-table lists of custom generators, columns and triggers.
 */
using DataGenerator.Entities.Configuration.Columns;
using System.Collections.Generic;

namespace DataGenerator.Entities.Configuration
{
    public class TableConfigurationEntity : DetailConfigurationEntity
    {
        /// <summary>
        /// Nullable, so a table can be saved with no row count.
        /// </summary>
        public int? NumberOfRows { get; set; }
        public bool IsChecked { get; set; }
        public bool IsSelected { get; set; }
        public string FullName { get; set; }
        public bool IsExpanded { get; set; }
        public string ScriptBeforeExecution { get; set; }
        public string ScriptAfterExecution { get; set; }
        public int? Seed { get; set; }
        public bool IsExpandedCgList { get; set; }
        public bool IsSelectedCgList { get; set; }
        public bool IsSelectedTriggerList { get; set; }
        public bool IsExpandedTriggerList { get; set; }
        /// <summary>
        /// All three lists start empty rather than null.
        /// </summary>
        public List<CustomGeneratorConfigurationEntity> CustomGenerators { get; set; } = new List<CustomGeneratorConfigurationEntity>();
        public List<ColumnConfigurationEntity> Columns { get; set; } = new List<ColumnConfigurationEntity>();
        public List<TriggerConfigurationEntity> Triggers { get; set; } = new List<TriggerConfigurationEntity>();
    }
}
