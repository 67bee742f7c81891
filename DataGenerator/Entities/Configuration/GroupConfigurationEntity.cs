/*
 * Saved selection and expansion state of one tree group, identified by Key.
 */
namespace DataGenerator.Entities.Configuration
{
    public class GroupConfigurationEntity
    {
        public bool IsSelected { get; set; }
        public string Key { get; set; }
        public bool IsExpanded { get; set; }
    }
}
