using System.Collections.Generic;
using System.Diagnostics;

namespace SharedComponents.DataContainers.SqlContainers
{
    /// <summary>
    /// Constains infomration about one select statement that was found in SQL Script
    /// </summary>
    [DebuggerDisplay("{DebuggerDisplay}")]
    public class StatementReference
    {
        /// <summary>
        /// Text for debug
        /// </summary>
        public string DebuggerDisplay => $"Statement: {Type}, Tables: {Tables?.Count ?? 0}";

        /// <summary>
        /// Type of statement
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// List of tables found in the statment
        /// </summary>
        public List<TableReference> Tables { get; set; }
    }
}
