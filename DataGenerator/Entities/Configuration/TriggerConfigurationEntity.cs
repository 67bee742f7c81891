/*
 * Saved check, selection and expansion state of one trigger, identified by Name.
 */
namespace DataGenerator.Entities.Configuration
{
    public class TriggerConfigurationEntity : DetailConfigurationEntity
    {
        public bool IsChecked { get; set; }
        public bool IsSelected { get; set; }
        public string Name { get; set; }
        public bool IsExpanded { get; set; }
    }
}
