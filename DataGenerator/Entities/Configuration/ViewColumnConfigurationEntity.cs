/*
 * Saved selection state of one view column, identified by Name.
 */
namespace DataGenerator.Entities.Configuration
{
    public class ViewColumnConfigurationEntity
    {
        public bool IsSelected { get; set; }
        public string Name { get; set; }
    }
}
