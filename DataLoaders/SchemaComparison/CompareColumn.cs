/*
 * Describes one table column for schema comparison and reports the properties that differ from a
 * newer copy of the same column. GetDifferences hands each compared pair to SchemaComparer,
 * together with a label and the shared result object, and then returns that object.
 */
using DataLoaders.SchemaComparison;
using SharedComponents.Common.Enums;
using System;
using System.Diagnostics;

namespace DataLoaders.SchemaComparison
{
    [DebuggerDisplay("{" + nameof(Key) + "}")]
    public class CompareColumn : ICompareElement<CompareColumn>
    {
        public string ElementName { get { return Name; } }

        public string Key { get { return Name; } }

        public string Name { get; set; }

        public ColumnDataType Type { get; set; }

        public bool IsNullable { get; set; }

        public object DefaultValue { get; set; }

        public bool IsPrimaryKey { get; set; }

        public bool IsIdentity { get; set; }

        /// <summary>
        /// IdentityCurrent, IdentityStep and IdentitySeed are carried on the column, but
        /// GetDifferences passes none of them on, so they play no part in the returned diff.
        /// </summary>
        public long IdentityCurrent { get; set; }

        public Int32 IdentityStep { get; set; }

        public Int32 IdentitySeed { get; set; }

        public Int32 MaxLength { get; set; }

        public Int32 Precision { get; set; }

        public Int32 Scale { get; set; }

        /// <summary>
        /// Only a hash of the computed column's definition is kept, and it is compared through
        /// ComparePropertyHash rather than CompareProperty.
        /// </summary>
        public string ComputedColumnDefinitionHash { get; set; }

        public bool IsRowVersion { get; set; }

        public GeneratedAlwaysType GeneratedAlwaysType { get; set; }

        public CompareElementDiff GetDifferences(CompareColumn newItem)
        {
            var result = new CompareElementDiff();

            // Several flags use string literal labels (Nullable, PrimaryKey, Identity, RowVersion,
            // GeneratedAlways), so renaming a property does not change its label.
            SchemaComparer.CompareProperty(this, result, Type, newItem.Type, nameof(Type));
            SchemaComparer.CompareProperty(this, result, MaxLength, newItem.MaxLength, nameof(MaxLength));
            SchemaComparer.CompareProperty(this, result, IsNullable, newItem.IsNullable, "Nullable");
            SchemaComparer.CompareProperty(this, result, IsPrimaryKey, newItem.IsPrimaryKey, "PrimaryKey");
            SchemaComparer.CompareProperty(this, result, IsIdentity, newItem.IsIdentity, "Identity");
            SchemaComparer.CompareProperty(this, result, Precision, newItem.Precision, nameof(Precision));
            SchemaComparer.CompareProperty(this, result, Scale, newItem.Scale, nameof(Scale));
            // DefaultValue is typed as object, so how two defaults are judged equal is left to
            // CompareProperty.
            SchemaComparer.CompareProperty(this, result, DefaultValue, newItem.DefaultValue, "DefaultValue");
            SchemaComparer.CompareProperty(this, result, IsRowVersion, newItem.IsRowVersion, "RowVersion");
            SchemaComparer.CompareProperty(this, result, GeneratedAlwaysType, newItem.GeneratedAlwaysType, "GeneratedAlways");
            SchemaComparer.ComparePropertyHash(this, result, ComputedColumnDefinitionHash, newItem.ComputedColumnDefinitionHash, "ComputedColumnDefinition");

            return result;
        }
    }
}
