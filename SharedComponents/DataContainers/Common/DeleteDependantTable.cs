using SharedComponents.Common.Logic;
using SharedComponents.WpfEntities;
using System.Collections.Generic;
using System.Diagnostics;

namespace SharedComponents.DataContainers.Common
{
    /// <summary>
    /// Node of the tree of tables that must be deleted or updated before their parent is deleted
    /// </summary>
    [DebuggerDisplay("{TableVariable.Table.FullName} ({DeleteOrder})")]
    public class DeleteDependantTable
    {
        /// <summary>
        /// Parent, TableAsDependant and DeleteOrder stay unset here.
        /// </summary>
        public DeleteDependantTable(TableVariable tableVariable)
        {
            TableVariable = tableVariable;
        }

        public TableVariable TableVariable { get; set; }

        /// <summary>
        /// Null for the root, such as the main table created by BaseDeleteModel.
        /// </summary>
        public DeleteDependantTable Parent { get; set; }

        /// <summary>
        /// Starts empty; a leaf keeps an empty list, never null.
        /// </summary>
        public List<DeleteDependantTable> DependantTables { get; set; } = new List<DeleteDependantTable>();

        /// <summary>
        /// How the table depends on its parent
        /// </summary>
        public DependentTableWpfEntity TableAsDependant { get; set; }

        /// <summary>
        /// Order in which this node is handled; TableVariableGroup.MinOrder reads it.
        /// </summary>
        public int DeleteOrder { get; set; }

        public List<SingleDependantOperation> DeleteOperations { get; set; } = new List<SingleDependantOperation>();

        public List<SingleDependantOperation> UpdateOperations { get; set; } = new List<SingleDependantOperation>();
    }
}
