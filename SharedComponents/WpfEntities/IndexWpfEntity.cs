/*
 * Holds an index's definition and its usage statistics: key and included columns, flags, seek,
 * scan, lookup and update counts with their last times, leaf change counts and size. UserReads,
 * IndexUseage and LastUserRead are recomputed from the stored figures on every read.
 */
using SharedComponents.Common.Enums;
using System;
using System.Collections.Generic;

namespace SharedComponents.WpfEntities
{
    [System.Diagnostics.DebuggerDisplay("{Name}")]
    public class IndexWpfEntity
    {
        public IndexWpfEntity() : base()
        {
            Columns = new List<ColumnWpfEntity>();
            IncludedColumns = new List<ColumnWpfEntity>();
        }

        public string Name { get; set; }

        public string Description { get; set; }

        public TableWpfEntity Table { get; set; }

        public int IndexColumnId { get; set; }

        public bool IsUnique { get; set; }

        public bool IsUniqueConstraint { get; set; }

        public bool IsPrimaryKey { get; set; }

        public bool IsDisabled { get; set; }

        public List<ColumnWpfEntity> Columns { get; set; }

        public List<ColumnWpfEntity> IncludedColumns { get; set; }

        public IndexType IndexType { get; set; }

        public long UserSeeks { get; set; }

        public long UserScans { get; set; }

        public long UserLookups { get; set; }

        public long UserUpdates { get; set; }

        /// <summary>
        /// For example, 5 seeks, 3 scans and 2 lookups give 10 reads, and adding 4 updates makes
        /// IndexUseage 14.
        /// </summary>
        public long UserReads { get => UserSeeks + UserScans + UserLookups; }

        public DateTime? LastUserSeek { get; set; }

        public DateTime? LastUserScan { get; set; }

        public DateTime? LastUserLookup { get; set; }

        public DateTime? LastUserUpdate { get; set; }

        public DateTime? LastUserRead { get => GetLastUserRead(); }

        public long LeafInsertCount { get; set; }

        public long LeafUpdateCount { get; set; }

        public long LeafDeleteCount { get; set; }

        public long IndexUseage { get => UserReads + UserUpdates; }

        public double IndexSizeMB { get; set; }

        /// <summary>
        /// Returns the latest non-null read time, or null when all three are null. It starts from
        /// the first non-null time, and a later scan or lookup time replaces it; comparing with
        /// null is false, so a missing time never wins. With seek null, scan 10:00 and lookup
        /// 11:00, it starts at 10:00 and ends at 11:00.
        /// </summary>
        private DateTime? GetLastUserRead()
        {
            var result = this.LastUserSeek ?? this.LastUserScan ?? this.LastUserLookup;
            if (result == null)
                return result;

            if (result < LastUserScan)
                result = this.LastUserScan;
            if (result < LastUserLookup)
                result = this.LastUserLookup;


            return result;
        }
    }
}
