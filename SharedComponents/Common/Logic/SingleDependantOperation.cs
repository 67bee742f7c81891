using SharedComponents.DataContainers.Common;
using SharedComponents.WpfEntities;
using System.Collections.Generic;

namespace SharedComponents.Common.Logic
{
    /// <summary>
    /// Delete of the rows, or update to NULL of the foreign keys, that point through one join to the deleted rows
    /// </summary>
    public class SingleDependantOperation
    {
        /// <summary>
        /// Group holds the table reached; Fks are the keys joined through; IsDelete true deletes
        /// the rows, false sets those keys to NULL.
        /// </summary>
        public SingleDependantOperation(TableVariableGroup group, List<ForeignKeyWpfEntity> fks, bool isDelete)
        {
            Group = group;
            Fks = fks;
            IsDelete = isDelete;
        }

        public TableVariableGroup Group { get; set; }

        public List<ForeignKeyWpfEntity> Fks { get; set; }

        public bool IsDelete { get; set; }

        /// <summary>
        /// Not set by the constructor, so it stays null until assigned.
        /// </summary>
        public string FromWithJoinClause { get; set; }
    }
}
