using SharedComponents.WpfEntities;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace SharedComponents.DataContainers.Common
{
    /// <summary>
    /// Table taking part in a delete script, with the temporary table (#Alias) holding its keys
    /// </summary>
    [DebuggerDisplay("#{Alias} {Table.FullName} [{TableAlias}]")]
    public class TableVariable
    {
        /// <summary>
        /// table.Columns must be set; the key columns are read once here, so columns added later
        /// are not in PrimaryKeys.
        /// </summary>
        public TableVariable(TableWpfEntity table)
        {
            Table = table;
            PrimaryKeys = table.Columns.Values.Where(c => c.IsPrimaryKey).ToList();
        }

        public TableWpfEntity Table { get; set; }

        /// <summary>
        /// Name of the temporary table (M - main table, D - deleted, U - updated)
        /// </summary>
        public string Alias { get; set; }

        /// <summary>
        /// Alias of the table in the script
        /// </summary>
        public string TableAlias { get; set; }

        public TableVariableGroup Group { get; set; }

        /// <summary>
        /// Every IsPrimaryKey column, in Columns order; empty for a table without a key.
        /// </summary>
        public List<ColumnWpfEntity> PrimaryKeys { get; set; }

        /// <summary>
        /// Not set by the constructor; stays null until the group's script is built.
        /// </summary>
        public string FromWithJoinClauseForGroup { get; set; }
    }
}
