/*
 * Groups what is saved as one configuration: the database schema, ribbon settings, general
 * settings and generator configuration.
 */
using DataGenerator.Entities.Configuration;
using DataLoaders.SchemaComparison;

namespace DataGenerator.Entities
{
    public class SaveConfigurationEntity
    {
        public CompareDatabase DbSchema { get; set; }
        public RibbonConfigurationEntity Ribbon { get; set; }
        public SettingsConfigurationEntity Settings { get; set; }
        public GeneratorConfigurationEntity GeneratorConfiguration { get; set; }
    }
}
