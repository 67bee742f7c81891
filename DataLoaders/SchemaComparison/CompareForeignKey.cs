/*
 * Describes one foreign key for schema comparison, identified by its column relation plus its
 * name, and lists what differs from a newer copy.
 */
using DataLoaders.SchemaComparison;
using System;
using System.Diagnostics;

namespace DataLoaders.SchemaComparison
{
    [DebuggerDisplay("{" + nameof(Key) + "}")]
    public class CompareForeignKey : ICompareElement<CompareForeignKey>
    {
        /// <summary>
        /// ElementName uses only Name, while Key adds the relation, so two different keys can show
        /// the same name.
        /// </summary>
        public string ElementName { get { return Name; } }

        /// <summary>
        /// Example: EndOneColumn A, EndTwoColumn B and Name FK1 give Key A-B|FK1; a null end
        /// becomes an empty string in the concatenation.
        /// </summary>
        public string Key { get { return Relation + "|" + Name; } }

        public string Relation { get { return EndOneColumn + "-" + EndTwoColumn; } }

        public string EndOneColumn { get; set; }

        public string EndTwoColumn { get; set; }

        public string Name { get; set; }

        public Int32? Group { get; set; }

        public bool CascadeDelete { get; set; }

        public CompareElementDiff GetDifferences(CompareForeignKey newItem)
        {
            var result = new CompareElementDiff();

            SchemaComparer.CompareProperty(this, result, Relation, newItem.Relation, nameof(Relation));
            SchemaComparer.CompareProperty(this, result, Group, newItem.Group, nameof(Group));
            SchemaComparer.CompareProperty(this, result, CascadeDelete, newItem.CascadeDelete, nameof(CascadeDelete));

            return result;
        }
    }
}
