/*
 * Saved state of a table shown under a view, including its column selections.
 */
using System.Collections.Generic;

namespace DataGenerator.Entities.Configuration
{
    public class ViewTableConfigurationEntity
    {
        public bool IsSelected { get; set; }
        public string FullName { get; set; }
        public bool IsExpanded { get; set; }
        public List<ViewColumnConfigurationEntity> Columns { get; set; } = new List<ViewColumnConfigurationEntity>();
    }
}
