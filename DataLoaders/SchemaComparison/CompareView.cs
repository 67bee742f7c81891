/*
 * Describes one view for schema comparison, keyed and shown by FullName. The only fact it compares
 * is a hash of the view's definition, which is passed to CompareProperty under the label
 * DefinitionHash.
 */
using DataLoaders.SchemaComparison;
using System.Diagnostics;

namespace DataLoaders.SchemaComparison
{
    [DebuggerDisplay("{" + nameof(Key) + "}")]
    public class CompareView : ICompareElement<CompareView>
    {
        public string Key { get { return FullName; } }

        public string ElementName { get { return FullName; } }

        /// <summary>
        /// Schema is not part of Key and is not compared here.
        /// </summary>
        public string Schema { get; set; }

        public string FullName { get; set; }

        public string DefinitionHash { get; set; }

        public CompareElementDiff GetDifferences(CompareView newItem)
        {
            var result = new CompareElementDiff();

            SchemaComparer.CompareProperty(this, result, DefinitionHash, newItem.DefinitionHash, "DefinitionHash");

            return result;
        }
    }
}
