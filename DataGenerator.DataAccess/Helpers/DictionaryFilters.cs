using System.Collections.Generic;
using SharedComponents.Common.Enums;

namespace DataGenerator.DataAccess.Helpers
{
    /// <summary>
    /// Filters of the dictionary list (by name, group and data types)
    /// </summary>
    public class DictionaryFilters
    {
        public string Name { get; set; }

        public string Group { get; set; }

        /// <summary>
        /// Starts empty rather than null, so callers can add types without a null check.
        /// </summary>
        public List<ColumnDataType> Types { get; set; } = new List<ColumnDataType>();

        /// <summary>
        /// The type filter matches no data type, so no dictionary can match
        /// </summary>
        public bool InvalidType { get; set; }
    }
}
