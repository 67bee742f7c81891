/*
 * Describes one trigger for schema comparison, keyed by name, and reports differences in its body
 * and in its event and timing flags against a newer copy of the same trigger.
 */
using DataLoaders.SchemaComparison;
using System.Diagnostics;

namespace DataLoaders.SchemaComparison
{
    [DebuggerDisplay("{" + nameof(Key) + "}")]
    public class CompareTrigger : ICompareElement<CompareTrigger>
    {
        public string ElementName { get { return Name; } }

        public string Key { get { return Name; } }

        public string Name { get; set; }

        /// <summary>
        /// The body is held only as a hash, so the comparison can tell that the body changed but
        /// has no body text to carry.
        /// </summary>
        public string BodyHash { get; set; }

        public bool IsUpdate { get; set; }

        public bool IsDelete { get; set; }

        public bool IsInsert { get; set; }

        public bool IsAfter { get; set; }

        public bool IsInsteadOf { get; set; }

        public bool IsDisabled { get; set; }

        public CompareElementDiff GetDifferences(CompareTrigger newItem)
        {
            var result = new CompareElementDiff();

            SchemaComparer.ComparePropertyHash(this, result, BodyHash, newItem.BodyHash, "Body");
            // Each flag is compared on its own under a label without the Is prefix; for example,
            // IsInsteadOf is reported as InsteadOf.
            SchemaComparer.CompareProperty(this, result, IsUpdate, newItem.IsUpdate, "Update");
            SchemaComparer.CompareProperty(this, result, IsDelete, newItem.IsDelete, "Delete");
            SchemaComparer.CompareProperty(this, result, IsInsert, newItem.IsInsert, "Insert");
            SchemaComparer.CompareProperty(this, result, IsAfter, newItem.IsAfter, "After");
            SchemaComparer.CompareProperty(this, result, IsInsteadOf, newItem.IsInsteadOf, "InsteadOf");
            SchemaComparer.CompareProperty(this, result, IsDisabled, newItem.IsDisabled, "Disabled");

            return result;
        }
    }
}
