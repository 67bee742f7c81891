using System.Collections.Generic;
using System.Diagnostics;

namespace SharedComponents.DataContainers.SqlContainers
{
    [DebuggerDisplay("{FullName}")]
    public class TableReference
    {
        #region Properties

        public string DisplayName
        {
            get
            {
                // An object missing from the current database shows its full name from the script,
                // keeping its database prefix.
                if (NotFoundInCurrentDb)
                    return FullName;

                return Schema + "." + Table;
            }
        }

        #endregion Properties

        #region Constructors

        /// <summary>
        /// Columns starts empty so callers can add without a null check, though the public setter
        /// can still replace it with null.
        /// </summary>
        public TableReference()
        {
            Columns = new List<ColumnReference>();
        }
        #endregion Constructors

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
        /// Columns that are related to tablr
        /// </summary>
        public List<ColumnReference> Columns { get; set; }

        /// <summary>
        /// Full name of table - select * from Db.Schema.Table Tbl
        /// </summary>
        public string FullName { get; set; }

        public bool NotFoundInCurrentDb { get; set; }
    }
}
