/*
 * Describes one foreign key between a column pair of two tables, with its relationship type,
 * optional group, cascade setting, view flag and a link to a proposed key.
 */
using SharedComponents.WpfEntities.Base;
using SharedComponents.Common.Enums;
using DataGenerator.Entities;

namespace SharedComponents.WpfEntities
{
    /// <summary>
    /// The debugger shows the end-two table and column first, then the end-one table and column.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("{EndTwoTable.Name}.{EndTwoColumn.Name} - {EndOneTable.Name}.{EndOneColumn.Name}")]
    public class ForeignKeyWpfEntity : BaseWpfEntity
    {
        public ForeignKeyWpfEntity() : base()
        {            
        }

        public ColumnWpfEntity EndOneColumn { get; set; }

        public ColumnWpfEntity EndTwoColumn { get; set; }

        public ForeignKeyType Relationship { get; set; }

        public TableWpfEntity EndOneTable { get; set; }

        public TableWpfEntity EndTwoTable { get; set; }

        public string Name { get; set; }

        public int? Group { get; set; }

        public bool CascadeDelete { get; set; }

        public ProposedForeignKey ProposedFk { get; set; }

        public bool IsViewFk { get; set; }
    }
}
