using System.Diagnostics;

namespace DataLoaders.Entities.Db
{
    /// <summary>
    /// Trigger of a table as loaded from the database (counterpart of TriggerWpfEntity).
    /// </summary>
    [DebuggerDisplay("{Name}")]
    public class TriggerEntity
    {
        public string Name { get; set; }
        public string Body { get; set; }
        public bool IsUpdate { get; set; }
        public bool IsDelete { get; set; }
        public bool IsInsert { get; set; }
        public bool IsAfter { get; set; }
        public bool IsInsteadOf { get; set; }
        /// <summary>
        /// DatabaseMapper sets the WPF trigger's IsChecked to the inverse of this flag, so disabled
        /// triggers start unchecked.
        /// </summary>
        public bool IsDisabled { get; set; }
        public int ObjectId { get; set; }
    }
}
