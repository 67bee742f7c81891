/*
 * Builds SQL Server command text as plain strings for maintenance and analysis. This covers
 * identity reseeding and identity insert, index disable, rebuild and create, foreign-key creation,
 * dropping programmable objects, preview and orphan-row queries, trigger toggling, and database
 * backup. The methods keep no state and execute nothing. Table and column names are inserted as
 * given, so callers must pass names already bracketed or escaped where needed.
 */
using SharedComponents.Common.Helpers;
using SharedComponents.WpfEntities;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace DataLoaders.Sql
{
    public class SqlCommandsGenerator
    {
        /// <summary>
        /// For full name X and reseed 10, this gives DBCC CHECKIDENT ('X', reseed, 10);.
        /// </summary>
        public string GetReseedCommand(TableWpfEntity table, int? reseed)
        {
            return String.Format("DBCC CHECKIDENT ('{0}', reseed, {1});", table.FullName, reseed);
        }
        #region Indexes

        public string GetCorrelationDifferencesScript(ColumnWpfEntity col1, ColumnWpfEntity col2, int? topCount = null)
        {
            return GetCorrelationDifferencesScript(col1.Table.FullName, col1.Name, col2.Table.FullName, col2.Name, topCount);
        }

        /// <summary>
        /// Lists rows of table2 whose col2 is not null but has no matching col1 value in table1.
        /// These are values that would break a foreign key from table2.col2 to table1.col1.
        /// topCount adds a TOP limit.
        /// </summary>
        public string GetCorrelationDifferencesScript(string table1, string col1, string table2, string col2, int? topCount)
        {
            var sb = new StringBuilder();
            if (topCount != null)
            {
                sb.AppendLine(String.Format("SELECT TOP {0} A.* FROM {1} AS A", topCount, table2));
            }
            else
            {
                sb.AppendLine("SELECT A.* FROM " + table2 + " AS A");
            }
            sb.AppendLine("LEFT JOIN " + table1 + " AS B ON B." + col1 + " = A." + col2);
            sb.AppendLine("WHERE B." + col1 + " IS NULL AND A." + col2 + " IS NOT NULL");

            return sb.ToString();
        }

        /// <summary>
        /// One ALTER INDEX ... DISABLE line per entry; an empty list gives an empty string.
        /// </summary>
        public string GetDisableIndexesCommand(List<IndexHelperDto> indexes)
        {
            StringBuilder sb = new StringBuilder();
            foreach (var item in indexes)
            {
                sb.AppendLine("ALTER INDEX [" + item.Index + "] ON " + item.TableFullName + " DISABLE");
            }
            return sb.ToString();
        }
        public string GenerateIndexScript(ColumnWpfEntity column)
        {
            return GenerateIndexScript(column.Name, null, column.Table.FullName);
        }

        /// <summary>
        /// indexColumns is a comma-separated column list. It is used as is inside the parentheses
        /// and, reshaped by GetIndexName, for the name. For example, "[A], [B]" gives IX_A_B.
        /// includedColumns adds an INCLUDE clause only when it is not null or empty.
        /// </summary>
        public string GenerateIndexScript(string indexColumns, string includedColumns, string fullTableName)
        {
            var indexName = GetIndexName(indexColumns);
            var sb = new StringBuilder("CREATE NONCLUSTERED INDEX IX_");
            sb.AppendLine(indexName);
            sb.Append("ON ");
            sb.Append(fullTableName);
            sb.Append(" (");
            sb.Append(indexColumns);
            sb.AppendLine(") ");

            if (!String.IsNullOrEmpty(includedColumns))
            {
                sb.Append("INCLUDE (");
                sb.Append(includedColumns);
                sb.AppendLine(")");
            }
            sb.Append("WITH(FILLFACTOR=100)");

            return sb.ToString();
        }
        #endregion
        #region Programability
        /// <summary>
        /// Writes a guarded DROP for the object followed by a GO batch separator. The existence
        /// check filters sys.objects by type code and name only, while the DROP uses the
        /// schema-qualified name.
        /// </summary>
        public string RecreateElementScript(SharedComponents.DataContainers.Common.DbObjectInfo dbElement)
        {
            StringBuilder sb = new StringBuilder("IF EXISTS (SELECT * FROM sys.objects WHERE [type]='");
            sb.Append(dbElement.Type);
            sb.Append("' AND [name]='");
            sb.Append(dbElement.Name);
            sb.AppendLine("')");

            var fullName = "[" + dbElement.SchemaName + "].[" + dbElement.Name + "]";
            var objectType = GetElementNameFromType(dbElement);

            sb.Append("    DROP ");
            sb.Append(objectType);
            sb.Append(" ");
            sb.AppendLine(fullName);
            sb.AppendLine("GO");

            return sb.ToString();
        }

        private string GetElementNameFromType(SharedComponents.DataContainers.Common.DbObjectInfo dbElement)
        {
            // Trimmed because sys.objects type codes are two-character fixed-width, so a code such
            // as "P" comes back padded with a space. Codes not listed throw NotSupportedException.
            var type = dbElement.Type.Trim();
            if (type == "TR") return "TRIGGER";
            if (type == "P" || type == "PC") return "PROCEDURE";
            if (type == "V") return "VIEW";
            if (type == "FN" || type == "FS" || type == "FT" || type == "IF" || type == "TF") return "FUNCTION";
            throw new NotSupportedException();
        }
        #endregion
        #region Quering data

        public string GetPreviewQuery(string fullName)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("SELECT TOP 20 *");
            sb.Append("FROM ");
            sb.Append(fullName);
            return sb.ToString();
        }
        #endregion
        /// <summary>
        /// Gets the SQL script to create a foreign key, optionally with index
        /// </summary>
        /// <returns>Script</returns>
        public string GenerateForeignKeyScript(ColumnWpfEntity fkColumn, ColumnWpfEntity pkColumn, bool withIndex)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("ALTER TABLE ");
            sb.AppendLine(fkColumn.Table.FullName);
            sb.Append("WITH CHECK ADD CONSTRAINT [FK_");
            sb.Append(fkColumn.Table.Name);
            sb.Append("_");
            sb.Append(fkColumn.Name);
            sb.Append("_");
            sb.Append(pkColumn.Table.Name);
            sb.AppendLine("]");
            sb.Append("FOREIGN KEY([");
            sb.Append(fkColumn.Name);
            sb.Append("]) REFERENCES ");
            sb.Append(pkColumn.Table.FullName);
            sb.Append(" ([");
            sb.Append(pkColumn.Name);
            sb.AppendLine("])");

            var sql = sb.ToString();
            if (withIndex)
            {
                // The key text already ends in a newline, so adding NewLine leaves a blank line
                // before the CREATE INDEX for the referencing column.
                sql = sql + Environment.NewLine + GenerateIndexScript(fkColumn);
            }

            return sql;
        }

        public string GetRebuildIndexesCommand(List<IndexHelperDto> indexesToRebuild)
        {
            StringBuilder sb = new StringBuilder();
            foreach (var item in indexesToRebuild)
            {
                sb.AppendLine("ALTER INDEX [" + item.Index + "] ON " + item.TableFullName + " REBUILD");
            }
            return sb.ToString();
        }

        public string TableIdentityInsertOn(TableWpfEntity table)
        {
            return "SET IDENTITY_INSERT " + table.FullName + " ON;";
        }

        public string TableIdentityInsertOff(TableWpfEntity table)
        {
            return "SET IDENTITY_INSERT " + table.FullName + " OFF;";
        }

        public string EnableTriggerCommand(TriggerWpfEntity trigger)
        {
            return "ENABLE TRIGGER " + trigger.Name + " ON " + trigger.Table.FullName + ";";
        }

        /// <summary>
        /// Parses the connection string and returns "[DataSource].[InitialCatalog]". An unparseable
        /// string makes the builder throw.
        /// </summary>
        public string GetDatabaseServerAndName(string connectionString)
        {
            var builder = new SqlConnectionStringBuilder(connectionString);
            return "[" + builder.DataSource + "].[" + builder.InitialCatalog + "]";
        }

        public string DisableTriggerCommand(TriggerWpfEntity trigger)
        {
            return "DISABLE TRIGGER " + trigger.Name + " ON " + trigger.Table.FullName + ";";
        }

        public string BackupCommand(string backupPath, string connectionString)
        {
            var builder = new SqlConnectionStringBuilder(connectionString);
            // Single quotes in the path are doubled for the string literal. A null path gives an
            // empty literal.
            var escapedPath = backupPath?.Replace("'", "''");
            return "BACKUP DATABASE " + builder.InitialCatalog + " TO DISK = '" + escapedPath + "'";
        }

        /// <summary>
        /// fileValue is inserted unquoted, so it must already be a SQL expression or literal.
        /// pkKeysWithValues must be a complete condition.
        /// </summary>
        public string GetReuseFileUpdateComand(string fileValue, TableWpfEntity table, string column, string pkKeysWithValues)
        {
            return "UPDATE " + table.FullName + " SET [" + column + "] = " + fileValue + " WHERE " + pkKeysWithValues;
        }

        /// <summary>
        /// Strips spaces and brackets and turns commas into underscores. For example, "[A], [B]"
        /// becomes "[A],[B]", then "[A]_[B]", then "A_B".
        /// </summary>
        private static string GetIndexName(string indexColumns)
        {
            return indexColumns.Replace(" ", String.Empty).Replace(",", "_")
                               .Replace("[", String.Empty).Replace("]", String.Empty);
        }
    }
}
