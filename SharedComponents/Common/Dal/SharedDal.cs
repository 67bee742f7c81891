using SharedComponents.DataContainers.Common;
using SharedComponents.WpfEntities;
using System;
using System.Data.SqlClient;

namespace SharedComponents.Common.Dal
{
    /// <summary>
    /// Data statistics of columns, used by the missing foreign key analyzer.
    /// </summary>
    public class SharedDal
    {
        private readonly string _connString;

        private readonly int _timeout;

        public SharedDal(string connectionString, int timeout)
        {
            _connString = connectionString;
            _timeout = timeout;
        }

        /// <summary>
        /// Counts nulls, distinct values and not null values of the column.
        /// </summary>
        public ColumnStatsDto GetColumnStats(ColumnWpfEntity column)
        {
            // Brackets let names with spaces or reserved words be used.
            var columnName = GetColumnName(column);
            // COUNT(column) skips nulls, so COUNT(*) minus it gives the nulls. COUNT(DISTINCT)
            // skips them too. For example, 10 rows with 3 nulls give 3 nulls and 7 values.
            var cmdText = $@"SELECT COUNT(*) - COUNT({columnName}) AS NumberOfNulls,
                                    COUNT(DISTINCT {columnName}) AS NumberOfUniqueValues,
                                    COUNT({columnName}) AS NumberOfValues
                             FROM {column.Table.FullName}";

            using (var conn = new SqlConnection(_connString))
            using (var cmd = GetSqlCommand(cmdText, conn))
            {
                conn.Open();
                using (var reader = cmd.ExecuteReader())
                {
                    // An aggregate without GROUP BY always returns exactly one row, even on an
                    // empty table, so Read is not checked.
                    reader.Read();
                    var stats = new ColumnStatsDto();
                    // COUNT returns int, hence GetInt32.
                    stats.NumberOfNulls = reader.GetInt32(reader.GetOrdinal("NumberOfNulls"));
                    stats.NumberOfUniqueValues = reader.GetInt32(reader.GetOrdinal("NumberOfUniqueValues"));
                    stats.NumberOfValues = reader.GetInt32(reader.GetOrdinal("NumberOfValues"));
                    return stats;
                }
            }
        }

        /// <summary>
        /// Counts distinct values of the foreign key column that are missing in the primary key column.
        /// </summary>
        public double GetColummNotCorrelatedCount(ColumnStats pkColumn, ColumnStats fkColumn)
        {
            var pkName = GetColumnName(pkColumn.Column);
            var fkName = GetColumnName(fkColumn.Column);
            // Null foreign key values are excluded, and each missing value counts once however
            // many rows hold it.
            var cmdText = $@"SELECT COUNT(DISTINCT A.{fkName})
                             FROM {fkColumn.Column.Table.FullName} AS A
                             WHERE A.{fkName} IS NOT NULL
                               AND NOT EXISTS (SELECT 1 FROM {pkColumn.Column.Table.FullName} AS B WHERE B.{pkName} = A.{fkName})";

            using (var conn = new SqlConnection(_connString))
            using (var cmd = GetSqlCommand(cmdText, conn))
            {
                conn.Open();
                return Convert.ToDouble(cmd.ExecuteScalar());
            }
        }

        private string GetColumnName(ColumnWpfEntity column)
        {
            return "[" + column.Name + "]";
        }

        private SqlCommand GetSqlCommand(string cmdText, SqlConnection connection)
        {
            // CommandTimeout is in seconds.
            return new SqlCommand(cmdText, connection) { CommandTimeout = _timeout };
        }
    }
}
