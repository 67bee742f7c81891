/*
 * A ValueEntity that also carries the comparison kind, used to build a WHERE condition.
 * BaseOperation.AddWhereConditions reads Where to pick the operator.
 */
using SharedComponents.Common.Enums;
using SharedComponents.DataContainers.Common;
using SharedComponents.WpfEntities;

namespace DataGenerator.Entities
{
    /// <inheritdoc />
    public class WhereEntity : ValueEntity
    {
        public WhereConstraint Where { get; set; }

        /// <summary>
        /// Copies the column and value of an existing ValueEntity and adds the constraint.
        /// </summary>
        public WhereEntity(WhereConstraint where, ValueEntity value)
            : this(where, value.Column, value.Value)
        {
        }

        public WhereEntity(WhereConstraint where, ColumnWpfEntity column, string value)
            : base(column, value)
        {
            Where = where;
        }
    }
}
