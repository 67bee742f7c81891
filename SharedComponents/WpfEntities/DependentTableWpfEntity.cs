/*
 * Describes a table or view that depends on another through the listed columns, foreign keys and
 * joins. The two-argument constructor chains through the table-only one to the empty one. The name
 * and key come from Table and fall back to View.
 */
using System.Linq;
using System.Collections.Generic;
using SharedComponents.Common.Enums;
using DataGenerator.Resources.Languages;
using SharedComponents.WpfEntities.Base;

namespace SharedComponents.WpfEntities
{
    [System.Diagnostics.DebuggerDisplay("{Table.FullName}")]
    public class DependentTableWpfEntity : BaseWpfEntity
    {
        public DependentTableWpfEntity()
        {           
        } 

        public DependentTableWpfEntity(TableWpfEntity table, List<ColumnWpfEntity> columns) : this(table)
        {
            DependentColumns = columns;
        }

        public DependentTableWpfEntity(TableWpfEntity table) : this()
        {
            Table = table;
        }

        public TableWpfEntity Table { get; set; }        

        public List<ColumnWpfEntity> DependentColumns { get; set; } = new List<ColumnWpfEntity>();

        public List<JoinEntity> Joins { get; set; } = new List<JoinEntity>();

        public List<ForeignKeyWpfEntity> AllFks { get; set; } = new List<ForeignKeyWpfEntity>();

        /// <summary>
        /// True only when every dependent column has IsNullable equal to true. With no columns it
        /// is also true, because All over an empty list returns true.
        /// </summary>
        public bool IsNullableRelation => DependentColumns.All(x => x.IsNullable == true);

        public ViewWpfEntity View { get; set; }
                      
        public string FullDbKey => Table != null ? Table.FullDbKey : View?.FullDbKey;

        public string FullName => Table != null ? Table.FullName : View?.FullName;
    }
}
