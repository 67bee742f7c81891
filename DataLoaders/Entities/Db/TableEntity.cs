/*
 * Describes one table with its columns, indexes, constraints, triggers, foreign keys and dependent
 * tables. The constructor creates every collection empty so loaders can fill them directly. The
 * row count comes through ICountableEntity.
 */
using System.Collections.Generic;
using System.Diagnostics;
using Newtonsoft.Json;
using SharedComponents.Common.Enums;
using SharedComponents.Common.Helpers;
using SharedComponents.Interfaces;

namespace DataLoaders.Entities.Db
{
    [DebuggerDisplay("{Name}")]
    public class TableEntity : ICountableEntity, INameDbEntity
    {
        public TableEntity()
        {
            Indexes = new List<IndexEntity>();
            CheckConstraints = new List<CheckConstraintEntity>();

            Columns = new Dictionary<string, ColumnEntity>();
            UniqueConstraints = new List<UniqueConstraintEntity>();
            Triggers = new List<TriggerEntity>();
            ForeignKeys = new List<ForeignKeyEntity>();
            DependentTables = new List<DependentTableEntity>();
        }

        /// <summary>
        /// Uses the dictionary's default string comparer, which is case-sensitive, and throws
        /// KeyNotFoundException for an unknown column name. JSON skips it.
        /// </summary>
        [JsonIgnore]
        public ColumnEntity this[string columnName] => Columns[columnName];

        public string Name { get; set; }

        /// <summary>
        /// Column name key, column value.
        /// </summary>
        public Dictionary<string, ColumnEntity> Columns { get; set; }

        public List<DependentTableEntity> DependentTables { get; set; }

        public List<ForeignKeyEntity> ForeignKeys { get; set; }

        public List<TriggerEntity> Triggers { get; set; }
        public List<UniqueConstraintEntity> UniqueConstraints { get; set; }
        /// <summary>
        /// Null until a count is assigned. MissingIndexOnFkInfo reads null as 0.
        /// </summary>
        public long? NumberOfExistingRows { get; set; }


        public string Schema { get; set; }

        /// <summary>
        /// Derived from Schema and Name on every read and never serialized, so it reflects later
        /// changes to either.
        /// </summary>
        [JsonIgnore]
        public string FullName => SharedHelper.GetFullName(Schema, Name);
        public List<CheckConstraintEntity> CheckConstraints { get; set; }
        public List<IndexEntity> Indexes { get; set; }
        public bool IsMemoryOptimized { get; set; }
        public TemporalType TemporalType { get; set; }
        public int SchemaId { get; set; }
        public int ObjectId { get; set; }
    }
}
