namespace DataGenerator.Entities.Configuration
{
    /// <summary>
    /// Saved selection and expansion state of one schema node, identified by Name.
    /// </summary>
    public class SchemaConfigurationEntity
    {
        public bool IsSelected { get; set; }
        public string Name { get; set; }
        public bool IsExpanded { get; set; }
    }
}
