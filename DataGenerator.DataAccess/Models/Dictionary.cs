/*
 * A named list of values for one column data type, with entries in Values and a group label; Min
 * and Max stay strings whatever the type.
 */
using System.Diagnostics;
using SharedComponents.Common.Enums;

namespace DataGenerator.DataAccess.Models
{
    [DebuggerDisplay("Id:{Id}|{DataType}|{Group}")]
    public class Dictionary : NameDescdModel
    {
        public ColumnDataType DataType { get; set; }
        public virtual System.Collections.Generic.List<DictionaryValue> Values { get; set; }
        public string Group { get; set; }

        public string Min { get; set; }

        public string Max { get; set; }
    }
}
