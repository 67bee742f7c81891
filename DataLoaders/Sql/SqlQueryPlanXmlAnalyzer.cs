/*
 * Extracts the tables and columns a query plan refers to by scanning its XML text character by
 * character instead of loading the whole document. GetTables scans the entire plan, while
 * GetStatements opens a statement at each StmtSimple tag and collects references up to that
 * statement's closing tag. Both paths run GetColumns, which jumps over OutputList and
 * ParameterList sections, parses each ColumnReference tag on its own with XElement and keeps only
 * those carrying a Database attribute. The columns are then grouped per database, schema and
 * table. The scan position is passed by reference so callers resume where GetColumns stopped.
 */
using SharedComponents.Common.Helpers;
using SharedComponents.DataContainers.SqlContainers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace DataLoaders.Sql
{
    public class SqlQueryPlanXmlAnalyzer
    {
        private const string OUTPUT_LIST_TAG = "<OutputList>";
        private const string OUTPUT_LIST_CLOSING_TAG = "</OutputList>";
        /// <summary>
        /// Tags are matched by text prefix, so names without a closing bracket also match tags that
        /// carry attributes.
        /// </summary>
        private const string COLUMN_REFERENCE_TAG = "<ColumnReference";
        private const string COLUMN_REFERENCE_CLOSING_TAG = "/>";
        private const string STMT_SIMPLE_TAG = "<StmtSimple";
        private const string STMT_SIMPLE_CLOSING_TAG = "</StmtSimple>";
        private const string STATEMENT_TYPE_ATTRIBUTE = "StatementType";
        private const string PARAMETER_LIST_TAG = "<ParameterList>";
        private const string PARAMETER_LIST_CLOSING_TAG = "</ParameterList>";

        private string _plan;

        public SqlQueryPlanXmlAnalyzer(string plan)
        {
            _plan = plan;
        }

        public Dictionary<string, TableReference> GetTables()
        {
            int i = 0;
            return GetTables(ref i, false);
        }

        public List<StatementReference> GetStatements()
        {
            List<StatementReference> result = new List<StatementReference>();

            StatementReference stmt = null;

            for (int i = 0; i < _plan.Length; i++)
            {
                if (_plan[i] == '<')
                {
                    // A new statement first stores any pending one, then reads its type from the
                    // next StatementType attribute.
                    if (CommonHelper.IsMatchingTag(_plan, i, STMT_SIMPLE_TAG))
                    {
                        if (stmt != null)
                        {
                            result.Add(stmt);
                        }

                        i = i + STMT_SIMPLE_TAG.Length;
                        stmt = new StatementReference();
                        stmt.Type = GetAttribute(i, STATEMENT_TYPE_ATTRIBUTE);
                        i = i + STATEMENT_TYPE_ATTRIBUTE.Length + stmt.Type.Length;
                    }
                    else
                    {
                        if (stmt == null)
                        {
                            continue;
                        }

                        // When GetTables finds </StmtSimple>, it leaves i just past it; i--
                        // offsets the loop's i++ so that character is examined next.
                        stmt.Tables = GetTables(ref i, true).Values.ToList();
                        i--;

                        result.Add(stmt);
                        stmt = null;
                    }
                }
            }

            return result;
        }

        private string GetAttribute(int startIndex, string attribute)
        {
            // The search text is StatementType=" with a leading space. The value runs to the next
            // double quote, and the search is not limited to the current tag.
            attribute = " " + attribute + "=\"";

            int attributeValueIndex = _plan.IndexOf(attribute, startIndex) + attribute.Length;
            int end = _plan.IndexOf('"', attributeValueIndex);

            return _plan.Substring(attributeValueIndex, end - attributeValueIndex);
        }

        private Dictionary<string, TableReference> GetTables(ref int startIndex, bool breakOnStatementEnd)
        {
            Dictionary<string, TableReference> tables = new Dictionary<string, TableReference>();

            // Columns are keyed by schema, table and column without the database, while tables
            // below are keyed with it. References that differ only in Database therefore collapse
            // to the first column seen.
            Dictionary<string, ColumnReference> columns = GetColumns(ref startIndex, breakOnStatementEnd);

            foreach (var column in columns.Values)
            {
                TableReference table = new TableReference();
                table.Db = column.Db;
                table.Schema = column.Schema;
                table.Table = column.Table;
                // Example: columns A and B of Db.dbo.T produce one entry keyed Db.dbo.T holding
                // both columns; the first column seen creates the entry.
                table.FullName = table.Db + "." + table.Schema + "." + table.Table;

                if (tables.ContainsKey(table.FullName))
                {
                    tables[table.FullName].Columns.Add(column);
                }
                else
                {
                    table.Columns.Add(column);
                    tables.Add(table.FullName, table);
                }
            }

            return tables;
        }

        private Dictionary<string, ColumnReference> GetColumns(ref int i, bool breakOnStatementEnd)
        {
            Dictionary<string, ColumnReference> columns = new Dictionary<string, ColumnReference>();

            while (i < _plan.Length)
            {
                if (_plan[i] == '<')
                {
                    // Only GetStatements passes true, which lets a statement's closing tag end the
                    // scan.
                    if (breakOnStatementEnd && CommonHelper.IsMatchingTag(_plan, i, STMT_SIMPLE_CLOSING_TAG))
                    {
                        i = i + STMT_SIMPLE_CLOSING_TAG.Length;
                        break;
                    }
                    else if (CommonHelper.IsMatchingTag(_plan, i, OUTPUT_LIST_TAG))
                    {
                        // Output and parameter lists are jumped over so that column references
                        // inside them are not counted; the first matching closing tag ends the
                        // jump.
                        i = FindClosingTagIndex(i, OUTPUT_LIST_CLOSING_TAG);
                    }
                    else if (CommonHelper.IsMatchingTag(_plan, i, PARAMETER_LIST_TAG))
                    {
                        i = FindClosingTagIndex(i, PARAMETER_LIST_CLOSING_TAG);
                    }
                    else if (CommonHelper.IsMatchingTag(_plan, i, COLUMN_REFERENCE_TAG))
                    {
                        string section = GetColumnReferenceTag(i).Trim();
                        var column = CreateColumnReference(section);

                        if (column == null)
                        {
                            i = i + section.Length;
                        }
                        else if (!columns.ContainsKey(column.FullName))
                        {
                            columns.Add(column.FullName, column);
                        }
                    }
                }
                i++;
            }

            return columns;
        }

        private ColumnReference CreateColumnReference(string section)
        {
            // Trailing '>' and '/' are stripped and "/>" appended, so both a self-closing tag and
            // an opening one parse as a single empty element; for example, <ColumnReference
            // Column="X"> becomes <ColumnReference Column="X"/>.
            XElement tag = XElement.Parse(section.TrimEnd('>', '/') + "/>");
            if (tag.Attribute("Database") == null)
            {
                return null;
            }

            var column = new ColumnReference();
            // Casting an absent attribute to string gives null, which the FullName concatenation
            // turns into an empty segment.
            column.Db = (string)tag.Attribute("Database");
            column.Schema = (string)tag.Attribute("Schema");
            column.Table = (string)tag.Attribute("Table");
            column.Alias = (string)tag.Attribute("Alias");
            column.Column = (string)tag.Attribute("Column");

            column.FullName = column.Schema + "." + column.Table + "." + column.Column;

            return column;
        }

        private string GetColumnReferenceTag(int startIndex)
        {
            int end = _plan.IndexOf('>', startIndex) + 1;
            return _plan.Substring(startIndex, end - startIndex);
        }

        private int FindClosingTagIndex(int startIndex, string closingTag)
        {
            // The search starts one closing-tag length past the opening tag's start and returns
            // the index just after the first closing tag found; if there is none,
            // NotSupportedException is thrown.
            startIndex = startIndex + closingTag.Length;
            for (int i = startIndex; i < _plan.Length; i++)
            {
                if (_plan[i] == '<' && CommonHelper.IsMatchingTag(_plan, i, closingTag))
                {
                    return i + closingTag.Length;
                }
            }

            throw new NotSupportedException();
        }
    }
}
