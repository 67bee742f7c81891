/*
 * Wraps a column with a comparison name that SuspectsGroup uses to gather columns under one shared
 * name.
 */
using SharedComponents.WpfEntities;
using System.Diagnostics;

namespace DataGenerator.Entities
{
    [DebuggerDisplay("{Column.FullName}")]
    public class SuspectedColumn
    {
        public ColumnWpfEntity Column { get; private set; }
        public string CompareName { get; set; }
        public SuspectedColumn(ColumnWpfEntity column)
        {
            Column = column;
        }
    }
}
