/*
 * Holds value counts gathered for one column. ProposedForeignKey uses it for both ends of a
 * candidate relation, and GrouppedProposedForeignKey exposes it as FkStats.
 */
using System.Diagnostics;

namespace SharedComponents.WpfEntities
{
    [DebuggerDisplay("{Column.FullName}|{NumberOfNulls}/{NumberOfUniqueValues}/{NumberOfValues}/{NumberOfAllValues}")]
    public class ColumnStats
    {
        public ColumnWpfEntity Column { get; set; }
        public long NumberOfUniqueValues { get; set; }
        public long NumberOfValues { get; set; }
        public long NumberOfNulls { get; set; }
        public long NumberOfAllValues { get; set; }
        public ColumnStats(ColumnWpfEntity column)
        {
            Column = column;
        }
    }
}
