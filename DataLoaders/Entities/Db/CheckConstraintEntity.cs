/*
 * Describes one check constraint of a table: its name, expression text, the columns it covers and
 * an optional group number.
 */
using System.Collections.Generic;
using System.Diagnostics;

namespace DataLoaders.Entities.Db
{
    [DebuggerDisplay("{Expression}")]
    public class CheckConstraintEntity
    {
        public TableEntity Table { get; set; }
        public List<ColumnEntity> Columns { get; set; }
        public string Name { get; set; }
        public string Expression { get; set; }
        public int? Group { get; set; }

        public CheckConstraintEntity()
        {
            // Columns starts empty rather than null.
            Columns = new List<ColumnEntity>();
        }
    }
}
