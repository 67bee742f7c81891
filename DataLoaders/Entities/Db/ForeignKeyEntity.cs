/*
 * Describes one foreign key as a pair of table and column ends, with its relationship kind, name,
 * optional group and cascade delete flag; the debugger shows end two first.
 */
using System.Diagnostics;
using SharedComponents.Common.Enums;

namespace DataLoaders.Entities.Db
{
    [DebuggerDisplay("{EndTwoTable.Name}.{EndTwoColumn.Name} - {EndOneTable.Name}.{EndOneColumn.Name}")]
    public class ForeignKeyEntity
    {
        public ColumnEntity EndOneColumn { get; set; }
        public ColumnEntity EndTwoColumn { get; set; }
        public ForeignKeyType Relationship { get; set; }
        public TableEntity EndOneTable { get; set; }
        public TableEntity EndTwoTable { get; set; }
        public string Name { get; set; }
        public int? Group { get; set; }
        public bool CascadeDelete { get; set; }
    }
}
