/*
 * Writes the text of one row insert for a table, using the ValueEntity list in the inherited
 * Columns. With UseFullScriptNotation the output reads prefix, column names, ") VALUES (", values,
 * then ");" and a newline. Otherwise no INSERT INTO prefix is written and the line ends with a
 * bare newline. In that case the column names and ") VALUES (" are added only when HasDefaultValue
 * is set. Names and values are formatted by the inherited AppendColumnName and AppendValue.
 */
using DataGenerator.Helpers;
using SharedComponents.DataContainers.Common;
using SharedComponents.WpfEntities;
using System.Diagnostics;
using System.Linq;
using System.Text;
using DataGenerator.Common.Helper;

namespace DataGenerator.Operations
{
    [DebuggerDisplay("INSERT {Table.FullName}")]
    public class InsertOperation : BaseOperation
    {
        public bool HasDefaultValue { get; set; }

        /// <summary>
        /// value.ToString() throws if value is null.
        /// </summary>
        public InsertOperation(TableWpfEntity table, ColumnWpfEntity column, object value)
            : this(table)
        {
            Columns.Add(new ValueEntity(column, value.ToString()));
        }

        public InsertOperation(TableWpfEntity table, ValueEntity value)
            : this(table)
        {
            Columns.Add(value);
        }

        public InsertOperation(TableWpfEntity table)
            : base(table)
        {
        }

        public StringBuilder AppendInsertIntoWithColumns(StringBuilder sb)
        {
            sb.Append(ScriptHelper.GetInsertIntoTableScriptPart(Table.FullName));
            return AppendColumns(sb);
        }

        public StringBuilder AppendColumns(StringBuilder sb)
        {
            foreach (ValueEntity valueEntity in Columns)
            {
                AppendColumnName(sb, valueEntity);

                // Puts ", " after every entry except the last, so a, b and c become "a, b, c".
                if (valueEntity != Columns.Last())
                {
                    sb.Append(", ");
                }
            }

            // Closes the column list and opens the value list. The opening parenthesis of the
            // column list is not written in this method.
            sb.Append(") VALUES (");

            return sb;
        }

        public override StringBuilder AppendScript(StringBuilder sb)
        {
            // With no columns nothing is appended, not even a newline.
            if (Columns.Count == 0)
            {
                return sb;
            }

            if (Settings.UseFullScriptNotation)
            {
                sb = AppendInsertIntoWithColumns(sb);
            }
            else if (HasDefaultValue)
            {
                // Short form with a default value: starts straight with the column names, so the
                // output is "a, b) VALUES (" followed by the values.
                sb = AppendColumns(sb);
            }

            foreach (ValueEntity valueEntity in Columns)
            {
                AppendValue(sb, valueEntity);

                if (valueEntity != Columns.Last())
                {
                    sb.Append(", ");
                }
            }

            // Full notation closes the values with ");". The short form ends with only a newline
            // and adds no closing parenthesis.
            if (Settings.UseFullScriptNotation)
            {
                sb.AppendLine(");");
            }
            else
            {
                sb.AppendLine();
            }

            return sb;
        }
    }
}
