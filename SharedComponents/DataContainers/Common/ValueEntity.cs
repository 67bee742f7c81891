using SharedComponents.WpfEntities;
using System.Diagnostics;

namespace SharedComponents.DataContainers.Common
{
    /// <summary>
    /// Value of a column used in a script operation
    /// </summary>
    [DebuggerDisplay("{Column.Name}|Value:{Value}")]
    public class ValueEntity
    {
        /// <summary>
        /// The value is kept as script text, not as a typed value.
        /// </summary>
        public ValueEntity(ColumnWpfEntity column, string value)
        {
            Column = column;
            Value = value;
        }

        public ColumnWpfEntity Column { get; set; }

        /// <summary>
        /// Held as a string, whatever the column type.
        /// </summary>
        public string Value { get; set; }
    }
}
