/*
 * Describes one table for schema comparison and carries lists of its columns, foreign keys,
 * triggers, unique constraints, check constraints and indexes. Key and ElementName are both
 * FullName. Its own GetDifferences looks only at table-level settings.
 */
using SharedComponents.Common.Enums;
using System.Collections.Generic;
using System.Diagnostics;

namespace DataLoaders.SchemaComparison
{
    [DebuggerDisplay("{" + nameof(Key) + "}")]
    public class CompareTable : ICompareElement<CompareTable>
    {
        public string Key { get { return FullName; } }

        public string ElementName { get { return FullName; } }

        public string FullName { get; set; }

        public string Name { get; set; }

        public string Schema { get; set; }

        public bool IsMemoryOptimized { get; set; }

        public TemporalType TemporalType { get; set; }

        /// <summary>
        /// GetDifferences reads none of these child lists; each child type has its own
        /// GetDifferences for its elements.
        /// </summary>
        public List<CompareColumn> Columns { get; set; }

        public List<CompareForeignKey> ForeignKeys { get; set; }

        public List<CompareTrigger> Triggers { get; set; }

        public List<CompareUniqueConstraint> UniqueConstraints { get; set; }

        public List<CompareCheckConstraint> CheckConstraints { get; set; }

        public List<CompareIndex> Indexes { get; set; }

        public CompareElementDiff GetDifferences(CompareTable newItem)
        {
            var result = new CompareElementDiff();

            SchemaComparer.CompareProperty(this, result, IsMemoryOptimized, newItem.IsMemoryOptimized, "MemoryOptimized");
            // TemporalType is reported under the generic label Type.
            SchemaComparer.CompareProperty(this, result, TemporalType, newItem.TemporalType, "Type");

            return result;
        }
    }
}
