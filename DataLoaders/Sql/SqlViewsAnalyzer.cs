/*
 * Finds which tables and columns a view reads by asking SQL Server for the plan of SELECT * FROM
 * the view with SET SHOWPLAN_ALL ON, so the query is described rather than run. Each plan row's
 * Argument text is split into OBJECT, SEEK and WHERE parts, and rows whose OBJECT names at least a
 * database, schema and table become table entries. Columns come from the row's DefinedValues and
 * from the SEEK and WHERE text; they are lowercased, deduplicated and stripped of generated
 * internal names. Entries for the same table are merged, and GetTables returns them keyed by
 * FullNameWithoutDb, or returns an empty dictionary after logging any exception.
 */
using DataLoaders.Entities.Db;
using DataLoaders.Helpers;
using SharedComponents.Common.Enums;
using SharedComponents.Common.Logging;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace DataLoaders.Sql
{
    public class SqlViewsAnalyzer
    {
        /// <summary>
        /// These are prefixes of names the server generates in plans; a column is dropped only when
        /// one of them is followed by a number above 999.
        /// </summary>
        private const string UNIQ_COLUMN = "uniq";
        private const string ISBASEROW_COLUMN = "isbaserow";
        private const string BMK_COLUMN = "bmk";
        private const string AS_ALIAS_PATTERN = "AS ";

        private string _viewToAnalyze;
        private readonly string _connString;

        public SqlViewsAnalyzer(string viewFullName, string connectionString)
        {
            _connString = connectionString;
            _viewToAnalyze = viewFullName;
        }

        public Dictionary<string, ViewTableEntity> GetTables()
        {
            try
            {
                string viewQuery = "SELECT * FROM " + _viewToAnalyze;
                var tablesInQuery = GetAllTablesUsedInQuery(viewQuery);

                GetAllColumnsUsedInQuery(tablesInQuery);

                var mergedTablesUsedMoreThanOnce = MergeTablesUsedMoreThanOnce(tablesInQuery);

                // ToDictionary throws if two tables share a FullNameWithoutDb, and the catch below
                // then returns an empty dictionary for the whole view.
                return mergedTablesUsedMoreThanOnce.ToDictionary(k => k.FullNameWithoutDb, v => v);
            }
            catch (Exception exc)
            {
                Logger.Exception(exc, TelemetryGroup.SchemaComparer);
                return new Dictionary<string, ViewTableEntity>();
            }
        }

        private void GetAllColumnsUsedInQuery(List<ViewTableEntity> allTablesInQuery)
        {
            foreach (var tableUsedInView in allTablesInQuery)
            {
                // Columns is assigned from DefinedValues first because the SEEK and WHERE passes
                // below add to this same list.
                tableUsedInView.Columns = GetTableColumnsFromDefinedValues(tableUsedInView.DefinedValues);

                AddTableColumnsFromPartOfArgument(tableUsedInView, tableUsedInView.ArgSeek);
                AddTableColumnsFromPartOfArgument(tableUsedInView, tableUsedInView.ArgWhere);
            }
        }

        private void AddTableColumnsFromPartOfArgument(ViewTableEntity table, string argPart)
        {
            if (string.IsNullOrEmpty(argPart))
            {
                return;
            }

            while (true)
            {
                // ArgSeek and ArgWhere were uppercased, so the full name is uppercased to match.
                // The column name is taken to start two characters after the full name and to end
                // at the next ']'; for example, with full name F, the text F.[ID] gives ID.
                int indexOfTable = argPart.IndexOf(table.FullName.ToUpper());
                if (indexOfTable < 0)
                {
                    break;
                }

                int indexOfColumnEnd = argPart.IndexOf(']', indexOfTable + table.FullName.Length);
                int startIndexOfColumnName = indexOfTable + table.FullName.Length + 2;
                string columnName = argPart.Substring(startIndexOfColumnName, indexOfColumnEnd - startIndexOfColumnName);
                AddColumnIfNotAlreadyAdded(table.Columns, columnName);
                // Cutting the text at the ']' makes the next IndexOf find the following
                // occurrence; the loop ends when none is left.
                argPart = argPart.Substring(indexOfColumnEnd);
            }
        }

        private List<ViewTableEntity> MergeTablesUsedMoreThanOnce(List<ViewTableEntity> allTablesInQuery)
        {
            // Keys ignore case, so entries whose FullName differs only in case count as one table.
            // The first entry is kept and gains any columns it lacks from later entries, compared
            // without case.
            Dictionary<string, ViewTableEntity> mergedTables = new Dictionary<string, ViewTableEntity>(StringComparer.OrdinalIgnoreCase);

            foreach (var table in allTablesInQuery)
            {
                if (mergedTables.ContainsKey(table.FullName))
                {
                    foreach (var column in table.Columns)
                    {
                        if (mergedTables[table.FullName].Columns.Select(c => c.ToLower()).Contains(column.ToLower()))
                        {
                            continue;
                        }

                        mergedTables[table.FullName].Columns.Add(column);
                    }
                }
                else
                {
                    mergedTables.Add(table.FullName, table);
                }
            }

            return mergedTables.Values.ToList();
        }

        private List<ViewTableEntity> GetAllTablesUsedInQuery(string queryText)
        {
            List<ViewTableEntity> result = new List<ViewTableEntity>();

            try
            {
                using (SqlConnection srcConnection = new SqlConnection(_connString))
                {
                    srcConnection.Open();
                    using (SqlCommand cmd = srcConnection.CreateCommand())
                    {
                        // SHOWPLAN_ALL is set by its own command on the same connection before the
                        // query, so the server returns plan rows for the query instead of its
                        // results.
                        cmd.CommandTimeout = DataLoader.Timeout;
                        cmd.CommandText = "SET SHOWPLAN_ALL ON";
                        cmd.ExecuteNonQuery();

                        cmd.CommandText = queryText;
                        DataTable dt = new DataTable();
                        // Each plan row that yields a table entry is added. A table read in
                        // several plan steps appears several times here and is merged later.
                        dt.Load(cmd.ExecuteReader());

                        foreach (DataRow row in dt.Rows)
                        {
                            var table = GetTableUsedInView(row);
                            if (table != null)
                            {
                                result.Add(table);
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {

                // Errors are rethrown unchanged and handled in GetTables.
                throw;
            }

            return result;
        }

        private List<string> GetTableColumnsFromDefinedValues(string definedValues)
        {
            List<string> columns = new List<string>();

            if (string.IsNullOrEmpty(definedValues))
            {
                return columns;
            }

            // Example: "[Db].[dbo].[T].[Id], [Db].[dbo].[T].[Name]" splits into two values, and
            // their last dotted parts give id and name; an empty input yields an empty list.
            string[] values = definedValues.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string value in values)
            {
                string[] parts = value.Split(new string[] { "." }, StringSplitOptions.RemoveEmptyEntries);
                string columnName = parts[parts.Length - 1].Trim().TrimStart('[').TrimEnd(']');
                AddColumnIfNotAlreadyAdded(columns, columnName);
            }

            return columns;
        }

        private void AddColumnIfNotAlreadyAdded(List<string> columns, string columnName)
        {
            // Names are lowercased before the checks, so the internal-name prefixes match and
            // duplicates that differ only in case are dropped.
            columnName = columnName.ToLower();

            if (IsInternalSqlServerName(columnName))
            {
                return;
            }

            if (columns.Contains(columnName))
            {
                return;
            }

            columns.Add(columnName);
        }

        private bool IsInternalSqlServerName(string columnName)
        {
            if (CheckInternalSqlServerName(columnName, BMK_COLUMN))
            {
                return true;
            }

            if (CheckInternalSqlServerName(columnName, ISBASEROW_COLUMN))
            {
                return true;
            }

            if (CheckInternalSqlServerName(columnName, UNIQ_COLUMN))
            {
                return true;
            }

            return false;
        }

        private bool CheckInternalSqlServerName(string columnName, string pattern)
        {
            if (!columnName.StartsWith(pattern))
            {
                return false;
            }

            // Example: bmk1002 is internal; bmk12 is not, because 12 is not above 999; uniqid is
            // not, because id is not a number.
            return int.TryParse(columnName.Substring(pattern.Length), out int index) && index > 999;
        }

        private ViewTableEntity GetTableUsedInView(DataRow row)
        {
            string argument = row["Argument"].ToString();

            // A row yields no table when it has no Argument text, no non-empty OBJECT part or
            // fewer than three name parts.
            if (string.IsNullOrEmpty(argument))
            {
                return null;
            }

            var argumnetsByParts = GetArgumentsByParts(argument);

            if (!argumnetsByParts.ContainsKey(ArgumentKeyword.OBJECT) || string.IsNullOrEmpty(argumnetsByParts[ArgumentKeyword.OBJECT]))
            {
                return null;
            }

            // Example: the OBJECT [Db].[dbo].[T] AS [t] loses its '[' and '.' characters to give
            // Db]dbo]T] AS t], which splits on ']' into Db, dbo, T, " AS t" and an empty part.
            string[] tableParts = argumnetsByParts[ArgumentKeyword.OBJECT].Replace("[", string.Empty).Replace(".", string.Empty).Split(new char[] { ']' });
            if (tableParts.Length < 3)
            {
                return null;
            }

            ViewTableEntity table = new ViewTableEntity();
            table.DefinedValues = row["DefinedValues"].ToString();

            if (argumnetsByParts.ContainsKey(ArgumentKeyword.SEEK))
            {
                // SEEK and WHERE text is uppercased so that the name search in
                // AddTableColumnsFromPartOfArgument ignores case.
                table.ArgSeek = argumnetsByParts[ArgumentKeyword.SEEK].ToUpper();
            }

            if (argumnetsByParts.ContainsKey(ArgumentKeyword.WHERE))
            {
                table.ArgWhere = argumnetsByParts[ArgumentKeyword.WHERE].ToUpper();
            }

            table.DataBase = tableParts[0];
            table.Schema = tableParts[1];
            table.Table = tableParts[2];

            // Parts after the first three are trimmed and checked for an AS prefix; in the example
            // above, " AS t" sets Alias to t.
            for (int i = 3; i < tableParts.Length; i++)
            {
                if (tableParts[i].Trim().StartsWith(AS_ALIAS_PATTERN))
                {
                    table.Alias = tableParts[i].Trim().Substring(AS_ALIAS_PATTERN.Length);
                }
            }

            return table;
        }

        private Dictionary<ArgumentKeyword, string> GetArgumentsByParts(string argument)
        {
            Dictionary<ArgumentKeyword, string> arguments = new Dictionary<ArgumentKeyword, string>();

            // Splitting on "), " drops the closing parenthesis of every part except the last, so
            // it is added back below.
            string[] parts = argument.Split(new string[] { "), " }, StringSplitOptions.RemoveEmptyEntries);

            if (parts == null || parts.Length == 0)
            {
                return arguments;
            }

            for (int i = 0; i < parts.Length; i++)
            {
                parts[i] = parts[i].Trim();
                if (i < parts.Length - 1)
                {
                    parts[i] = parts[i] + ")";
                }
            }


            foreach (string part in parts)
            {
                // Every keyword is searched in every part. A keyword found in two parts makes
                // Dictionary.Add throw, which GetTables turns into an empty result.
                AddArgumentPart(arguments, part, ArgumentKeyword.OBJECT);
                AddArgumentPart(arguments, part, ArgumentKeyword.SEEK);
                AddArgumentPart(arguments, part, ArgumentKeyword.WHERE);
            }

            return arguments;
        }

        private void AddArgumentPart(Dictionary<ArgumentKeyword, string> args, string part, ArgumentKeyword keyword)
        {
            // The marker is the keyword's string form followed by ":(".
            string objectParamStart = $"{keyword}:(";

            int objectIndex = part.IndexOf(objectParamStart);
            if (objectIndex < 0)
            {
                return;
            }

            int indexOfTxtStart = objectIndex + objectParamStart.Length;
            string txt = part.Substring(indexOfTxtStart, part.Length - indexOfTxtStart);

            // The text runs to the end of the part minus one closing parenthesis that belongs to
            // the marker; for example, WHERE:([b]>(1)) yields [b]>(1).
            if (part.Last() == ')')
            {
                txt = txt.Remove(txt.Length - 1, 1);
            }

            args.Add(keyword, txt);
        }
    }
}
