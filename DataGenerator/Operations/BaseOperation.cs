/*
 * Base for SQL data-changing statements on one table. A subclass writes its statement in
 * AppendScript. It uses the shared helpers to write bracketed column names and literal values and
 * to add a WHERE clause built from Wheres. GenerateScript runs AppendScript on a fresh builder and
 * returns the text. The static value helpers decide on quoting from the column's data type alone.
 */
using DataGenerator.Entities;
using SharedComponents.Common.Enums;
using SharedComponents.DataContainers.Common;
using SharedComponents.WpfEntities;
using System;
using System.Collections.Generic;
using System.Text;

namespace DataGenerator.Operations
{
    public abstract class BaseOperation
    {
        public TableWpfEntity Table { get; set; }
        public List<WhereEntity> Wheres { get; set; } = new List<WhereEntity>();
        public List<ValueEntity> Columns { get; set; } = new List<ValueEntity>();

        public BaseOperation(TableWpfEntity table)
        {
            Table = table;
        }

        /// <summary>
        /// Character, date/time, uniqueidentifier and xml types are written as quoted literals. All
        /// other types, such as numeric ones, are written bare.
        /// </summary>
        public static bool DoesTypeNeedQuotas(ColumnWpfEntity column)
        {
            switch (column.Type)
            {
                case ColumnDataType.Char:
                case ColumnDataType.Date:
                case ColumnDataType.DateTime:
                case ColumnDataType.DateTime2:
                case ColumnDataType.DateTimeOffset:
                case ColumnDataType.NChar:
                case ColumnDataType.NText:
                case ColumnDataType.NVarChar:
                case ColumnDataType.SmallDateTime:
                case ColumnDataType.Text:
                case ColumnDataType.Time:
                case ColumnDataType.VarChar:
                case ColumnDataType.UniqueIdentifier:
                case ColumnDataType.Xml:
                    return true;
                default: return false;
            }
        }


        public string GenerateScript()
        {
            return AppendScript(new StringBuilder()).ToString();
        }

        public abstract StringBuilder AppendScript(StringBuilder sb);


        /// <summary>
        /// Same quoting rules as AppendValue, but returned as a string. A null value goes through
        /// GetNullValueIfEmpty and becomes "NULL".
        /// </summary>
        public static string GetValue(ValueEntity column)
        {
            // we cannot just use value.ToString() = we need to figure out if it was originally string or something else
            if (column.Value != null)
            {
                var valueAsString = column.Value?.ToString();
                if (DoesTypeNeedQuotas(column.Column))
                {
                    // Embedded single quotes are doubled, so O'Brien becomes 'O''Brien'.
                    valueAsString = "'" + valueAsString.Replace("'", "''") + "'";
                }
                return valueAsString;
            }
            return GetNullValueIfEmpty(column);
        }
        /// <summary>
        /// Writes straight into the builder. A null value becomes the unquoted keyword NULL, so the
        /// column is set to SQL null rather than to a string.
        /// </summary>
        public static void AppendValue(StringBuilder sb, ValueEntity column)
        {
            if (column.Value != null)
            {
                if (DoesTypeNeedQuotas(column.Column))
                {
                    sb.Append("'");
                    sb.Append(column.Value.ToString().Replace("'", "''"));
                    sb.Append("'");
                } else
                {
                    sb.Append(column.Value);
                }
            } else
            {
                sb.Append("NULL");
            }
        }

        public static string GetNullValueIfEmpty(ValueEntity update)
        {
            if (update.Value == null)
            {
                return "NULL";
            }

            return update.Value.ToString();
        }

        protected void AppendColumnName(StringBuilder sb, ValueEntity column)
        {
            sb.Append("[");
            sb.Append(column.Column.Name);
            sb.Append("]");
        }
        /// <summary>
        /// With no conditions nothing is appended, so the statement affects every row. Conditions
        /// are joined with AND. For example, Id = 5 and Name = 'x' give " WHERE [Id] = 5 AND [Name]
        /// = 'x'".
        /// </summary>
        protected void AddWhereConditions(StringBuilder sb)
        {
            if (Wheres.Count == 0)
            {
                return;
            }

            sb.Append(" WHERE ");
            var isFirst = true;
            foreach (var item in Wheres)
            {
                if (!isFirst)
                {
                    sb.Append(" AND ");
                }
                isFirst = false;
                switch (item.Where)
                {
                    case WhereConstraint.Equals:
                        AppendWhereCondition(sb, item, "=");
                        break;
                    // Only Equals is handled. Any other WhereConstraint throws
                    // NotImplementedException partway through writing, leaving the builder partly
                    // filled.
                    default:
                        throw new NotImplementedException();

                }
            }
        }

        private void AppendWhereCondition(StringBuilder sb, ValueEntity value, string @operator)
        {
            AppendColumnName(sb, value);
            sb.Append(" ");
            sb.Append(@operator);
            sb.Append(" ");
            AppendValue(sb, value);
        }
    }
}
