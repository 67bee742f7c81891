using DataLoaders.Entities.Db;
using DataLoaders.Helpers;
using SharedComponents.Common.Enums;
using SharedComponents.Common.Helpers;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;

namespace DataLoaders.Sql
{
    /// <summary>
    /// Runs commands and reads data. Commands share one connection (one session) until the object is disposed,
    /// so session settings like SET IDENTITY_INSERT stay in force from one command to the next.
    /// </summary>
    public class ExecutionDal : IDisposable
    {
        /// <summary>
        /// Used for the shared session and for the separate connections opened by the read methods.
        /// </summary>
        private readonly string _connString;

        /// <summary>
        /// Opened on first use by GetOpenConnection and kept open until Dispose; null before that.
        /// </summary>
        private SqlConnection _connection;

        public ExecutionDal(string connectionString)
        {
            _connString = connectionString;
        }

        /// <summary>
        /// Runs on the shared connection, so SET options and #temp tables from one call are still
        /// in force for later calls on this object.
        /// </summary>
        public void ExecuteNoResultQuery(string query)
        {
            using (var command = GetSqlCommand(query, GetOpenConnection()))
            {
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// xp_cmdshell is an advanced option, so 'show advanced options' must be on before it can
        /// be set. sp_configure with RECONFIGURE changes the server-wide configuration, which stays
        /// in force after this object is disposed.
        /// </summary>
        public void EnableCmdShell()
        {
            ExecuteNoResultQuery(@"EXEC sp_configure 'show advanced options', 1; RECONFIGURE;
                                   EXEC sp_configure 'xp_cmdshell', 1; RECONFIGURE;");
        }

        /// <summary>
        /// Creates the directory (with its parents) on the SQL Server host.
        /// </summary>
        public void CreateDirectory(string path)
        {
            // The directory is created on the SQL Server host, not on the client machine.
            using (var command = GetSqlCommand("EXEC master.dbo.xp_create_subdir @path", GetOpenConnection()))
            {
                command.Parameters.AddWithValue("@path", path);
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Deletes the directory with its content on the SQL Server host (needs xp_cmdshell, see <see cref="EnableCmdShell"/>).
        /// </summary>
        public void DeleteDirectory(string path)
        {
            using (var command = GetSqlCommand("EXEC master.dbo.xp_cmdshell @command, no_output", GetOpenConnection()))
            {
                // The parameter carries the whole shell line, with the path in double quotes so
                // spaces survive. IF EXIST keeps a missing directory from raising an error, and /S
                // /Q removes the content without prompting.
                command.Parameters.AddWithValue("@command", $"IF EXIST \"{path}\" RMDIR /S /Q \"{path}\"");
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Values of the columns of a table or view, at most top rows (all when null).
        /// </summary>
        public List<PreviewRowData> GetQueryValues(string elementFullName, List<ColumnEntity> columns, int? top)
        {
            var rows = new List<PreviewRowData>();
            // A null top omits the clause; 0 yields TOP (0), which returns no rows.
            string topPart = top.HasValue ? $"TOP ({top.Value}) " : string.Empty;
            // Column names are bracket-quoted here, but elementFullName is inserted as given, so
            // it must already be quoted, e.g. [dbo].[T].
            string cmdText = $"SELECT {topPart}{string.Join(", ", columns.Select(c => QuoteName(c.Name)))} FROM {elementFullName}";

            // Opens its own connection, so reads neither use nor change the shared session.
            using (var connection = new SqlConnection(_connString))
            using (var command = GetSqlCommand(cmdText, connection))
            {
                connection.Open();
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var row = new PreviewRowData();
                        for (int i = 0; i < columns.Count; i++)
                        {
                            // The SELECT list follows the order of columns, so reader index i
                            // matches columns[i]. A NULL cell has a null value and IsNullValue
                            // set.
                            row.Cells.Add(new PreviewCellData(columns[i].Name, GetStringValue(reader.GetValue(i))) { IsNullValue = reader.IsDBNull(i) });
                        }
                        rows.Add(row);
                    }
                }
            }

            return rows;
        }

        /// <summary>
        /// Existing values of a column: numberOfRows values after skipRows, distinct, every n-th record of the table
        /// or in random order (shuffled with rand).
        /// </summary>
        public List<string> GetColumnData(Random rand, ColumnEntity column, SelectorType selector, int numberOfRows, int skipRows)
        {
            string name = QuoteName(column.Name);
            string table = column.Table.FullName;
            string cmdText;
            switch (selector)
            {
                case SelectorType.DISTINCT:
                    // NULLs are excluded. The ORDER BY gives OFFSET paging a stable order, so
                    // skipRows pages do not overlap.
                    cmdText = $@"SELECT DISTINCT {name} FROM {table} WHERE {name} IS NOT NULL
                                 ORDER BY {name} OFFSET @skip ROWS FETCH NEXT @count ROWS ONLY";
                    break;
                case SelectorType.EveryNthRecord:
                    // The step is NumberOfRows / @count in integer division, at least 1. For
                    // example, 1000 rows and @count 30 give a step of 33, which picks rows 1, 34,
                    // 67 and so on; TOP keeps the first 30. With 20 rows the step is 1 and all 20
                    // rows are returned. skipRows is not used here, and ROW_NUMBER has no defined
                    // order.
                    cmdText = $@"SELECT TOP (@count) {name} FROM
                                 (SELECT {name}, ROW_NUMBER() OVER (ORDER BY (SELECT NULL)) AS RowNumber, COUNT(*) OVER () AS NumberOfRows FROM {table}) AS x
                                 WHERE (RowNumber - 1) % CASE WHEN NumberOfRows / @count > 1 THEN NumberOfRows / @count ELSE 1 END = 0
                                 ORDER BY RowNumber";
                    break;
                default:
                    // Also used for Random: a page in no defined order, which is shuffled on the
                    // client afterwards.
                    cmdText = $"SELECT {name} FROM {table} ORDER BY (SELECT NULL) OFFSET @skip ROWS FETCH NEXT @count ROWS ONLY";
                    break;
            }

            var values = new List<string>(numberOfRows);
            using (var connection = new SqlConnection(_connString))
            using (var command = GetSqlCommand(cmdText, connection))
            {
                // @skip is passed for every selector, but the EveryNthRecord query does not
                // reference it.
                command.Parameters.AddWithValue("@skip", skipRows);
                command.Parameters.AddWithValue("@count", numberOfRows);
                connection.Open();
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        values.Add(GetStringValue(reader.GetValue(0)));
                    }
                }
            }

            if (selector == SelectorType.Random)
            {
                // Shuffles only the fetched page, using one random sort key per value.
                return values.OrderBy(x => rand.Next()).ToList();
            }

            return values;
        }

        public void Dispose()
        {
            // Disposes only the shared connection; the read methods close their own.
            _connection?.Dispose();
        }

        private SqlConnection GetOpenConnection()
        {
            if (_connection == null)
            {
                _connection = new SqlConnection(_connString);
                _connection.Open();
            }

            return _connection;
        }

        private SqlCommand GetSqlCommand(string cmdText, SqlConnection connection)
        {
            // Every command uses the common DataLoader.Timeout.
            return new SqlCommand(cmdText, connection) { CommandTimeout = DataLoader.Timeout };
        }

        private static string QuoteName(string name)
        {
            // Doubles ']' as T-SQL identifier quoting requires, e.g. a]b becomes [a]]b].
            return "[" + name.Replace("]", "]]") + "]";
        }

        private static string GetStringValue(object value)
        {
            // DB NULL maps to null; callers read IsDBNull for the flag.
            if (value == DBNull.Value)
            {
                return null;
            }

            if (value is byte[] bytes)
            {
                return CommonHelper.ByteArrayToHexViaLookup32(bytes);
            }

            if (value is bool bit)
            {
                return bit ? "1" : "0";
            }

            if (value is DateTime date)
            {
                // yyyyMMdd is the unseparated form SQL Server reads regardless of language
                // settings. The F specifiers drop trailing zero digits, e.g. 14:05:09.5; with no
                // fraction the '.' is dropped as well.
                return date.ToString("yyyyMMdd HH:mm:ss.FFFFFFF", CultureInfo.InvariantCulture);
            }

            if (value is DateTimeOffset dateWithOffset)
            {
                return dateWithOffset.ToString("yyyyMMdd HH:mm:ss.FFFFFFF zzz", CultureInfo.InvariantCulture);
            }

            // Invariant culture keeps '.' as the decimal separator whatever the machine culture.
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }
}
