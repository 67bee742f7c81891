/*
 * Describes one unique constraint for schema comparison, keyed by its name, and reports
 * differences in its column text and its Group value against a newer copy.
 */
using DataLoaders.SchemaComparison;
using System;
using System.Diagnostics;

namespace DataLoaders.SchemaComparison
{
    [DebuggerDisplay("{" + nameof(Key) + "}")]
    public class CompareUniqueConstraint : ICompareElement<CompareUniqueConstraint>
    {
        public string ElementName { get { return Name; } }

        public string Key { get { return Name; } }

        public string Columns { get; set; }

        /// <summary>
        /// Group is nullable, so a constraint with no group value is compared as null against the
        /// other side.
        /// </summary>
        public Int32? Group { get; set; }

        public string Name { get; set; }

        public CompareElementDiff GetDifferences(CompareUniqueConstraint newItem)
        {
            var result = new CompareElementDiff();

            SchemaComparer.CompareProperty(this, result, Columns, newItem.Columns, nameof(Columns));
            SchemaComparer.CompareProperty(this, result, Group, newItem.Group, nameof(Group));

            return result;
        }
    }
}
