/*
 * Holds one check constraint's comparable facts and reports how it differs from a newer copy
 * matched to it. Key and ElementName both come from Name.
 */
using DataLoaders.SchemaComparison;
using System;
using System.Diagnostics;

namespace DataLoaders.SchemaComparison
{
    [DebuggerDisplay("{" + nameof(Key) + "}")]
    public class CompareCheckConstraint : ICompareElement<CompareCheckConstraint>
    {
        public string ElementName { get { return Name; } }

        public string Key { get { return Name; } }

        public string Columns { get; set; }

        public string Name { get; set; }

        public string ExpressionHash { get; set; }

        public Int32? Group { get; set; }

        public CompareElementDiff GetDifferences(CompareCheckConstraint newItem)
        {
            var result = new CompareElementDiff();

            SchemaComparer.CompareProperty(this, result, Columns, newItem.Columns, nameof(Columns));
            // Only a hash of the expression is held, and it goes to ComparePropertyHash under the
            // label Expression rather than the property name.
            SchemaComparer.ComparePropertyHash(this, result, ExpressionHash, newItem.ExpressionHash, "Expression");
            SchemaComparer.CompareProperty(this, result, Group, newItem.Group, nameof(Group));

            return result;
        }
    }
}
