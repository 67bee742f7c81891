using System.Diagnostics;

namespace SharedComponents.DataContainers.SqlContainers
{
    /// <summary>
    /// Constains infomration about one column that was found in SQL Script
    /// </summary>
    [DebuggerDisplay("{FullName}")]
    public class ColumnReference
    {
        /// <summary>
        /// DB Name
        /// </summary>
        public string Db { get; set; }

        /// <summary>
        /// Schema name
        /// </summary>
        public string Schema { get; set; }

        /// <summary>
        /// Table name
        /// </summary>
        public string Table { get; set; }

        /// <summary>
        /// Column alias
        /// </summary>
        public string Alias { get; set; }

        /// <summary>
        /// Column name
        /// </summary>
        public string Column { get; set; }

        /// <summary>
        /// Full name of column - select * from Db.Schema.Table Tbl
        /// </summary>
        public string FullName { get; set; }
    }
}
