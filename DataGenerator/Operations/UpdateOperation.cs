/*
 * Produces an UPDATE for one table from the listed column assignments and the optional WHERE
 * conditions. When UseFullScriptNotation is off, only the SET list and the WHERE part are written,
 * ending in a newline, so the caller supplies the UPDATE prefix. With no assignments nothing is
 * written at all, WHERE part included.
 */
using SharedComponents.DataContainers.Common;
using SharedComponents.WpfEntities;
using System.Diagnostics;
using System.Linq;
using System.Text;

namespace DataGenerator.Operations
{
    [DebuggerDisplay("UPDATE {Table.FullName}")]
    public class UpdateOperation : BaseOperation
    {
        #region Properties
        public bool UseFullScriptNotation { get; set; }
        #endregion
        #region Constructors
        /// <summary>
        /// The value is stored as its string form. A null value stays null and is later written as
        /// NULL.
        /// </summary>
        public UpdateOperation(TableWpfEntity table, ColumnWpfEntity column, object value) : this(table)
        {
            Columns.Add(new ValueEntity(column, value?.ToString()));
        }
        public UpdateOperation(TableWpfEntity table, ValueEntity value) : this(table)
        {
            Columns.Add(value);
        }
        public UpdateOperation(TableWpfEntity table) : base(table)
        {
        }
        #endregion
        public override StringBuilder AppendScript(StringBuilder sb)
        {
            var count = Columns.Count;
            if (count == 0)
            {
                // nothing to append as no updates were added
                return sb;
            }

            if (UseFullScriptNotation)
            {
                sb.Append("UPDATE " + Table.FullName + " SET ");
            }

            foreach (var update in Columns)
            {
                AppendColumnName(sb, update);

                sb.Append(" = ");
                AppendValue(sb, update);

                // A comma is placed after every item except the one that compares equal to the
                // list's last item. For example, [A] = 1, [B] = 'x'.
                if (update != Columns.Last())
                {
                    sb.Append(", ");
                }
            }
            AddWhereConditions(sb);
            if (UseFullScriptNotation)
            {
                sb.AppendLine(";");
            }
            else
            {
                sb.AppendLine();
            }

            return sb;
        }
    }
}
