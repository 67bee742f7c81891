/*
 * Holds one schema difference: the element type, whether the element was created, deleted or
 * changed, the element itself, and the owning Object, which is the table for child elements.
 * DiffText renders a change's old and new values.
 */
using DataLoaders.Entities.Db;
using SharedComponents.Common.Enums;
using System;

namespace DataLoaders.SchemaComparison
{
    public class SchemaDifferenceEntity
    {
        public SchemaDifferenceEntity(SchemaChangeType operation, DbElementType elementType)
        {
            Operation = operation;
            ElementType = elementType;
        }

        public ICompareElement Object { get; set; }
        public ICompareElement Element { get; set; }

        public DbElementType ElementType { get; set; }
        public SchemaChangeType Operation { get; set; }

        public CompareElementDiff Differences { get; set; }
        public string DiffText
        {
            get
            {
                // Differences is filled only on Change records, so other operations return empty
                // here instead of reading it.
                if (this.Operation != SchemaChangeType.Change)
                    return string.Empty;

                return this.Differences.OldValues + Environment.NewLine + Differences.NewValues;
            }
        }
    }
}
