/*
 * Saved state of one view and the tables beneath it.
 */
using System.Collections.Generic;

namespace DataGenerator.Entities.Configuration
{
    public class ViewConfigurationEntity
    {
        public bool IsChecked { get; set; }
        public bool IsSelected { get; set; }
        public string FullName { get; set; }
        public bool IsExpanded { get; set; }
        /// <summary>
        /// Starts empty, so a view with no tables saves an empty list.
        /// </summary>
        public List<ViewTableConfigurationEntity> Tables { get; set; } = new List<ViewTableConfigurationEntity>();
    }
}
