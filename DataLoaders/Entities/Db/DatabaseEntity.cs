/*
 * Holds everything loaded from one database: connection details, size, tables and views keyed by
 * full name, foreign keys, synonyms and an index of all database objects.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using SharedComponents.DataContainers.Common;

namespace DataLoaders.Entities.Db
{
    public class DatabaseEntity
    {
        public DateTime LoadDate { get; set; }
        public string ConnectionString { get; set; }
        public string Name { get; set; }
        public string Server { get; set; }
        public int Id { get; set; }
        public bool MissingIndexStatsPersmissions { get; set; }
        public decimal? Size { get; set; }

        /// <summary>
        /// The three indexers read Tables or Views by full name and throw KeyNotFoundException for
        /// an unknown name; JsonIgnore keeps them out of serialization.
        /// </summary>
        [JsonIgnore]
        public TableEntity this[string tableName] => Tables[tableName];

        [JsonIgnore]
        public TableEntity this[TableEntity table] => Tables[table.FullName];

        [JsonIgnore]
        public ViewEntity this[ViewEntity view] => Views[view.FullName];

        public Dictionary<string, TableEntity> Tables { get; set; }
        public string Version { get; set; }
        public int VersionYear { get; set; }

        public Dictionary<string, ViewEntity> Views { get; set; }

        public List<ForeignKeyEntity> ForeignKeys { get; set; }

        public List<SynonymEntity> Synonyms { get; set; }
        public Dictionary<string, DbObjectInfo> AllDbObjects { get; set; }

        /// <summary>
        /// Every collection starts empty, so a fresh instance can be filled without null checks.
        /// </summary>
        public DatabaseEntity()
        {
            Synonyms = new List<SynonymEntity>();
            AllDbObjects = new Dictionary<string, DbObjectInfo>();
            Tables = new Dictionary<string, TableEntity>();
            ForeignKeys = new List<ForeignKeyEntity>();
            Views = new Dictionary<string, ViewEntity>();
        }
        /// <summary>
        /// Chains to the parameterless constructor first, so the collections exist before the
        /// identity fields are set.
        /// </summary>
        public DatabaseEntity(int id, string name, string server) : this()
        {
            Id = id;
            Name = name;
            Server = server;
        }
    }
}
