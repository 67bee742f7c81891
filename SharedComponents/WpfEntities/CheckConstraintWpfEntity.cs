using System.Collections.Generic;
using System.Diagnostics;

namespace SharedComponents.WpfEntities
{
    /// <summary>
    /// Check constraint of a table (counterpart of CheckConstraintEntity).
    /// </summary>
    [DebuggerDisplay("{Expression}")]
    public class CheckConstraintWpfEntity
    {
        /// <summary>
        /// Table owning the constraint.
        /// </summary>
        public TableWpfEntity Table { get; set; }
        /// <summary>
        /// Starts empty; lists the columns used by Expression.
        /// </summary>
        public List<ColumnWpfEntity> Columns { get; set; }
        public string Name { get; set; }
        public string Expression { get; set; }
        /// <summary>
        /// Null when the constraint has no group.
        /// </summary>
        public int? Group { get; set; }

        public CheckConstraintWpfEntity()
        {
            Columns = new List<ColumnWpfEntity>();
        }
    }
}
