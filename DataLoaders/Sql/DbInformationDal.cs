/*
 * Reads SQL Server catalog metadata over ADO.NET and builds an in-memory DatabaseEntity model of
 * tables, columns, views, indexes, constraints, foreign keys, triggers, identities and, on
 * request, synonyms and all user objects. GetDatabase drives the load. It first sets db.Id,
 * VersionYear and Tables, because nearly every later reader resolves its rows against db.Tables by
 * schema-qualified name. It then runs several readers as parallel tasks and joins them before the
 * passes that derive unique constraints and attach view columns. Each reader opens its own
 * SqlConnection from the stored connection string, so tasks never share a connection, but they do
 * share the DatabaseEntity graph, the _notTableColumns map and the ExtendedLogs list. Separate
 * public methods answer single questions: server databases, version text, object definitions,
 * missing-index suggestions, row counts and a definition search.
 */
#region USING DIRECTIVES

using DataLoaders.Entities.Db;
using SharedComponents.Common;
using SharedComponents.Common.Enums;
using SharedComponents.Common.Extensions;
using SharedComponents.Common.Helpers;
using SharedComponents.Common.Logging;
using SharedComponents.DataContainers.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using System.Threading.Tasks;

#endregion USING DIRECTIVES

namespace DataLoaders.Sql
{
    /// <summary>
    /// One instance is bound to one connection string. GetDatabase resets _notTableColumns when it
    /// starts, so each call rebuilds that map from scratch.
    /// </summary>
    public class DbInformationDal
    {
        /// <summary>
        /// Ceiling applied to string column lengths in FillColumnMaxLength: any longer or unbounded
        /// (-1) string column is clamped to this value and flagged as max-length.
        /// </summary>
        private const int VALUE_FOR_NVARCHAR_MAX = 4000;

        /// <summary>
        /// Batch size passed to GetBatches when row counts run in parallel; all objects in one
        /// batch are counted over a single connection.
        /// </summary>
        private const int COUNT_PARALLEL_BATCH_SIZE = 16;

        /// <summary>
        /// Every query opens a fresh SqlConnection from this string, which is what lets the
        /// parallel readers started by GetDatabase run at the same time.
        /// </summary>
        private readonly string _connString;

        /// <summary>
        /// Columns from INFORMATION_SCHEMA.COLUMNS whose owner is not in db.Tables, keyed by
        /// schema-qualified name. GetColumnsPlaceholders fills it, GetColumnsDetails writes details
        /// into the entries that belong to views, and FillViewData attaches the lists whose key
        /// matches a view.
        /// </summary>
        private Dictionary<string, List<ColumnEntity>> _notTableColumns;

        /// <summary>
        /// Messages about rows skipped because their parent table was missing. Concurrent readers
        /// append to it under a lock, and GetDatabase does not clear it, so messages from several
        /// loads on one instance accumulate.
        /// </summary>
        public List<string> ExtendedLogs { get; private set; } = new List<string>();

        public DbInformationDal(string connectionString)
        {
            _connString = connectionString;
        }

        public Task FillWithExistingNumberOfRowsAsync(IEnumerable<ICountableEntity> countableObjects)
        {
            // The counts run on a thread-pool thread, and the results are written into each passed
            // object's NumberOfExistingRows rather than returned.
            return Task.Run(() => FillWithExistingNumberOfRowsParallel(countableObjects));
        }

        public DatabaseEntity GetDatabase(string dbVersion, bool getAllObjects)
        {
            // Reset first because GetColumnsPlaceholders, GetColumnsDetails and FillViewData all
            // rely on it holding only this load's non-table columns.
            _notTableColumns = new Dictionary<string, List<ColumnEntity>>();

            var db = new DatabaseEntity();
            db.LoadDate = DateTime.Now;
            db.ConnectionString = _connString;
            db.Version = dbVersion;
            // GetTables, GetColumnsDetails and the query builders branch on this year, so it must
            // be set before any of them run; a version string with no numeric word throws here
            // before any query is sent.
            db.VersionYear = GetDbVersionYear(dbVersion);

            // Views and the tables each view uses are loaded on a background task from the start;
            // GetColumnsDetails is chained to this task because it checks db.Views.
            var viewDataTask = GetViewData(db);
            // Id comes first because GetDbSize and GetDatabaseName put db.Id into their queries.
            GetDatabaseId(db);
            GetDbSize(db);
            GetDatabaseName(db);
            // Tables must exist before the triggers task and every later reader starts, since they
            // all look rows up in db.Tables and skip or log the rows that have no match.
            GetTables(db);
            var triggersTask = Task.Run(() => GetTriggers(db));
            // Runs synchronously so each table's column dictionary is complete before the index,
            // dependency and constraint tasks look columns up in it by name.
            GetColumnsPlaceholders(db);
            // ContinueWith runs once the view task has finished in any state. The continuation
            // also needs the placeholders added on the previous line, which is why it is created
            // only after that call returns.
            var columnsDetailTask = viewDataTask.ContinueWith(t => GetColumnsDetails(db), TaskScheduler.Default);
            var indexesTask = Task.Run(() => GetIndexes(db));
            var dependentTask = Task.Run(() => GetDependentTables(db));
            var pkUqTask = Task.Run(() => GetPrimaryAndUniqueConstraints(db));
            // Check constraints and identities run on the calling thread while the started tasks
            // proceed, and they work on the same table and column objects as those tasks.
            GetCheckConstraints(db);
            GetIdentityProperties(db);
            // Synonyms and the full object list are loaded only when requested; otherwise those
            // collections stay as DatabaseEntity initializes them.
            if (getAllObjects)
            {
                GetSynonyms(db);
                GetAllDbObjects(db);
            }

            // All background work must finish before the passes below. FillViewData needs the
            // views and the column details, the primary-key pass needs the IsPrimaryKey flags, and
            // the unique-index pass needs each table's indexes. A failure in any task surfaces
            // here as an AggregateException.
            Task.WaitAll(columnsDetailTask, dependentTask, viewDataTask, indexesTask, triggersTask, pkUqTask);
            FillViewData(db);
            // Primary-key constraints are added before unique indexes become constraints, so a
            // unique index over exactly the key columns is treated as already covered.
            FillUniqueConstraintsByPrimaryKeys(db);
            FillUniqueConstraintsByUniqueIndex(db);

            // The query that fills ForeignKeys has no ORDER BY, so the list is sorted here by the
            // full name of the referencing table.
            db.ForeignKeys.Sort((x1, x2) => x1.EndTwoTable.FullName.CompareTo(x2.EndTwoTable.FullName));
            
            return db;
        }

        public void RefreshCurrentIdentity(DatabaseEntity db)
        {
            // Re-reads identity seed, step and current value into the columns of an already loaded
            // model, matching rows by table and column name.
            GetIdentityProperties(db);
        }

        /// <summary>
        /// Only Name and Type are set on the returned columns; every other ColumnEntity property
        /// keeps its default.
        /// </summary>
        public List<ColumnEntity> GetColumnsForView(string fullName)
        {
            var columns = new List<ColumnEntity>();

            using (var connection = new SqlConnection(_connString))
            {
                // TOP 0 returns no rows, but the reader's schema table still holds one row per
                // output column. fullName is inserted into the SQL text as given, so it must
                // already be a valid object reference.
                using (var command = GetSqlCommand($"SELECT TOP 0 * FROM {fullName}", connection))
                {
                    connection.Open();

                    using (var reader = command.ExecuteReader())
                    using (var schemaTable = reader.GetSchemaTable())
                    {
                        foreach (DataRow row in schemaTable.Rows)
                        {
                            var column = new ColumnEntity();
                            column.Name = row.Field<string>("ColumnName");
                            // DataTypeName is parsed into ColumnDataType, and a type name with no
                            // matching enum member throws.
                            column.Type = GetColumnDataType(row);
                            columns.Add(column);
                        }
                    }
                }
            }

            return columns;
        }

        public List<DatabaseEntity> GetServerDatabases()
        {
            var databases = new List<DatabaseEntity>();

            using (var conn = new SqlConnection(_connString))
            {
                conn.Open();

                // System databases are excluded by name, so the list holds only user databases,
                // each with just Name and Id set.
                string cmdText = @"SELECT Database_Id, [Name] 
                                    FROM sys.databases 
                                    WHERE [Name] NOT IN ('master', 'model', 'tempdb', 'msdb', 'Resource');";
                using (var cmd = GetSqlCommand(cmdText, conn))
                using (var reader = cmd.ExecuteReader())
                {
                    cmd.CommandTimeout = 2;

                    while (reader.Read())
                    {
                        var db = new DatabaseEntity();
                        // GetOrdinal falls back to a case-insensitive match, so "NAME" finds the
                        // [Name] column.
                        db.Name = reader.GetString(reader.GetOrdinal("NAME"));
                        db.Id = reader.GetInt32(reader.GetOrdinal("Database_Id"));
                        databases.Add(db);
                    }
                }
            }

            return databases;
        }

        public string GetDbVersion()
        {
            using (var conn = new SqlConnection(_connString))
            using (var cmd = GetSqlCommand("SELECT @@VERSION", conn))
            {
                conn.Open();
                // @@VERSION returns the full version banner; GetDbVersionYear extracts the year
                // from text of this form by taking its first numeric word.
                return cmd.ExecuteScalar() as string;
            }
        }

        public string GetDefinition(int objectId)
        {
            using (var conn = new SqlConnection(_connString))
            {
                conn.Open();

                var cmdText = $"SELECT OBJECT_DEFINITION({objectId})";
                using (var cmd = GetSqlCommand(cmdText, conn))
                {
                    // OBJECT_DEFINITION yields NULL when an id has no visible definition, and the
                    // as-cast then turns the DBNull into null.
                    return cmd.ExecuteScalar() as string;
                }
            }
        }

        public List<MissingIndexEntity> GetMissingIndexes(int dbId)
        {
            var missingIndexes = new List<MissingIndexEntity>();

            using (var conn = new SqlConnection(_connString))
            {
                conn.Open();

                // EstimatedImpact multiplies the number of uses by the average cost and the
                // average impact. For example, 100 seeks plus 20 scans, a cost of 2.5 and an
                // impact of 40 give 120 × 2.5 × 40 = 12000. The rows are limited to the given
                // database id.
                var cmdText = $@"
                    SELECT  id.object_id
                           ,sc.name AS SchemaNme
                           ,so.name AS TableNme
                           ,id.statement
	                       ,((gs.user_seeks + gs.user_scans) * gs.avg_total_user_cost * gs.avg_user_impact) AS EstimatedImpact
                           ,gs.avg_total_user_cost
                           ,gs.avg_user_impact
                           ,gs.user_seeks
                           ,gs.user_scans
                           ,id.equality_columns
                           ,id.inequality_columns
                           ,id.included_columns
                    FROM    sys.dm_db_missing_index_groups AS ig
                    JOIN    sys.dm_db_missing_index_details AS id ON ig.index_handle = id.index_handle
                    JOIN    sys.dm_db_missing_index_group_stats AS gs ON ig.index_group_handle = gs.group_handle
                    JOIN    sys.objects AS so ON id.object_id = so.object_id
                    JOIN    sys.schemas AS sc ON so.schema_id = sc.schema_id
                    WHERE database_id = {dbId}";

                using (var cmd = GetSqlCommand(cmdText, conn))
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var row = new MissingIndexEntity();
                        row.Statement = reader.GetString(reader.GetOrdinal("statement"));
                        row.AvgTotalUserCost = reader.GetDouble(reader.GetOrdinal("avg_total_user_cost"));
                        row.AvgUserImpact = reader.GetDouble(reader.GetOrdinal("avg_user_impact"));
                        row.EstimatedImpact = reader.GetDouble(reader.GetOrdinal("EstimatedImpact"));
                        // Each of the three column lists is NULL when the suggestion has no
                        // columns of that kind, and the matching property is then left unset.
                        if (reader["equality_columns"] != DBNull.Value)
                        {
                            row.EqualityColumns = reader.GetString(reader.GetOrdinal("equality_columns"));
                        }
                        if (reader["included_columns"] != DBNull.Value)
                        {
                            row.IncludedColumns = reader.GetString(reader.GetOrdinal("included_columns"));
                        }
                        if (reader["inequality_columns"] != DBNull.Value)
                        {
                            row.InequalityColumns = reader.GetString(reader.GetOrdinal("inequality_columns"));
                        }
                        row.Schema = reader.GetString(reader.GetOrdinal("SchemaNme"));
                        row.TableName = reader.GetString(reader.GetOrdinal("TableNme"));
                        // user_scans and user_seeks are bigint in the DMV, which is why GetInt64
                        // is used for them.
                        row.UserScans = reader.GetInt64(reader.GetOrdinal("user_scans"));
                        row.UserSeeks = reader.GetInt64(reader.GetOrdinal("user_seeks"));
                        missingIndexes.Add(row);
                    }
                }
            }

            return missingIndexes;
        }

        private void FillWithExistingNumberOfRowsParallel(IEnumerable<ICountableEntity> countableObjects)
        {
            var listOfLists = countableObjects.GetBatches(COUNT_PARALLEL_BATCH_SIZE);
            // Batches run concurrently, each on its own connection, while the objects within a
            // batch are counted one after another.
            Parallel.ForEach(listOfLists, batch => FillWithExistingNumberOfRows(batch));
        }

        private void FillWithExistingNumberOfRows(IEnumerable<ICountableEntity> countableObjects)
        {
            using (var connection = new SqlConnection(_connString))
            {
                connection.Open();
                foreach (var table in countableObjects)
                {
                    // COUNT_BIG returns bigint, which matches the long cast below. NOLOCK counts
                    // without taking shared locks, so the figure can include uncommitted rows.
                    // FullName is inserted into the SQL text as given.
                    var cmdText = $"SELECT COUNT_BIG(*) FROM { table.FullName} WITH (NOLOCK)";
                    using (var cmd = GetSqlCommand(cmdText, connection))
                    {
                        table.NumberOfExistingRows = (long)cmd.ExecuteScalar();
                    }
                }
            }
        }

        private void GetDatabaseName(DatabaseEntity db)
        {
            using (var conn = new SqlConnection(_connString))
            {
                conn.Open();
                // Uses the id read by GetDatabaseId, so that method must run first.
                var cmdText = $"SELECT DB_NAME({ db.Id})";
                using (var cmd = GetSqlCommand(cmdText, conn))
                {
                    db.Name = (string)cmd.ExecuteScalar();
                }
            }
        }

        public void GetDatabaseId(DatabaseEntity db)
        {
            using (var conn = new SqlConnection(_connString))
            {
                conn.Open();
                // DB_ID() with no argument gives the id of the connection's current database. It
                // returns smallint, which is why the result is cast to Int16.
                var cmdText = "SELECT db_ID();";
                using (var cmd = GetSqlCommand(cmdText, conn))
                {
                    db.Id = (Int16)cmd.ExecuteScalar();
                }
            }
        }

        private void GetDbSize(DatabaseEntity db)
        {
            try
            {
                using (var conn = new SqlConnection(_connString))
                {
                    conn.Open();
                    // sys.master_files.size counts 8 KB pages, so SUM × 8 / 1024 gives megabytes
                    // using integer division; for example, 12800 pages give 100. The sum covers
                    // every file of the database.
                    var cmdText = $@"SELECT      SUM(size)*8/1024 AS [Size]
                                    FROM        sys.databases   
                                    JOIN        sys.master_files  
                                    ON          sys.databases.database_id=sys.master_files.database_id  
                                    WHERE		sys.databases.database_id = {db.Id}
                                    GROUP BY    sys.databases.name, sys.databases.database_id";

                    using (var cmd = GetSqlCommand(cmdText, conn))
                    {
                        // The boxed value is unboxed as int before it is widened to decimal,
                        // because unboxing a boxed int straight to decimal throws
                        // InvalidCastException.
                        db.Size = (Decimal)(int)cmd.ExecuteScalar();
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged to telemetry and swallowed. db.Size then keeps its
                // default, and the load continues.
                var log = new TelemetryData("Error", ex.ToString() ?? "");
                Telemetry.Info("DbSizeError", TelemetryGroupExt.Error, log);
            }
        }

        private void GetIndexes(DatabaseEntity db)
        {
            try
            {
                // The first attempt asks for usage and operational statistics from the DMVs.
                GetIndexes(db, true);
            }
            catch (Exception)
            {
                // When the extended query fails for any reason, the flag is set and the plain
                // query runs instead. The same flag makes GetExtendedIndexStats skip the columns
                // that the plain query does not return.
                db.MissingIndexStatsPersmissions = true;
                GetIndexes(db, false);
            }
        }

        private void GetIndexes(DatabaseEntity db, bool extendedInformation)
        {
            using (var conn = new SqlConnection(_connString))
            {
                conn.Open();
                var cmdText = GetIndexesQuery(db.Id, extendedInformation);
                // Keyed by table full name plus the bracketed index name, so same-named indexes on
                // different tables stay separate.
                var indexes = new Dictionary<string, IndexEntity>();
                using (var cmd = GetSqlCommand(cmdText, conn))
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var indexName = reader.GetString(reader.GetOrdinal("IndexName"));
                        var tableFullName = GetTableFullName(reader, "TABLE_SCHEMA", "TableName");

                        if (!db.Tables.ContainsKey(tableFullName))
                        {
                            AddExtendedLogMissinParent(tableFullName, "Index", indexName);
                            continue;
                        }

                        var table = db.Tables[tableFullName];
                        var columnName = reader.GetString(reader.GetOrdinal("ColumnName"));
                        var columnIsIncluded = reader.GetBoolean(reader.GetOrdinal("is_included_column"));
                        // table.Columns already holds every column from GetColumnsPlaceholders,
                        // which GetDatabase runs before starting this task.
                        var column = table.Columns[columnName];

                        // key_ordinal 1 marks the leading key column, and included columns have 0,
                        // so only a column that leads some index gets HasIndex.
                        if (reader.GetByte(reader.GetOrdinal("key_ordinal")) == 1)
                        {
                            column.HasIndex = true;
                        }

                        var indexFullName = $"{tableFullName}.[{indexName}]";
                        // A later row for an index that was already seen only adds its column, as
                        // a key or included column, in index_column_id order.
                        if (indexes.ContainsKey(indexFullName))
                        {
                            var index = indexes[indexFullName];
                            AddColumnToIndex(columnIsIncluded, column, index);
                            continue;
                        }

                        var newIndex = new IndexEntity();
                        newIndex.Name = indexName;
                        newIndex.Table = table;
                        // type is the tinyint index type code from sys.indexes and is cast
                        // straight to IndexType.
                        newIndex.IndexType = (IndexType)reader.GetByte(reader.GetOrdinal("type"));
                        newIndex.Description = reader.GetString(reader.GetOrdinal("IndexTypeDesc"));
                        newIndex.ObjectId = reader.GetInt32(reader.GetOrdinal("object_id"));
                        newIndex.IsDisabled = reader.GetBoolean(reader.GetOrdinal("is_disabled"));
                        newIndex.IsPrimaryKey = reader.GetBoolean(reader.GetOrdinal("is_primary_key"));
                        newIndex.IsUnique = reader.GetBoolean(reader.GetOrdinal("is_unique"));
                        newIndex.IsUniqueConstraint = reader.GetBoolean(reader.GetOrdinal("is_unique_constraint"));

                        // Reads the usage columns from the first row of each index only; later
                        // rows of the same index take the branch above.
                        GetExtendedIndexStats(db, reader, newIndex);
                        AddColumnToIndex(columnIsIncluded, column, newIndex);

                        table.Indexes.Add(newIndex);
                        indexes.Add(indexFullName, newIndex);
                    }
                }
            }
        }

        private void GetExtendedIndexStats(DatabaseEntity db, SqlDataReader reader, IndexEntity index)
        {
            // When the plain query was used these columns do not exist in the row, so reading them
            // would throw.
            if (db.MissingIndexStatsPersmissions)
            {
                return;
            }

            // Each usage figure is NULL when the LEFT JOINed DMV has no matching row for the
            // index, and the property then keeps its default.
            if (reader["USER_SEEKS"] != DBNull.Value)
            {
                index.UserSeeks = reader.GetInt64(reader.GetOrdinal("USER_SEEKS"));
            }

            if (reader["USER_SCANS"] != DBNull.Value)
            {
                index.UserScans = reader.GetInt64(reader.GetOrdinal("USER_SCANS"));
            }

            if (reader["USER_LOOKUPS"] != DBNull.Value)
            {
                index.UserLookups = reader.GetInt64(reader.GetOrdinal("USER_LOOKUPS"));
            }

            if (reader["USER_UPDATES"] != DBNull.Value)
            {
                index.UserUpdates = reader.GetInt64(reader.GetOrdinal("USER_UPDATES"));
            }

            if (reader["last_user_seek"] != DBNull.Value)
            {
                index.LastUserSeek = reader.GetDateTime(reader.GetOrdinal("last_user_seek"));
            }

            if (reader["last_user_scan"] != DBNull.Value)
            {
                index.LastUserScan = reader.GetDateTime(reader.GetOrdinal("last_user_scan"));
            }

            if (reader["last_user_lookup"] != DBNull.Value)
            {
                index.LastUserLookup = reader.GetDateTime(reader.GetOrdinal("last_user_lookup"));
            }

            if (reader["last_user_update"] != DBNull.Value)
            {
                index.LastUserUpdate = reader.GetDateTime(reader.GetOrdinal("last_user_update"));
            }

            if (reader["LEAF_INSERT_COUNT"] != DBNull.Value)
            {
                index.LeafInsertCount = reader.GetInt64(reader.GetOrdinal("LEAF_INSERT_COUNT"));
            }

            if (reader["LEAF_UPDATE_COUNT"] != DBNull.Value)
            {
                index.LeafUpdateCount = reader.GetInt64(reader.GetOrdinal("LEAF_UPDATE_COUNT"));
            }

            if (reader["LEAF_DELETE_COUNT"] != DBNull.Value)
            {
                index.LeafDeleteCount = reader.GetInt64(reader.GetOrdinal("LEAF_DELETE_COUNT"));
            }

            if (reader["IndexSizeKB"] != DBNull.Value)
            {
                // The query's used_page_count × 8 gives KB; dividing by 1024 and rounding to two
                // places gives MB, so 3000 KB becomes 2.93.
                index.IndexSizeMB = Math.Round(reader.GetInt64(reader.GetOrdinal("IndexSizeKB")) / 1024d, 2);
            }
        }

        private string GetIndexesQuery(int dbId, bool extendedInformation)
        {
            // SELECT DISTINCT collapses repeated rows. Each row describes one column of one index,
            // so an index with three columns gives three rows.
            var cmdText = @"
                SELECT DISTINCT ind.name AS IndexName,
                                ind.type,
	                            ind.type_desc AS IndexTypeDesc,
	                            ind.is_unique,
	                            ind.is_unique_constraint,
	                            ind.is_disabled,
	                            ind.is_primary_key,
	                            ic.column_id,
	                            ic.index_column_id,
	                            ic.is_included_column,
	                            col.name AS ColumnName,
	                            t.name AS TableName,
	                            C.TABLE_SCHEMA,
                                ic.key_ordinal,
                                ind.object_id ";

            // The extended columns and their joins are added in two separate blocks. Both blocks
            // must use the same flag, or the statement would reference the Nested and IOS aliases
            // without defining them.
            if (extendedInformation)
            {
                cmdText += @",
                            USER_SEEKS, 
	                USER_SCANS, 
	                USER_LOOKUPS, 
	                USER_UPDATES,
	                Nested.last_user_seek,
	                Nested.last_user_scan,
	                Nested.last_user_lookup,
	                Nested.last_user_update,
	                IOS.LEAF_INSERT_COUNT, 
			                IOS.LEAF_UPDATE_COUNT, 
			                IOS.LEAF_DELETE_COUNT,
	                (SELECT SUM(PS.[used_page_count]) * 8 AS IndexSizeKB
		                FROM sys.dm_db_partition_stats PS
		                WHERE PS.[object_id] = ind.[object_id] AND PS.[index_id] = ind.[index_id]
	            ) AS IndexSizeKB
                ";
            }

            // INFORMATION_SCHEMA.COLUMNS is joined by column name only. The WHERE clause added
            // last keeps only the entry whose schema and table resolve to the index's own object,
            // and that entry supplies TABLE_SCHEMA.
            cmdText +=
                @"
                FROM sys.indexes ind 
                INNER JOIN sys.index_columns ic ON ind.object_id = ic.object_id and ind.index_id = ic.index_id
                INNER JOIN sys.columns col ON ic.object_id = col.object_id and ic.column_id = col.column_id 
                INNER JOIN sys.tables t ON ind.object_id = t.object_id 
                INNER JOIN INFORMATION_SCHEMA.COLUMNS C ON col.Name = C.COLUMN_NAME
            ";

            if (extendedInformation)
            {
                // dbId limits the usage statistics to this database, and the NULL arguments make
                // the operational-stats function cover every object, index and partition.
                cmdText += $@"
                    LEFT JOIN (SELECT * FROM SYS.DM_DB_INDEX_USAGE_STATS WHERE database_id = {dbId}) Nested ON ind.[OBJECT_ID] = Nested.[OBJECT_ID] AND ind.INDEX_ID = Nested.INDEX_ID 
                    LEFT JOIN SYS.DM_DB_INDEX_OPERATIONAL_STATS ({dbId},NULL,NULL,NULL) IOS ON ind.[OBJECT_ID] = IOS.[OBJECT_ID] AND ind.INDEX_ID = IOS.INDEX_ID
                ";
            }

            // Sorting by is_primary_key, IndexName and index_column_id keeps the columns of each
            // index in definition order, which GetIndexes relies on when it appends them.
            cmdText +=
                @"
                WHERE COL.OBJECT_ID = OBJECT_ID(C.TABLE_SCHEMA + '.' + C.TABLE_NAME) 
	                    AND t.is_ms_shipped = 0 
                ORDER BY is_primary_key, IndexName, index_column_id;";

            return cmdText;
        }

        /// <summary>
        /// Included columns go to IncludedColumns and key columns go to Columns.
        /// </summary>
        private void AddColumnToIndex(bool isIncludedColumn, ColumnEntity column, IndexEntity index)
        {
            if (isIncludedColumn)
            {
                index.IncludedColumns.Add(column);
            }
            else
            {
                index.Columns.Add(column);
            }
        }

        private void GetCheckConstraints(DatabaseEntity db)
        {
            using (var conn = new SqlConnection(_connString))
            {
                conn.Open();
                // Joins column usage to the check constraints by name and schema; a constraint
                // over several columns gives one row per column.
                string cmdText = @"SELECT CU.TABLE_SCHEMA,
	                                       CU.TABLE_NAME,
	                                       CU.COLUMN_NAME,
	                                       C.CONSTRAINT_NAME,
	                                       C.CHECK_CLAUSE
                                    FROM INFORMATION_SCHEMA.CONSTRAINT_COLUMN_USAGE CU
                                    INNER JOIN INFORMATION_SCHEMA.CHECK_CONSTRAINTS C 
	                                    ON C.CONSTRAINT_NAME = CU.CONSTRAINT_NAME 
	                                    AND C.CONSTRAINT_SCHEMA = CU.TABLE_SCHEMA;";

                // Keyed by constraint name alone, so later rows with the same name extend the
                // first entity instead of creating another.
                var checkConstraints = new Dictionary<string, CheckConstraintEntity>();
                using (var cmd = GetSqlCommand(cmdText, conn))
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var constraintName = reader.GetString(reader.GetOrdinal("CONSTRAINT_NAME"));
                        var tableFullName = GetTableFullName(reader, "TABLE_SCHEMA", "TABLE_NAME");

                        if (!db.Tables.ContainsKey(tableFullName))
                        {
                            AddExtendedLogMissinParent(tableFullName, "CheckConstraint", constraintName);
                            continue;
                        }

                        var table = db.Tables[tableFullName];
                        var columnName = reader.GetString(reader.GetOrdinal("COLUMN_NAME"));
                        if (!table.Columns.ContainsKey(columnName))
                        {
                            // A column that is not in the table's dictionary is logged and its row
                            // skipped.
                            AddExtendedLogMissinParent(tableFullName, "CheckConstraintColumn", columnName);
                            continue;
                        }

                        if (checkConstraints.ContainsKey(constraintName))
                        {
                            var column = table.Columns[columnName];
                            checkConstraints[constraintName].Columns.Add(column);
                            // Prevents the same constraint from being added to one column twice.
                            if (!column.CheckConstraints.Contains(checkConstraints[constraintName]))
                            {
                                column.CheckConstraints.Add(checkConstraints[constraintName]);
                            }
                            continue;
                        }

                        var constraint = new CheckConstraintEntity();
                        constraint.Name = constraintName;
                        constraint.Expression = reader.GetString(reader.GetOrdinal("CHECK_CLAUSE"));
                        constraint.Table = table;
                        // The first row of a constraint creates it and registers it in the map, on
                        // its column, and in the table's list below.
                        checkConstraints.Add(constraintName, constraint);

                        var col = table.Columns[columnName];
                        constraint.Columns.Add(col);
                        col.CheckConstraints.Add(constraint);

                        table.CheckConstraints.Add(constraint);
                    }
                }                
            }
        }

        private Task GetViewData(DatabaseEntity db)
        {
            return Task.Run(() =>
            {
                // GetViews must finish before the parallel analysis, because the analysis
                // enumerates db.Views.
                GetViews(db);
                GetTablesAndColumnsUsedByViewsParallel(db);
            });
        }

        private void GetTablesAndColumnsUsedByViewsParallel(DatabaseEntity db)
        {
            // Each view gets its own SqlViewsAnalyzer built from the view's name and the
            // connection string. Each iteration writes only v.Tables of its own view, so
            // iterations never write to the same object.
            Parallel.ForEach(db.Views.Values, v =>
            {
                var sqlViewParser = new SqlViewsAnalyzer(v.FullName, _connString);
                v.Tables = sqlViewParser.GetTables();
            });
        }

        private static int GetDbVersionYear(string dbVersion)
        {
            // Returns the first space-separated word that parses as an integer. For "SQL Server
            // 2019 (RTM) ..." the words before 2019 fail to parse, so 2019 is returned.
            var words = dbVersion.Split(' ');
            foreach (var w in words)
            {
                if (Int32.TryParse(w, out int y))
                {
                    return y;
                }
            }

            // Thrown when no word parses as an integer.
            throw new NotSupportedException();
        }

        private void GetViews(DatabaseEntity db)
        {
            using (var conn = new SqlConnection(_connString))
            {
                conn.Open();

                // VIEW_DEFINITION can be NULL, and Definition is then left unset.
                string cmdText = @"SELECT 
                                        [Schema] = TABLE_SCHEMA,
                                        [Table] = TABLE_NAME,
	                                    [Definition] = VIEW_DEFINITION
                                    FROM INFORMATION_SCHEMA.VIEWS;";

                var views = new Dictionary<string, ViewEntity>();
                using (var cmd = GetSqlCommand(cmdText, conn))
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var view = new ViewEntity();
                        view.Schema = reader.GetString(reader.GetOrdinal("Schema"));
                        view.Name = reader.GetString(reader.GetOrdinal("Table"));
                        if (reader["Definition"] != DBNull.Value)
                        {
                            // Leading and trailing line breaks and spaces are trimmed from the
                            // stored text.
                            view.Definition = reader.GetString(reader.GetOrdinal("Definition")).Trim(new char[] { '\r', '\n', ' ' });
                        }
                        views.Add(view.FullName, view);
                    }
                }

                // Rebuilt from the sequence sorted by key, so the entries are added in
                // schema-qualified name order.
                db.Views = views.OrderBy(x => x.Key).ToDictionary(k => k.Key, v => v.Value);
            }
        }

        private string FindAndSubstringAfter(string text, string pattern)
        {
            var index = text.IndexOf(pattern);
            // Returns the text that follows the first occurrence of pattern.
            return text.Substring(index + pattern.Length);
        }

        private void GetTables(DatabaseEntity db)
        {
            using (var conn = new SqlConnection(_connString))
            {
                conn.Open();

                // The shape of the query depends on VersionYear, and the reader below checks the
                // same year before it reads the extra columns.
                var cmdText = GetTablesQuery(db.VersionYear);

                using (var cmd = GetSqlCommand(cmdText, conn))
                using (var reader = cmd.ExecuteReader())
                {
                    var tables = new Dictionary<string, TableEntity>();

                    while (reader.Read())
                    {
                        var table = new TableEntity();
                        table.Name = reader.GetString(reader.GetOrdinal("TableName"));
                        // Names containing '#' are skipped before anything else is read from the
                        // row.
                        if (IsTemporaryTable(table.Name))
                        {
                            continue;
                        }

                        table.Schema = reader.GetString(reader.GetOrdinal("SchemaName"));
                        table.SchemaId = reader.GetInt32(reader.GetOrdinal("SchemaId"));
                        table.ObjectId = reader.GetInt32(reader.GetOrdinal("object_id"));
                        // The extra columns are read only for 2016 or later, matching
                        // GetTablesQuery. For earlier versions TemporalType keeps its default, so
                        // every table without '#' in its name is added.
                        if (db.VersionYear >= 2016)
                        {
                            table.IsMemoryOptimized = reader.GetBoolean(reader.GetOrdinal("is_memory_optimized"));
                            FillWithSystemVersionedInfo(reader, table);
                        }
                        // History tables of system-versioned tables are left out of db.Tables.
                        // Anything later attached to them, such as triggers, indexes or foreign
                        // keys, is treated as having a missing parent.
                        if (table.TemporalType != TemporalType.HistoryTable)
                        {
                            tables.Add(table.FullName, table);
                        }
                    }

                    // Sorted by full name the same way as the views.
                    db.Tables = tables.OrderBy(x => x.Key).ToDictionary(k => k.Key, v => v.Value);
                }
            }
        }

        private string GetTablesQuery(int year)
        {
            var cmdText = @"SELECT [Name] As TableName,
	                                SCHEMA_NAME(schema_id) AS SchemaName,
                                    schema_id AS SchemaId,
                                    object_id ";

            if (year >= 2016)
            {
                // These columns are requested only for 2016 or later, matching the year check in
                // GetTables that reads them.
                cmdText += @", is_memory_optimized,
                             Temporal_type ";
            }

            cmdText += @"FROM sys.tables";
            return cmdText;
        }

        private void FillWithSystemVersionedInfo(SqlDataReader reader, TableEntity table)
        {
            // temporal_type is a tinyint and is cast directly to TemporalType.
            table.TemporalType = (TemporalType)reader.GetByte(reader.GetOrdinal("Temporal_type"));
        }

        private bool IsTemporaryTable(string tableName)
        {
            if (tableName.Contains("#"))
            {
                return true;
            }

            return false;
        }

        private void GetDependentTables(DatabaseEntity db)
        {
            using (var conn = new SqlConnection(_connString))
            {
                conn.Open();
                // Returns one row per column pair of each foreign key. The referencing (parent)
                // and referenced tables are named through OBJECT_SCHEMA_NAME and OBJECT_NAME, and
                // delete_referential_action comes from sys.foreign_keys.
                string cmdText = @"SELECT 
                                        [Schema] = OBJECT_SCHEMA_NAME(pt.parent_object_id),
                                        [Table] = OBJECT_NAME(pt.parent_object_id),
	                                    [ReferencedTable] = OBJECT_NAME(pt.referenced_object_id),
	                                    [ReferencedSchema] = OBJECT_SCHEMA_NAME(pt.referenced_object_id),
                                        FK = OBJECT_NAME(pt.constraint_object_id),
                                        Referencing_col = pc.name, 
                                        Referenced_col = rc.name,
										delete_referential_action
                                    FROM sys.foreign_key_columns AS pt
										INNER JOIN sys.foreign_keys fk
										ON pt.constraint_object_id = fk.object_id
                                        INNER JOIN sys.columns AS pc
                                        ON pt.parent_object_id = pc.[object_id]
                                        AND pt.parent_column_id = pc.column_id
                                        INNER JOIN sys.columns AS rc
                                        ON pt.referenced_column_id = rc.column_id
                                        AND pt.referenced_object_id = rc.[object_id];";

                using (var cmd = GetSqlCommand(cmdText, conn))
                using (var reader = cmd.ExecuteReader())
                {
                    // For each referenced table, maps the full name of a dependent table to its
                    // DependentTableEntity, so several keys or columns from one dependent table
                    // fold into a single entry.
                    var dependentTables = new Dictionary<TableEntity, Dictionary<string, DependentTableEntity>>();

                    while (reader.Read())
                    {
                        var refTableName = GetTableFullName(reader, "ReferencedSchema", "ReferencedTable");
                        var depTableName = GetTableFullName(reader, "Schema", "Table");

                        // A row whose referencing table is not loaded is logged and skipped.
                        if (!db.Tables.ContainsKey(depTableName))
                        {
                            AddExtendedLogMissinParent(depTableName, "DependantTable", refTableName);
                            continue;
                        }

                        var depTable = db[depTableName];
                        var depColumn = db[depTable][reader["Referencing_col"].ToString()];
                        var refTable = db[refTableName];

                        if (!dependentTables.ContainsKey(refTable))
                        {
                            dependentTables.Add(refTable, new Dictionary<string, DependentTableEntity>());
                        }

                        if (!dependentTables[refTable].ContainsKey(depTable.FullName))
                        {
                            var dependentTable = new DependentTableEntity();
                            dependentTable.Table = depTable;
                            dependentTables[refTable].Add(depTable.FullName, dependentTable);
                        }

                        // Every referencing column of every foreign key is appended, so a
                        // two-column key adds two columns to the entry.
                        dependentTables[refTable][depTable.FullName].DependentColumns.Add(depColumn);
                        // A ForeignKeyEntity is created for each row, that is for each column
                        // pair, not for each constraint.
                        FillForeignKeys(db, reader, depTable, depColumn);
                    }

                    // The grouped entries are attached only after all rows are read, so each
                    // dependent table appears once in each referenced table's DependentTables.
                    foreach (var refTableKvp in dependentTables)
                    {
                        foreach (var depTableKvp in refTableKvp.Value)
                        {
                            refTableKvp.Key.DependentTables.Add(depTableKvp.Value);
                        }
                    }
                }
            }
        }

        private void FillForeignKeys(DatabaseEntity db, SqlDataReader reader, TableEntity dependent, ColumnEntity depColumn)
        {
            depColumn.IsForeignKey = true;

            var referred = GetTableFullName(reader, "ReferencedSchema", "ReferencedTable");
            var referredTable = db[referred];
            var key = reader["FK"].ToString();

            var fk = new ForeignKeyEntity();
            fk.EndOneTable = referredTable;
            fk.EndOneColumn = db[referredTable][reader["Referenced_col"].ToString()];
            fk.EndTwoTable = dependent;
            fk.EndTwoColumn = depColumn;
            fk.Name = key;
            // A delete_referential_action of 1 is CASCADE; every other action gives false.
            fk.CascadeDelete = reader.GetByte(reader.GetOrdinal("delete_referential_action")) == 1;
            // The key is stored both on the dependent table and in the database-wide list that
            // GetDatabase sorts at the end.
            db[dependent].ForeignKeys.Add(fk);
            db.ForeignKeys.Add(fk);
        }

        private void GetIdentityProperties(DatabaseEntity db)
        {
            using (var conn = new SqlConnection(_connString))
            {
                conn.Open();

                // LAST_VALUE is NULL until the first value is generated, so the seed stands in for
                // the current value. Seed and increment are converted to int and the current value
                // to bigint.
                string cmdText = $@"
                   SELECT OBJECT_NAME(OBJECT_ID) AS TABLENAME, 
		                  OBJECT_SCHEMA_NAME(OBJECT_ID) AS SCHEMANAME,
                          NAME AS COLUMNNAME, 
                          CONVERT(int, SEED_VALUE) AS SeedValue,
                          CONVERT(int, INCREMENT_VALUE) AS IncrementValue,
                          CONVERT(bigint, ISNULL(LAST_VALUE, SEED_VALUE)) AS CurrentValue
                   FROM SYS.IDENTITY_COLUMNS ";

                using (var cmd = GetSqlCommand(cmdText, conn))
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Declared as nullable outside the try so the telemetry message shows how
                        // far reading got; a value not yet read prints as empty.
                        long? current = null;
                        int? seed = null;
                        int? step = null;
                        try
                        {
                            var tableName = GetTableFullName(reader, "SCHEMANAME", "TABLENAME");

                            if (!db.Tables.ContainsKey(tableName))
                            {
                                AddExtendedLogMissinParent(tableName, "Identity", string.Empty);
                                continue;
                            }

                            var table = db.Tables[tableName];
                            var columnName = reader.GetString(reader.GetOrdinal("COLUMNNAME"));

                            if (!table.Columns.ContainsKey(columnName))
                            {
                                AddExtendedLogMissinParent(tableName, "IdentityColumn", columnName);
                                continue;
                            }

                            // Rows without a seed or an increment are skipped without logging.
                            if (reader["SeedValue"] == DBNull.Value || reader["IncrementValue"] == DBNull.Value)
                            {
                                continue;
                            }

                            seed = reader.GetInt32(reader.GetOrdinal("SeedValue"));
                            step = reader.GetInt32(reader.GetOrdinal("IncrementValue"));
                            current = reader.GetInt64(reader.GetOrdinal("CurrentValue"));

                            var column = table.Columns[columnName];
                            column.IdentityCurrent = current.Value;
                            column.IdentityStep = step.Value;
                            column.IdentitySeed = seed.Value;
                        }
                        catch (Exception ex)
                        {
                            // An exception on one row is logged and the loop moves on to the next
                            // row, so one bad identity row does not stop the others.
                            var log = new TelemetryData("Error", $"Current:{current}|Seed:{seed}|Step:{step}|{ex.ToString()}");
                            Telemetry.Info("IdentityError", TelemetryGroupExt.Error, log);
                        }
                    }
                }
            }
        }

        public Dictionary<int, string> GetFilteredDbObjectDefinitions(string searchTerm, List<string> types, bool getDefinitions)
        {
            var objectIdsAndDefinitions = new Dictionary<int, string>();
            // With no types, no query is sent, because an empty IN () list is not valid T-SQL; the
            // empty map is returned.
            if (types.Count == 0)
            {
                return objectIdsAndDefinitions;
            }

            // Builds one placeholder per type; for example, two types give "@type0, @type1", which
            // match the parameters added below.
            var typeArg = string.Join(", ", types.Select((t, i) => "@type" + i));

            using (var conn = new SqlConnection(_connString))
            {
                conn.Open();

                var cmdText = GetFilteredDbObjectQuery(searchTerm, getDefinitions, typeArg);

                using (var cmd = GetSqlCommand(cmdText, conn))
                {
                    // A null term becomes empty, which makes the pattern '%%' and matches every
                    // object whose definition is not NULL. The characters % and _ inside the term
                    // keep their LIKE meaning.
                    cmd.Parameters.AddWithValue("@searchTerm", searchTerm ?? string.Empty);
                    for (int i = 0; i < types.Count; i++)
                    {
                        cmd.Parameters.AddWithValue("@type" + i, types[i] ?? string.Empty);
                    }

                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var definition = string.Empty;
                            var objId = reader.GetInt32(reader.GetOrdinal("object_id"));
                            if (getDefinitions)
                            {
                                // The LIKE filter already excludes NULL definitions, so GetString
                                // receives text here.
                                definition = reader.GetString(reader.GetOrdinal("Definition"));
                            }

                            objectIdsAndDefinitions.Add(objId, definition);
                        }
                    }
                }
            }

            return objectIdsAndDefinitions;
        }

        private static string GetFilteredDbObjectQuery(string searchTerm, bool getDefinitions, string typeArg)
        {
            // OBJECT_DEFINITION is always evaluated in the WHERE clause; getDefinitions only
            // decides whether it is also returned as a column.
            var cmdText = @"SELECT OBJECT_ID";
            if (getDefinitions)
            {
                cmdText += @", OBJECT_DEFINITION(OBJECT_ID) AS Definition ";
            }

            cmdText +=
               $@" FROM sys.all_objects O
                           WHERE is_ms_shipped = 0 AND OBJECT_DEFINITION(OBJECT_ID) LIKE '%' + @searchTerm + '%'
                                 AND O.type IN ({typeArg}) ";
            return cmdText;
        }

        private void GetPrimaryAndUniqueConstraints(DatabaseEntity db)
        {
            using (var conn = new SqlConnection(_connString))
            {
                conn.Open();
                // Returns primary key and unique constraints, one row per constraint column.
                string cmdText = @"SELECT c.constraint_name, 
                                            col.column_name,
                                            c.table_name,
                                            C.TABLE_SCHEMA,
                                            c.constraint_type
                                    FROM INFORMATION_SCHEMA.CONSTRAINT_COLUMN_USAGE col
                                    JOIN INFORMATION_SCHEMA.TABLE_CONSTRAINTS c ON c.constraint_name = col.constraint_name
                                    WHERE c.constraint_type = 'unique' OR c.constraint_type = 'PRIMARY KEY'";

                using (var cmd = GetSqlCommand(cmdText, conn))
                using (var reader = cmd.ExecuteReader())
                {
                    // Per-table counter that supplies the Group numbers given to multi-column
                    // unique constraints.
                    var tableDictForGroups = new Dictionary<TableEntity, int>();
                    while (reader.Read())
                    {
                        var uniqueFromDb = new UniqueConstraintEntity();
                        uniqueFromDb.Name = reader.GetString(reader.GetOrdinal("constraint_name"));
                        var tableFullName = GetTableFullName(reader, "TABLE_SCHEMA", "table_name");

                        if (!db.Tables.ContainsKey(tableFullName))
                        {
                            AddExtendedLogMissinParent(tableFullName, "PrimaryOrUnique", uniqueFromDb.Name);
                            continue;
                        }

                        var table = db[tableFullName];
                        var columnName = reader.GetString(reader.GetOrdinal("column_name"));

                        if (!table.Columns.ContainsKey(columnName))
                        {
                            AddExtendedLogMissinParent(tableFullName, "PrimaryOrUniqueColumn", columnName);
                            continue;
                        }

                        // A primary key row only flags its column;
                        // FillUniqueConstraintsByPrimaryKeys later builds the constraint from
                        // these flags.
                        if (reader.GetString(reader.GetOrdinal("constraint_type")) == "PRIMARY KEY")
                        {
                            table[columnName].IsPrimaryKey = true;
                            continue;
                        }

                        // A new entity holding only this row's column is built for every row. It
                        // is kept only when the table has no constraint of that name yet.
                        uniqueFromDb.Columns.Add(table[columnName]);

                        var existingUnique = table.UniqueConstraints.Find(x => x.Name == uniqueFromDb.Name);
                        if (existingUnique == null)
                        {
                            table.UniqueConstraints.Add(uniqueFromDb);
                            continue;
                        }

                        if (!tableDictForGroups.ContainsKey(table))
                        {
                            tableDictForGroups.Add(table, 0);
                        }                        

                        // The first time an existing constraint gets a second column, it takes the
                        // table's next group number. Example: with UQ_A(a) and UQ_BC(b, c) on one
                        // table, UQ_A and the b row of UQ_BC are added without a group. The c row
                        // then finds UQ_BC, the counter goes from 0 to 1, and UQ_BC gets Group 1
                        // with columns [b, c].
                        if (!existingUnique.Group.HasValue)
                        {
                            tableDictForGroups[table]++;
                            existingUnique.Group = tableDictForGroups[table];                                 
                        }

                        // Columns[0] is the single column of the entity built for this row.
                        existingUnique.Columns.Add(uniqueFromDb.Columns[0]);
                    }
                }
            }
        }

        private string GetTableFullName(SqlDataReader reader, string schemaName, string tableColumnName)
        {
            var tableName = reader.GetString(reader.GetOrdinal(tableColumnName));
            // Every reader builds its lookup key from the current row's schema and object name
            // through this helper.
            return SharedHelper.GetFullName(reader.GetString(reader.GetOrdinal(schemaName)), tableName);
        }

        private void FillUniqueConstraintsByUniqueIndex(DatabaseEntity db)
        {
            foreach (var table in db.Tables.Values)
            {
                // Group numbering restarts at 1 for each table and counts only the multi-column
                // unique indexes added here.
                int group = 1;
                foreach (var index in GetUniqueIndexes(table))
                {
                    // Skips an index whose column set equals that of a constraint already on the
                    // table, whether the constraint came from INFORMATION_SCHEMA, the primary key
                    // pass or an earlier index.
                    if (IsUniqueConstraintAlreadyAddedOnColumns(table, index.Columns))
                    {
                        continue;
                    }

                    var unique = new UniqueConstraintEntity();
                    unique.IsUniqueIndexConstraint = true;
                    unique.Name = "Unique index";
                    // Uses the index's own Columns list; the reference is shared, not copied.
                    unique.Columns = index.Columns;
                    if (index.Columns.Count > 1)
                    {
                        unique.Group = group;
                        group++;
                    }

                    table.UniqueConstraints.Add(unique);
                }
            }
        }

        /// <summary>
        /// Compares without regard to order: the counts must be equal and every constraint column
        /// must be in the given list. A constraint (b, c) matches index columns [c, b], but not [b]
        /// or [b, c, d].
        /// </summary>
        private bool IsUniqueConstraintAlreadyAddedOnColumns(TableEntity table, List<ColumnEntity> columns)
        {
            foreach (var unique in table.UniqueConstraints)
            {
                if (unique.Columns.Count == columns.Count)
                {
                    bool same = true;
                    foreach (var uniqueColumn in unique.Columns)
                    {
                        if (!columns.Contains(uniqueColumn))
                        {
                            same = false;
                            break;
                        }
                    }

                    if (same)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        private List<IndexEntity> GetUniqueIndexes(TableEntity table)
        {
            // Primary key indexes are excluded, while unique indexes and indexes that back unique
            // constraints qualify.
            return table.Indexes.Where(i => !i.IsPrimaryKey && (i.IsUnique || i.IsUniqueConstraint)).ToList();
        }

        private void FillUniqueConstraintsByPrimaryKeys(DatabaseEntity db)
        {
            foreach (var table in db.Tables.Values)
            {
                // All columns flagged IsPrimaryKey form one constraint, in the order
                // table.Columns.Values yields them; a table with no such column gets none.
                var pks = table.Columns.Values.ToList().FindAll(x => x.IsPrimaryKey);
                if (pks.Count == 0)
                {
                    continue;
                }

                var unique = new UniqueConstraintEntity();
                unique.Columns = pks;
                unique.IsPrimaryKeyConstraint = true;
                unique.Name = "Primary key unique";
                table.UniqueConstraints.Add(unique);
            }
        }

        private void FillViewData(DatabaseEntity db)
        {
            // There is nothing to attach when the views were never loaded.
            if (db.Views == null)
            {
                return;
            }

            // Only entries whose key names a view are attached; the columns of other non-table
            // objects stay in the map.
            foreach (var nt in _notTableColumns)
            {
                if (db.Views.ContainsKey(nt.Key))
                {
                    var view = db.Views[nt.Key];
                    // The view takes the list instance from the map, so the details that
                    // GetColumnsDetails wrote into those column objects are visible through the
                    // view.
                    view.OutputColumnns = nt.Value;
                    foreach (var col in view.OutputColumnns)
                    {
                        col.View = view;
                    }
                }

            }
        }

        private void GetColumnsPlaceholders(DatabaseEntity db)
        {
            using (var conn = new SqlConnection(_connString))
            {
                conn.Open();
                // Ordered by schema, table and ordinal position, so each table's columns are
                // inserted in declared order.
                var cmdText = GetColumnsPlaceholderQuery();

                using (var cmd = GetSqlCommand(cmdText, conn))
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var column = new ColumnEntity();
                        // Type is parsed from DATA_TYPE; an unknown type name throws and ends the
                        // whole read.
                        column.Type = GetColumnDataType(reader);
                        column.Name = reader.GetString(reader.GetOrdinal("COLUMN_NAME"));

                        var fullName = GetTableFullName(reader, "TABLE_SCHEMA", "TABLE_NAME");
                        if (db.Tables.ContainsKey(fullName))
                        {
                            // Columns of loaded tables get a back-reference and go into the
                            // table's dictionary keyed by column name.
                            column.Table = db[fullName];
                            db[fullName].Columns.Add(column.Name, column);
                            continue;
                        }

                        // For tables-variables, table-valued functions
                        if (_notTableColumns.ContainsKey(fullName))
                        {
                            _notTableColumns[fullName].Add(column);
                        }
                        else
                        {
                            // The first column of an object starts its list, and later columns are
                            // appended in ordinal order.
                            _notTableColumns.Add(fullName, new List<ColumnEntity>() { column });
                        }
                    }
                }
            }
        }

        private void GetColumnsDetails(DatabaseEntity db)
        {
            using (var conn = new SqlConnection(_connString))
            {
                conn.Open();
                // Like GetTablesQuery, this query depends on the version; generated_always_type is
                // selected and read only for 2016 or later.
                var cmdText = GetColumnsDetailQuery(db.VersionYear);

                using (var cmd = GetSqlCommand(cmdText, conn))
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var columnName = reader.GetString(reader.GetOrdinal("COLUMN_NAME"));
                        var tableFullName = GetTableFullName(reader, "TABLE_SCHEMA", "TABLE_NAME");

                        // Rows are matched against both tables and views. A view's columns come
                        // from _notTableColumns, which is why this method runs only after the view
                        // task and after the placeholders are in place.
                        if (!db.Tables.ContainsKey(tableFullName) && !db.Views.ContainsKey(tableFullName))
                        {
                            AddExtendedLogMissinParent(tableFullName, "Column", columnName);
                            continue;
                        }

                        var column = GetColumnToFillWithDetails(db, tableFullName, columnName);
                        if (column == null)
                        {
                            // The result is null when a view has no placeholder column of that
                            // name, and the row is then ignored.
                            continue;
                        }

                        ReadDefaultValue(reader, column);

                        // INFORMATION_SCHEMA reports nullability as the text YES or NO.
                        column.IsNullable = reader.GetString(reader.GetOrdinal("IS_NULLABLE")) == "YES" ? true : false;
                        column.IsIdentity = reader.GetBoolean(reader.GetOrdinal("IS_IDENTITY"));
                        // IsRowVersion is taken from sys.columns.is_rowguidcol.
                        column.IsRowVersion = reader.GetBoolean(reader.GetOrdinal("IS_ROWGUIDCOL"));

                        // The LEFT JOIN to computed columns gives a NULL DEFINITION for ordinary
                        // columns.
                        if (reader["DEFINITION"] != DBNull.Value)
                        {
                            column.ComputedColumnDefinition = reader.GetString(reader.GetOrdinal("DEFINITION"));
                        }

                        // Both helpers depend on the Type set during the placeholder pass.
                        FillColumnMaxLength(column, reader);
                        FillColumnPrecision(reader, column);

                        if (db.VersionYear >= 2016)
                        {
                            // generated_always_type is a tinyint and is cast to
                            // GeneratedAlwaysType.
                            column.GeneratedAlwaysType = (GeneratedAlwaysType)reader.GetByte(reader.GetOrdinal("generated_always_type"));
                        }
                    }
                }
            }
        }

        private ColumnEntity GetColumnToFillWithDetails(DatabaseEntity db, string fullName, string columnName)
        {
            if (db.Tables.ContainsKey(fullName))
            {
                // Indexes the column dictionary directly, so a missing column name throws
                // KeyNotFoundException.
                return db.Tables[fullName].Columns[columnName];
            }

            if (_notTableColumns.ContainsKey(fullName))
            {
                // View columns are kept in a list, so the name is searched linearly, and a missing
                // name gives null.
                return _notTableColumns[fullName].FirstOrDefault(x => x.Name == columnName);
            }

            return null;
        }

        private string GetColumnsPlaceholderQuery()
        {
            // Reads only what is needed to create the column objects; the remaining properties are
            // filled later by GetColumnsDetails.
            return @"SELECT C.COLUMN_NAME,
		                     C.TABLE_SCHEMA, 
                             C.TABLE_NAME,
                             C.ORDINAL_POSITION,
                             C.DATA_TYPE
                      FROM INFORMATION_SCHEMA.COLUMNS C
                      ORDER BY TABLE_SCHEMA, TABLE_NAME, C.ORDINAL_POSITION";
        }

        private string GetColumnsDetailQuery(int year)
        {
            var cmdText = @"SELECT C.COLUMN_NAME,
		                             C.TABLE_SCHEMA, 
                                     C.TABLE_NAME,
                                     C.COLUMN_DEFAULT, 
                                     C.IS_NULLABLE,
                                     C.ORDINAL_POSITION,
                                     COL.IS_IDENTITY,
                                     C.CHARACTER_MAXIMUM_LENGTH,
                                     C.DATA_TYPE,
                                     COL.PRECISION,
                                     COL.SCALE,
                                     COL.IS_ROWGUIDCOL,
                                     CC.DEFINITION,
                                     COL.default_object_id ";

            if (year >= 2016)
            {
                cmdText += ", COL.generated_always_type ";
            }

            // Joins sys.columns by column name and then keeps only the row whose object id
            // resolves from this schema and table name, so each INFORMATION_SCHEMA column is
            // paired with its own sys.columns row.
            cmdText += @"FROM INFORMATION_SCHEMA.COLUMNS C
                       JOIN SYS.Columns COL ON COL.Name = C.COLUMN_NAME
					   LEFT JOIN SYS.COMPUTED_COLUMNS CC ON CC.OBJECT_ID = COL.OBJECT_ID AND CC.column_id = COL.column_id
                       WHERE COL.OBJECT_ID = OBJECT_ID(C.TABLE_SCHEMA + '.' + C.TABLE_NAME)";
            return cmdText;
        }

        private void FillColumnPrecision(SqlDataReader reader, ColumnEntity c)
        {
            // A NULL precision leaves Precision and Scale at their defaults.
            if (reader["PRECISION"] == DBNull.Value)
            {
                return;
            }

            // Decimal and Numeric columns get fixed values here, 32 and 10 or 20 and 6, instead of
            // the precision and scale declared in the database.
            if (c.Type == ColumnDataType.Decimal)
            {
                c.Precision = 32;
                c.Scale = 10;
                return;
            }

            if (c.Type == ColumnDataType.Numeric)
            {
                c.Precision = 20;
                c.Scale = 6;
                return;
            }

            // Every other type takes precision and scale from sys.columns, where both are tinyint.
            c.Precision = reader.GetByte(reader.GetOrdinal("PRECISION"));
            c.Scale = reader.GetByte(reader.GetOrdinal("SCALE"));
        }

        private void ReadDefaultValue(SqlDataReader reader, ColumnEntity c)
        {
            // The default's object id and its text are read independently, each only when it is
            // not NULL.
            if (reader["default_object_id"] != DBNull.Value)
            {
                c.DefaultValueObjectId = reader.GetInt32(reader.GetOrdinal("default_object_id"));
            }

            if (reader["COLUMN_DEFAULT"] != DBNull.Value)
            {
                // DefaultValue keeps the raw reader value, which is the default expression text as
                // INFORMATION_SCHEMA returns it.
                c.DefaultValue = reader["COLUMN_DEFAULT"];
            }
        }

        private void FillColumnMaxLength(ColumnEntity column, SqlDataReader reader)
        {
            if (reader["CHARACTER_MAXIMUM_LENGTH"] == DBNull.Value)
            {
                // Types without a character length, such as numbers and dates, get -1.
                column.MaxLength = -1;
                return;
            }

            column.MaxLength = reader.GetInt32(reader.GetOrdinal("CHARACTER_MAXIMUM_LENGTH"));
            // String columns of (max) size report -1, and text and ntext report a very large
            // length; both cases are clamped to VALUE_FOR_NVARCHAR_MAX and flagged. For example,
            // varchar(8000) becomes 4000 with IsMaxStringLength set, nvarchar(50) stays 50, and
            // varbinary(max) stays -1 without the flag because it is not a string type.
            if (IsStringType(column.Type))
            {
                if (column.MaxLength == -1 || column.MaxLength > VALUE_FOR_NVARCHAR_MAX)
                {
                    column.MaxLength = VALUE_FOR_NVARCHAR_MAX;
                    column.IsMaxStringLength = true;
                }
            }
        }

        private bool IsStringType(ColumnDataType type)
        {
            // Only these six character types count; binary types and xml do not.
            if (type == ColumnDataType.Char ||
                type == ColumnDataType.VarChar ||
                type == ColumnDataType.Text ||
                type == ColumnDataType.NChar ||
                type == ColumnDataType.NVarChar ||
                type == ColumnDataType.NText)
            {
                return true;
            }

            return false;
        }

        private void GetTriggers(DatabaseEntity db)
        {
            using (var conn = new SqlConnection(_connString))
            {
                conn.Open();
                // Uses the legacy sysobjects view for each trigger's owner and parent, joined to
                // sys.objects, sys.schemas and sys.sql_modules for the schema and the body.
                // OBJECTPROPERTY returns 1 or 0 for each flag.
                var cmdText = @"SELECT [so].[name] AS [trigger_name],
                              USER_NAME([so].[uid]) AS [trigger_owner],
                              OBJECTPROPERTY( [so].[id], 'ExecIsUpdateTrigger') AS [isupdate],
                              OBJECTPROPERTY( [so].[id], 'ExecIsDeleteTrigger') AS [isdelete],
                              OBJECTPROPERTY( [so].[id], 'ExecIsInsertTrigger') AS [isinsert],
                              OBJECTPROPERTY( [so].[id], 'ExecIsAfterTrigger') AS [isafter],
                              OBJECTPROPERTY( [so].[id], 'ExecIsInsteadOfTrigger') AS [isinsteadof],
                              OBJECTPROPERTY([so].[id], 'ExecIsTriggerDisabled') AS [disabled],
                              c.[definition] AS [Body],
                              OBJECT_NAME([so].[parent_obj]) as TABLE_NAME,
                              s.[name] AS SCHEMA_NAME,
                              [o].object_id
                       FROM sysobjects AS [so]
                       INNER JOIN sys.objects AS [o] ON [so].id = [o].object_id
					   INNER JOIN sys.schemas AS [s] ON [o].schema_id = [s].schema_id
                       INNER JOIN sys.sql_modules AS c ON [o].object_id = c.object_id
                       WHERE [so].[type] = 'TR'";

                using (var cmd = GetSqlCommand(cmdText, conn))
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var trigger = new TriggerEntity();
                        trigger.Name = reader.GetString(reader.GetOrdinal("trigger_name"));
                        var tableFullName = GetTableFullName(reader, "SCHEMA_NAME", "TABLE_NAME");

                        // Triggers whose parent is not a loaded table, such as triggers on views
                        // or on history tables, are logged and skipped.
                        if (!db.Tables.ContainsKey(tableFullName))
                        {
                            AddExtendedLogMissinParent(tableFullName, "Trigger", trigger.Name);
                            continue;
                        }

                        trigger.Body = reader.GetString(reader.GetOrdinal("Body"));
                        trigger.IsUpdate = reader.GetInt32(reader.GetOrdinal("isupdate")) == 1;
                        trigger.IsDelete = reader.GetInt32(reader.GetOrdinal("isdelete")) == 1;
                        trigger.IsInsert = reader.GetInt32(reader.GetOrdinal("isinsert")) == 1;
                        trigger.IsAfter = reader.GetInt32(reader.GetOrdinal("isafter")) == 1;
                        trigger.IsInsteadOf = reader.GetInt32(reader.GetOrdinal("isinsteadof")) == 1;
                        trigger.IsDisabled = reader.GetInt32(reader.GetOrdinal("disabled")) == 1;
                        trigger.ObjectId = reader.GetInt32(reader.GetOrdinal("object_id"));

                        db[tableFullName].Triggers.Add(trigger);
                    }
                }
            }
        }

        private void AddExtendedLogMissinParent(string fullName, string objectType, string objectName)
        {
            // Nothing is recorded unless the global DataLoader.UseExtendedLogs switch is on.
            if (!DataLoader.UseExtendedLogs)
            {
                return;
            }
            // The lock is needed because the trigger, index, dependency, constraint and
            // column-detail readers can call this at the same time from different tasks.
            lock (ExtendedLogs)
            {
                ExtendedLogs.Add($"Could not find parent table '{fullName}' for object {objectType}: '{objectName}'");
            }
        }

        private void GetSynonyms(DatabaseEntity db)
        {
            using (var conn = new SqlConnection(_connString))
            {
                conn.Open();

                // Reads user synonyms only; base_object_name is kept as the stored text and is not
                // resolved to a loaded object.
                var cmdText = @"
                    SELECT SYN.name,
                           SYN.OBJECT_ID,
                           SYN.schema_id,
                           SYN.base_object_name,
                           S.name AS SchemaName
                    FROM sys.synonyms SYN
                    JOIN sys.schemas S on SYN.Schema_id = S.schema_id
                    WHERE is_ms_shipped = 0 ";

                using (var cmd = GetSqlCommand(cmdText, conn))
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var synonym = new SynonymEntity();
                        synonym.Id = reader.GetInt32(reader.GetOrdinal("object_id"));
                        synonym.Schema = reader.GetString(reader.GetOrdinal("SchemaName"));
                        synonym.SchemaId = reader.GetInt32(reader.GetOrdinal("schema_id"));
                        synonym.Name = reader.GetString(reader.GetOrdinal("name"));
                        synonym.BaseObjectName = reader.GetString(reader.GetOrdinal("base_object_name"));

                        db.Synonyms.Add(synonym);
                    }
                }
            }
        }

        private void GetAllDbObjects(DatabaseEntity db)
        {
            using (var conn = new SqlConnection(_connString))
            {
                conn.Open();

                // Reads every user object of every type, not only tables; the type code and its
                // description are kept as text.
                var cmdText = @"
                    SELECT S.name AS SchemaName
	                      ,O.schema_id
	                      ,O.name
	                      ,O.object_id
	                      ,O.parent_object_id
	                      ,O.type
	                      ,O.type_desc
	                      ,O.create_date
	                      ,O.modify_date
                    FROM sys.all_objects O
                    JOIN sys.schemas S on O.Schema_id = S.schema_id
                    WHERE is_ms_shipped = 0 ";

                using (var cmd = GetSqlCommand(cmdText, conn))
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var obj = new DbObjectInfo();
                        obj.Name = reader.GetString(reader.GetOrdinal("name"));

                        // Names with '#' are skipped, as in GetTables.
                        if (IsTemporaryTable(obj.Name))
                        {
                            continue;
                        }

                        obj.DatabaseName = db.Name;
                        obj.DatabaseId = db.Id;
                        obj.Id = reader.GetInt32(reader.GetOrdinal("object_id"));
                        obj.SchemaName = reader.GetString(reader.GetOrdinal("SchemaName"));
                        obj.SchemaId = reader.GetInt32(reader.GetOrdinal("schema_id"));
                        if (reader["parent_object_id"] != DBNull.Value)
                        {
                            obj.ParentId = reader.GetInt32(reader.GetOrdinal("parent_object_id"));
                        }
                        obj.Type = reader.GetString(reader.GetOrdinal("type"));
                        obj.TypeDesc = reader.GetString(reader.GetOrdinal("type_desc"));
                        if (reader["create_date"] != DBNull.Value)
                        {
                            obj.CreateDate = reader.GetDateTime(reader.GetOrdinal("create_date"));
                        }
                        if (reader["modify_date"] != DBNull.Value)
                        {
                            obj.ModifyDate = reader.GetDateTime(reader.GetOrdinal("modify_date"));
                        }

                        var key = SharedHelper.GetFullName(obj.SchemaName, obj.Name);
                        // Keyed by the same schema-qualified name form that the table and view
                        // maps use.
                        db.AllDbObjects.Add(key, obj);
                    }
                }
            }
        }

        private SqlCommand GetSqlCommand(string cmdText, SqlConnection connection)
        {
            // Every command in this class gets its timeout from DataLoader.Timeout here.
            return new SqlCommand(cmdText, connection) { CommandTimeout = DataLoader.Timeout };
        }

        private ColumnDataType GetColumnDataType(DataRow row)
        {
            var typeName = row.Field<string>("DataTypeName");
            // The parse ignores case, so nvarchar maps to NVarChar; an unknown type name throws
            // ArgumentException.
            return (ColumnDataType)Enum.Parse(typeof(ColumnDataType), typeName, true);
        }

        private ColumnDataType GetColumnDataType(SqlDataReader reader)
        {
            var typeName = reader.GetString(reader.GetOrdinal("DATA_TYPE"));
            return (ColumnDataType)Enum.Parse(typeof(ColumnDataType), typeName, true);
        }

        private bool IsElementATable(DataRow row)
        {
            // Compares the row's fourth column, upper-cased, with VIEW; any other value counts as
            // a table.
            if (row[3].ToString().ToUpper() == "VIEW")
            {
                return false;
            }

            return true;
        }
    }
}
