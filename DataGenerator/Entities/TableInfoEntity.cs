/*
 * Gives a read-only summary of one table for display. Most counts read through to the wrapped
 * TableWpfEntity on every access. The primary-key column count and the foreign-key count are
 * computed once in the constructor, so later changes to the table's columns or foreign keys don't
 * show up in them.
 */
using SharedComponents.WpfEntities;
using System.Diagnostics;
using System.Linq;

namespace DataGenerator.Entities
{
    [DebuggerDisplay("{Table.FullName}")]
    public class TableInfoEntity
    {
        public TableWpfEntity Table { get; set; }

        public string TableName => Table.Name;
        public string Schema => Table.Schema;
        public long NumberOfExistingRows => Table.NumberOfExistingRows.GetValueOrDefault();
        public virtual int NumberOfColumns => Table.Columns.Count;
        public int NumberOfPkColumns { get; set; }
        public int NumberOfForeignKeys { get; set; }
        public bool SystemVersioned => Table.HasHistoryTable;
        public bool MemoryOptimized => Table.IsMemoryOptimized;
        /// <summary>
        /// A missing trigger or check-constraint list counts as zero rather than throwing.
        /// </summary>
        public int NumberOfTriggers => Table.TriggersList.Triggers?.Count ?? 0;
        public int NumberOfCheckConstraints => Table.CheckConstraints?.Count ?? 0;
        public int NumberOfIndexes => Table.Indexes.Count;
        public int NumberOfSuggestedRelationns => Table.ProposedFks.Count + Table.ProposedFksDependand.Count;

        #region Constructor
        public TableInfoEntity(TableWpfEntity table)
        {
            Table = table;
            AnalyzeTableData();
        }
        #endregion
        private void AnalyzeTableData()
        {
            NumberOfPkColumns = Table.Columns.Values.Where(c => c.IsPrimaryKey).Count();
            // Foreign-key entries that share a Group count once, and each entry without a group
            // counts alone. For example, three entries in group G1 plus two ungrouped entries give
            // 1 + 2 = 3.
            NumberOfForeignKeys = Table.ForeignKeys.Where(x => x.Group != null).GroupBy(x => x.Group).Count()
                                + Table.ForeignKeys.Where(x => x.Group == null).Count();
        }
    }
}
