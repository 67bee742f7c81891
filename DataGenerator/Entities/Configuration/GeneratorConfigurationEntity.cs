/*
 * Root of the saved generator configuration: the global node plus lists of tables, views, schemas
 * and groups.
 */
using System.Collections.Generic;

namespace DataGenerator.Entities.Configuration
{
    public class GeneratorConfigurationEntity
    {
        public GlobalNodeConfigurationEntity GlobalNode { get; set; }
        /// <summary>
        /// The lists start empty, so a new instance can be filled without null checks. GlobalNode
        /// starts null.
        /// </summary>
        public List<TableConfigurationEntity> Tables { get; set; } = new List<TableConfigurationEntity>();
        public List<ViewConfigurationEntity> Views { get; set; } = new List<ViewConfigurationEntity>();
        public List<SchemaConfigurationEntity> Schemas { get; set; } = new List<SchemaConfigurationEntity>();
        public List<GroupConfigurationEntity> Groups { get; set; } = new List<GroupConfigurationEntity>();
    }
}
