/*
 * Describes one column of a table or view as loaded from the database: type, nullability, default,
 * key and identity flags, size and precision, and the check constraints that cover it.
 */
using System.Collections.Generic;
using System.Diagnostics;
using Newtonsoft.Json;
using SharedComponents.Common.Enums;

namespace DataLoaders.Entities.Db
{
    [DebuggerDisplay("{Name}")]
    public class ColumnEntity
    {
        public string Name { get; set; }
        public ColumnDataType Type { get; set; }
        public bool IsNullable { get; set; }
        public object DefaultValue { get; set; }

        /// <summary>
        /// A null DefaultValue means no default; JsonIgnore keeps this derived flag out of
        /// serialized output.
        /// </summary>
        [JsonIgnore]
        public bool HasDefaultValue => DefaultValue != null;

        public bool IsPrimaryKey { get; set; }
        public bool IsForeignKey { get; set; }

        public bool IsIdentity { get; set; }
        public long IdentityCurrent { get; set; }
        public int IdentityStep { get; set; }
        public int IdentitySeed { get; set; }

        public int MaxLength { get; set; }
        public TableEntity Table { get; set; }

        public int Precision { get; set; }
        public int Scale { get; set; }

        public string ComputedColumnDefinition { get; set; }
        public bool IsRowVersion { get; set; }

        public List<CheckConstraintEntity> CheckConstraints { get; set; }

        public GeneratedAlwaysType GeneratedAlwaysType { get; set; }

        public bool HasIndex { get; set; }

        /// <summary>
        /// Requires Table to be set, otherwise reading it throws NullReferenceException; a
        /// Table.FullName of dbo.Orders and a Name of Id yield dbo.Orders.Id.
        /// </summary>
        [JsonIgnore]
        public string FullName => Table.FullName + "." + Name;

        public bool IsMaxStringLength { get; set; }

        public int? DefaultValueObjectId { get; set; }

        public ViewEntity View { get; set; }

        public ColumnEntity()
        {
            // CheckConstraints starts empty so callers can add to it without a null check.
            CheckConstraints = new List<CheckConstraintEntity>();
        }
    }
}
