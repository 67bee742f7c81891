/*
 * Produces either a DELETE or a TRUNCATE TABLE statement for one table, chosen by UseTruncate.
 */
using SharedComponents.WpfEntities;
using System.Diagnostics;
using System.Text;

namespace DataGenerator.Operations
{
    [DebuggerDisplay("DELETE {Table.FullName}")]
    public class DeleteOperation : BaseOperation
    {
        public string DebuggerDisplay => UseTruncate ? "TRUNCATE " + Table.FullName : "DELETE " + Table.FullName;
        public bool UseTruncate { get; set; } = false;

        public DeleteOperation(TableWpfEntity table, bool useTruncate = false) : base(table)
        {
            UseTruncate = useTruncate;
        }

        public override StringBuilder AppendScript(StringBuilder sb)
        {
            // TRUNCATE cannot filter, so any Wheres are ignored on this path.
            if (UseTruncate)
            {
                sb.AppendLine("TRUNCATE TABLE " + Table.FullName +";");
                return sb;
            }

            // Without Wheres this deletes all rows, though as a DELETE rather than a TRUNCATE.
            sb.Append("DELETE FROM " + Table.FullName);
            AddWhereConditions(sb);
            sb.AppendLine(";");
            return sb;
        }
    }
}
