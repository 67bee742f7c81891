/*
 * Holds one index's definition and usage counters as a plain data object. The constructor creates
 * both column lists empty so callers can add to them at once. FullName builds its text from the
 * owning table, so Table must be set before FullName is read.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Newtonsoft.Json;
using SharedComponents.Common.Enums;

namespace DataLoaders.Entities.Db
{
    [DebuggerDisplay("{FullName}")]
    public class IndexEntity
    {
        public IndexEntity()
        {
            Columns = new List<ColumnEntity>();
            IncludedColumns = new List<ColumnEntity>();
        }


        public string Name { get; set; }

        public string Description { get; set; }

        public TableEntity Table { get; set; }
        public int IndexColumnId { get; set; }
        public bool IsUnique { get; set; }
        public bool IsUniqueConstraint { get; set; }
        public bool IsPrimaryKey { get; set; }
        public bool IsDisabled { get; set; }
        public List<ColumnEntity> Columns { get; set; }
        public List<ColumnEntity> IncludedColumns { get; set; }
        public IndexType IndexType { get; set; }

        /// <summary>
        /// Computed on each read, so JSON skips it, and a null Table throws here. For a table whose
        /// FullName is X and an index named IX_A, the result is X.[IX_A].
        /// </summary>
        [JsonIgnore]
        public string FullName => $"{Table.FullName}.[{Name}]";

        /// <summary>
        /// These counters start at zero and stay there until figures are assigned.
        /// </summary>
        public long UserSeeks { get; set; } = 0;
        public long UserScans { get; set; } = 0;
        public long UserLookups { get; set; } = 0;
        public long UserUpdates { get; set; } = 0;

        public DateTime? LastUserSeek { get; set; }
        public DateTime? LastUserScan { get; set; }
        public DateTime? LastUserLookup { get; set; }
        public DateTime? LastUserUpdate { get; set; }

        public long LeafInsertCount { get; set; } = 0;

        public long LeafUpdateCount { get; set; } = 0;


        public long LeafDeleteCount { get; set; } = 0;

        public double IndexSizeMB { get; set; } = 0;

        public int ObjectId { get; set; }
    }
}
