using SharedComponents.Common.Logic;
using System.Collections.Generic;
using System.Linq;

namespace SharedComponents.DataContainers.Common
{
    /// <summary>
    /// All the places where one table is reached while walking the dependencies of a deleted table
    /// </summary>
    public class TableVariableGroup
    {
        /// <summary>
        /// Same table for every entry of both lists.
        /// </summary>
        public TableVariable Variable { get; set; }

        /// <summary>
        /// Filled from outside; starts empty.
        /// </summary>
        public List<DeleteDependantTable> ReferencingTables { get; set; } = new List<DeleteDependantTable>();

        /// <summary>
        /// Referencing tables whose foreign key is also their primary key
        /// </summary>
        public List<DeleteDependantTable> ReferencingTableFkIsAlsoPk { get; set; } = new List<DeleteDependantTable>();

        /// <summary>
        /// Lowest delete order of the group's tables: the group is deleted before any group with a higher order
        /// </summary>
        public int MinOrder => AllTables.Select(t => t.DeleteOrder).DefaultIfEmpty().Min();

        /// <summary>
        /// Each read returns a new list, so adding to it does not change the tables' operations.
        /// </summary>
        public List<SingleDependantOperation> DeleteOperations => AllTables.SelectMany(t => t.DeleteOperations).ToList();

        public List<SingleDependantOperation> UpdateOperations => AllTables.SelectMany(t => t.UpdateOperations).ToList();

        /// <summary>
        /// Both lists, ReferencingTables first.
        /// </summary>
        private IEnumerable<DeleteDependantTable> AllTables => ReferencingTables.Concat(ReferencingTableFkIsAlsoPk);
    }
}
