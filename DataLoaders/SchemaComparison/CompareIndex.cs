/*
 * Describes one index for schema comparison, keyed by its name alone, and reports which of its
 * column lists and flags differ from a newer copy of the same index.
 */
using DataLoaders.SchemaComparison;
using SharedComponents.Common.Enums;
using System.Diagnostics;

namespace DataLoaders.SchemaComparison
{
    [DebuggerDisplay("{" + nameof(Key) + "}")]
    public class CompareIndex : ICompareElement<CompareIndex>
    {
        public string ElementName { get { return Name; } }

        public string Key { get { return Name; } }

        public string Name { get; set; }

        public bool IsUnique { get; set; }

        public bool IsUniqueConstraint { get; set; }

        public bool IsPrimaryKey { get; set; }

        public bool IsDisabled { get; set; }

        public string Columns { get; set; }

        public string IncludedColumns { get; set; }

        public IndexType IndexType { get; set; }

        public CompareElementDiff GetDifferences(CompareIndex newItem)
        {
            var result = new CompareElementDiff();

            // The checks run in a fixed order, starting with the columns, and that is the order in
            // which SchemaComparer receives them with the shared result.
            SchemaComparer.CompareProperty(this, result, Columns, newItem.Columns, nameof(Columns));
            // IndexType is reported under the label Type, and the Is- flags under labels without
            // the Is prefix (Unique, UniqueConstraint, PrimaryKey, Disabled).
            SchemaComparer.CompareProperty(this, result, IndexType, newItem.IndexType, "Type");
            SchemaComparer.CompareProperty(this, result, IncludedColumns, newItem.IncludedColumns, nameof(IncludedColumns));
            SchemaComparer.CompareProperty(this, result, IsUnique, newItem.IsUnique, "Unique");
            SchemaComparer.CompareProperty(this, result, IsUniqueConstraint, newItem.IsUniqueConstraint, "UniqueConstraint");
            SchemaComparer.CompareProperty(this, result, IsPrimaryKey, newItem.IsPrimaryKey, "PrimaryKey");
            SchemaComparer.CompareProperty(this, result, IsDisabled, newItem.IsDisabled, "Disabled");

            return result;
        }
    }
}
