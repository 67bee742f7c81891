/*
 * Pairs a table with a list of its columns; tables hold a list of these as their dependent tables.
 */
using System.Collections.Generic;
using System.Diagnostics;

namespace DataLoaders.Entities.Db
{
    [DebuggerDisplay("{Table.FullName}")]
    public class DependentTableEntity
    {
        public TableEntity Table { get; set; }
        public List<ColumnEntity> DependentColumns { get; set; }

        /// <summary>
        /// Chains through the other constructors, then stores the caller's list itself in place of
        /// the empty one.
        /// </summary>
        public DependentTableEntity(TableEntity table, List<ColumnEntity> columns) : this(table)
        {
            DependentColumns = columns;
        }

        public DependentTableEntity(TableEntity table): this()
        {
            Table = table;
        }

        public DependentTableEntity()
        {
            DependentColumns = new List<ColumnEntity>();
        }
    }
}
