/*
 * Keeps an in-memory cache of database schema snapshots, one per server and database pair, and
 * fills it either by reading the live schema through DbInformationDal or from the newest disk
 * snapshot written by FileCacheManager. ConnectToDatabase reads the server version first, because
 * GetDatabase takes it as input, then post-processes foreign keys and check constraints, stores
 * the snapshot and saves it to disk. Many public methods then look the snapshot up with the same
 * key and throw KeyNotFoundException if nothing was cached for that connection. Row counts and
 * identity values are refreshed on the cached entities and then copied onto the WPF entities.
 */
using DataLoaders.Entities.Db;
using DataLoaders.Helpers;
using DataLoaders.Mappers;
using DataLoaders.Sql;
using DataLoaders.SchemaComparison;
using SharedComponents.Common.Extensions;
using SharedComponents.Common.Logging;
using SharedComponents.WpfEntities;
using SharedComponents.WpfEntities.Base;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Threading.Tasks;
using SharedComponents.Common.Enums;

namespace DataLoaders
{
    public static class DataLoader
    {
        /// <summary>
        /// Keyed by GetConnStringKey, so connection strings that differ only in credentials or
        /// other options share one entry.
        /// </summary>
        private static Dictionary<string, DatabaseEntity> _databasesPerConnString = new Dictionary<string, DatabaseEntity>();
        /// <summary>
        /// Guards _databasesPerConnString in the methods that wrap their dictionary access in it.
        /// </summary>
        private static object _dbLock = new object();

        public static int Timeout { get; set; }

        public static bool UseExtendedLogs { get; set; } = false;

        public static ColumnEntity GetColumn(ColumnWpfEntity column)
        {
            return GetColumn(column.Table.Db.ConnectionString, column.Table.FullName, column.Name);
        }

        public static ColumnEntity GetColumn(string connectionString, string table, string column)
        {
            string connection = GetConnStringKey(connectionString);
            lock (_dbLock)
            {
                // The key must already be cached by ConnectToDatabase or GetCachedDatabase,
                // otherwise the dictionary indexer throws KeyNotFoundException.
                return _databasesPerConnString[connection][table][column];
            }
        }

        /// <summary>
        /// Builds progress data for row counting, where a null NumberOfExistingRows means not
        /// counted yet. Example: 10 tables and 5 views with 3 already counted give AllElements 15
        /// and 12 entries in ElementsToProcess. Returns an empty CountHelper when the database is
        /// not cached.
        /// </summary>
        public static CountHelper GetCountingProgress(string connectionString)
        {
            var result = new CountHelper();
            string connection = GetConnStringKey(connectionString);
            DatabaseEntity db;
            lock (_dbLock)
            {
                if (!_databasesPerConnString.TryGetValue(connection, out db))
                {
                    return result;
                }
            }

            // Only the dictionary lookup is locked; the tables and views are read after the lock
            // is released.
            result.AllElements = db.Tables.Count + db.Views.Count;

            FillElementsToProcessDuringCount(result, db.Tables.Values);
            FillElementsToProcessDuringCount(result, db.Views.Values);

            return result;
        }

        public static int GetDatabaseId(string connectionString)
        {
            string connection = GetConnStringKey(connectionString);
            return _databasesPerConnString[connection].Id;
        }

        /// <summary>
        /// Zeroes current, step and seed on every cached column, re-reads them on a thread-pool
        /// thread, then copies them onto matching WPF columns. Clearing first means any column the
        /// DAL refresh does not set ends up as 0 rather than keeping an old value.
        /// </summary>
        public static async Task RefreshCurrentIdentity(DatabaseWpfEntity dbWpf)
        {
            string connection = GetConnStringKey(dbWpf.ConnectionString);
            var db = _databasesPerConnString[connection];
            var dbInfoDal = new DbInformationDal(db.ConnectionString);
            ClearOldIdentityValues(db);

            await Task.Run(() => dbInfoDal.RefreshCurrentIdentity(db));
            FillTablesWithNewIdentityalues(dbWpf);
        }

        /// <summary>
        /// Marks the selected tables and views as uncounted by setting them to null, then counts
        /// tables before views. While the counts run, GetCountingProgress reports these objects as
        /// pending. A list for which IsEmpty is true refreshes everything; names are de-duplicated
        /// and matched case-insensitively.
        /// </summary>
        public static async Task RefreshExistingNumberOfRowsAsync(string connectionString, List<string> fullNameToRefresh = null)
        {
            string connection = GetConnStringKey(connectionString);
            DatabaseEntity db;
            lock (_dbLock)
            {
                db = _databasesPerConnString[connection];
            }
            var dbInfoDal = new DbInformationDal(connectionString);
            fullNameToRefresh = fullNameToRefresh?.Distinct().ToList();

            // GetValuesToRefresh can return a deferred Where query, so each result is enumerated
            // twice, once by the reset loop and once by the DAL, and the filter runs each time.
            var tablesToRefresh = GetValuesToRefresh(db.Tables.Values, fullNameToRefresh);
            var viewsToRefresh = GetValuesToRefresh(db.Views.Values, fullNameToRefresh);
            //Reset counter for tables to count
            foreach (var table in tablesToRefresh)
            {
                table.NumberOfExistingRows = null;
            }

            //Reset counter for views to count
            foreach (var view in viewsToRefresh)
            {
                view.NumberOfExistingRows = null;
            }

            //Refresh counts and wait to all tasks to finish
            await dbInfoDal.FillWithExistingNumberOfRowsAsync(tablesToRefresh);
            await dbInfoDal.FillWithExistingNumberOfRowsAsync(viewsToRefresh);
        }

        /// <summary>
        /// Lowercases both sides so that "dbo.Orders" matches "DBO.ORDERS". When the name list is
        /// empty, the input is returned unfiltered.
        /// </summary>
        private static IEnumerable<ICountableEntity> GetValuesToRefresh(IEnumerable<ICountableEntity> counableObjects, List<string> fullNameToRefresh)
        {
            if (fullNameToRefresh.IsEmpty())
            {
                return counableObjects;
            }

            var toRefresh = new HashSet<string>(fullNameToRefresh.Select(x => x.ToLower()));
            return counableObjects.Where(x => toRefresh.Contains(x.FullName.ToLower()));
        }

        /// <summary>
        /// Finds the database from the first entry's connection string, so all entries must belong
        /// to one database. Every cached table must have an entry with the same FullName or the
        /// indexer throws; UI tables that are not in the cache are left untouched.
        /// </summary>
        public static void FillTablesWithNewCountValues(Dictionary<string, TableWpfEntity> tables)
        {
            if (tables.Count == 0)
            {
                return;
            }

            string connection = GetConnStringKey(tables.Values.First().Db.ConnectionString);
            DatabaseEntity db;
            lock (_dbLock)
            {
                db = _databasesPerConnString[connection];
            }
            foreach (var table in db.Tables.Values)
            {
                tables[table.FullName].NumberOfExistingRows = table.NumberOfExistingRows;
            }
        }

        /// <summary>
        /// Same copy as FillTablesWithNewCountValues but for views, with the same one-database and
        /// matching-name requirements.
        /// </summary>
        public static void FillViewsWithNewCountValues(Dictionary<string, ViewWpfEntity> views)
        {
            if (views.Count == 0)
            {
                return;
            }

            string connection = GetConnStringKey(views.Values.First().Db.ConnectionString);
            DatabaseEntity db;
            lock (_dbLock)
            {
                db = _databasesPerConnString[connection];
            }
            foreach (var view in db.Views.Values)
            {
                views[view.FullName].NumberOfExistingRows = view.NumberOfExistingRows;
            }
        }

        /// <summary>
        /// Reads the version and the full schema, replaces the cached entry, records version, name
        /// and object counts in telemetry, and persists a snapshot to disk.
        /// </summary>
        public static TelemetryData ConnectToDatabase(string connectionString, bool getAllObjects)
        {
            var telemetry = new TelemetryData(true);
            //Add Version
            string dbVersion = GetDbVersion(connectionString);
            telemetry.Add("DbVersion", dbVersion, true);

            DatabaseEntity db = GetDatabaseSchemaInfo(connectionString, dbVersion, getAllObjects, telemetry);
            var connection = GetConnStringKey(connectionString);
            lock (_dbLock)
            {
                // Indexer assignment overwrites any earlier snapshot for the same server and
                // database.
                _databasesPerConnString[connection] = db;
            }

            //Add details from DB
            telemetry.Add("DbName", db.Name, true);
            telemetry.Add("Tables", db.Tables.Count, true);
            telemetry.Add("Views", db.Views.Count, true);
            // AllDbObjects may be null, in which case a null count is recorded.
            telemetry.Add("DbObjects", db.AllDbObjects?.Count, true);

            // SaveDb catches and logs its own exceptions, so a disk failure does not fail the
            // connect.
            FileCacheManager.SaveDb(new SqlConnectionStringBuilder(connectionString), db, telemetry);
            return telemetry;
        }

        /// <summary>
        /// Maps the cached snapshot without contacting the server; throws if nothing is cached for
        /// the key.
        /// </summary>
        public static CompareDatabase GetCachedDatabaseInfoToCompare(string connectionString)
        {
            string connection = GetConnStringKey(connectionString);
            return SchemaCompareMapper.Map(_databasesPerConnString[connection]);
        }

        /// <summary>
        /// Reads a fresh schema from the server on every call and leaves the cache untouched. Null
        /// telemetry means the DAL's extended logs are not attached.
        /// </summary>
        public static CompareDatabase GetDatabaseInfoToCompare(string connectionString)
        {
            string dbVersion = GetDbVersion(connectionString);
            return SchemaCompareMapper.Map(GetDatabaseSchemaInfo(connectionString, dbVersion, false, null));
        }

        /// <summary>
        /// Looks in memory first, then loads the newest disk snapshot when dbId is given and caches
        /// it, and returns null if neither has data. The disk read runs inside _dbLock, so other
        /// cache accesses wait for it. Foreign-key joins are filled on the mapped WPF model after
        /// the lock is released.
        /// </summary>
        public static DatabaseWpfEntity GetCachedDatabase(string connectionString, int? dbId = null)
        {
            DatabaseEntity db = null;
            lock (_dbLock)
            {
                var connProps = new SqlConnectionStringBuilder(connectionString);
                var connection = GetConnStringKey(connProps);
                //Load from memory
                if (_databasesPerConnString.ContainsKey(connection))
                {
                    db = _databasesPerConnString[connection];
                }
                //Load from disk
                else if (dbId != null)
                {
                    db = FileCacheManager.LoadDb(connProps, (int)dbId);
                    //If exist, Add to memory
                    if (db != null)
                    {
                        _databasesPerConnString.Add(connection, db);
                    }
                }

                //No data found
                if (db == null)
                {
                    return null;
                }
            }

            var dbWpf = new DatabaseMapper().Map(db);
            FillDependantTablesWithFks(dbWpf);
            return dbWpf;
        }

        private static string GetConnStringKey(string connectionString)
        {
            SqlConnectionStringBuilder connStringProps = new SqlConnectionStringBuilder(connectionString);
            return GetConnStringKey(connStringProps);
        }

        /// <summary>
        /// Lowercased "DataSource|InitialCatalog", e.g. Data Source=SQL01;Initial Catalog=Sales
        /// gives "sql01|sales"; all other connection options are ignored.
        /// </summary>
        private static string GetConnStringKey(SqlConnectionStringBuilder connectionString)
        {
            return (connectionString.DataSource + "|" + connectionString.InitialCatalog).ToLower();
        }

        /// <summary>
        /// Copies identity values only for tables and columns present in both models. It must run
        /// after the DAL refresh has filled the cached columns.
        /// </summary>
        private static void FillTablesWithNewIdentityalues(DatabaseWpfEntity dbWpf)
        {
            string connection = GetConnStringKey(dbWpf.ConnectionString);
            DatabaseEntity db = _databasesPerConnString[connection];
            foreach (TableWpfEntity tableWpf in dbWpf.Tables.Values)
            {
                if (db.Tables.ContainsKey(tableWpf.FullName))
                {
                    TableEntity table = db.Tables[tableWpf.FullName];
                    foreach (ColumnWpfEntity columnWpf in tableWpf.Columns.Values)
                    {
                        if (table.Columns.ContainsKey(columnWpf.Name))
                        {
                            var column = table.Columns[columnWpf.Name];
                            columnWpf.IdentityCurrent = column.IdentityCurrent;
                            columnWpf.IdentityStep = column.IdentityStep;
                            columnWpf.IdentitySeed = column.IdentitySeed;
                        }
                    }
                }
            }
        }

        private static void ClearOldIdentityValues(DatabaseEntity db)
        {
            foreach (var table in db.Tables.Values)
            {
                foreach (var column in table.Columns.Values)
                {
                    column.IdentityCurrent = 0;
                    column.IdentityStep = 0;
                    column.IdentitySeed = 0;
                }
            }
        }

        public static void FillDependantTablesWithFks(DatabaseWpfEntity db)
        {
            foreach (var table in db.Tables.Values)
            {
                foreach (var depTable in table.DependentTables)
                {
                    FillWithForeignKeys(depTable);
                }
            }
        }

        /// <summary>
        /// Keeps the table's FKs whose EndTwoColumn is one of the DependentColumns, then builds
        /// joins. An FK with no Group becomes a join of its own, and FKs that share a Group value
        /// go into one join. Example: FK A with no group plus B and C in group 1 give joins [A] and
        /// [B, C]. Joins is replaced on every call, so repeated calls do not pile up joins.
        /// </summary>
        private static void FillWithForeignKeys(DependentTableWpfEntity depTable)
        {
            depTable.AllFks = depTable.Table.ForeignKeys.Where(x => depTable.DependentColumns.Contains(x.EndTwoColumn)).ToList();
            depTable.Joins = new List<JoinEntity>();
            var groupedFks = new Dictionary<int, List<ForeignKeyWpfEntity>>();
            foreach (var fk in depTable.AllFks)
            {
                //If the foreignkey is ungrouped, a new join is created for that FK only
                if (fk.Group == null)
                {
                    depTable.Joins.Add(new JoinEntity(fk));
                    continue;
                }

                //If the group exist in the dictionary -> add fk to it
                if (groupedFks.ContainsKey(fk.Group.Value))
                {
                    groupedFks[fk.Group.Value].Add(fk);
                    continue;
                }
                //If the group doesn't exist in the dictionary -> create it an an FK
                else
                {
                    groupedFks.Add(fk.Group.Value, new List<ForeignKeyWpfEntity>() { fk });
                }
            }

            // Grouped joins are added after all the ungrouped ones.
            foreach (var groupedFk in groupedFks)
            {
                var joinEntity = new JoinEntity();
                foreach (var fk in groupedFk.Value)
                {
                    joinEntity.Fks.Add(fk);
                }

                depTable.Joins.Add(joinEntity);
            }
        }

        private static string GetDbVersion(string connectionString)
        {
            var dbInformationDal = new DbInformationDal(connectionString);
            return dbInformationDal.GetDbVersion();
        }

        /// <summary>
        /// Sets Server from the connection string's DataSource after grouping. Telemetry is null on
        /// the compare path, and then the extended logs are dropped.
        /// </summary>
        private static DatabaseEntity GetDatabaseSchemaInfo(string connectionString, string dbVersion, bool getAllObjects, TelemetryData telemetry)
        {
            var dbInformationDal = new DbInformationDal(connectionString);
            var db = dbInformationDal.GetDatabase(dbVersion, getAllObjects);
            if (telemetry != null)
            {
                telemetry.AdditionalNotSendLogs = dbInformationDal.ExtendedLogs;
            }

            ManageFkData(db);
            GroupCheckConstraints(db);
            var connStringData = new SqlConnectionStringBuilder(connectionString);
            db.Server = connStringData.DataSource;
            return db;
        }

        private static void ManageFkData(DatabaseEntity db)
        {
            GroupForeignKeys(db);
            ManageFkRelationships(db);
        }

        /// <summary>
        /// Classifies each FK in each table. A self-reference gets Hierarchy, an FK whose two end
        /// columns are both primary-key columns is held back, and the rest get OneToMany. The
        /// held-back FKs get OneToZero when they all share the same pair of tables; otherwise they
        /// all get OneToMany. Example: a table whose only PK-to-PK FK points to another table's PK
        /// gets OneToZero for it.
        /// </summary>
        private static void ManageFkRelationships(DatabaseEntity db)
        {
            foreach (var table in db.Tables.Values)
            {
                List<ForeignKeyEntity> pkfks = new List<ForeignKeyEntity>();
                foreach (var fk in table.ForeignKeys)
                {
                    //If pointed table is the same table a self join is required
                    if (fk.EndOneTable == fk.EndTwoTable)
                    {
                        fk.Relationship = ForeignKeyType.Hierarchy;
                        continue;
                    }

                    //If referenced column is part of the PK and also a FK is it a n..n
                    if (fk.EndOneColumn.IsPrimaryKey && fk.EndTwoColumn.IsPrimaryKey)
                    {
                        pkfks.Add(fk);
                        continue;
                    }

                    fk.Relationship = ForeignKeyType.OneToMany;
                }

                //WHen a pkfk exist it can be 1..n or n..n
                if (pkfks.Count != 0)
                {
                    //If al FK & FPK point to the same table it is a n..n
                    if (AreAllFkPKPointingTheSameTable(pkfks))
                    {
                        pkfks.ForEach(x => x.Relationship = ForeignKeyType.OneToZero);
                    }

                    //If all FK & FPK does not point to the same table it is a 1..n, just mark everythign as 1..n
                    else
                    {
                        pkfks.ForEach(x => x.Relationship = ForeignKeyType.OneToMany);
                    }
                }
            }
        }

        /// <summary>
        /// Compares every FK with the first. The caller only passes a non-empty list, since First()
        /// throws on an empty one.
        /// </summary>
        private static bool AreAllFkPKPointingTheSameTable(List<ForeignKeyEntity> pkfks)
        {
            return pkfks.All(x => x.EndOneTable == pkfks.First().EndOneTable && x.EndTwoTable == pkfks.First().EndTwoTable);
        }

        /// <summary>
        /// Numbers the check constraints that span more than one column 1, 2, 3 and so on,
        /// restarting for each table. Single-column constraints get no group number here.
        /// </summary>
        private static void GroupCheckConstraints(DatabaseEntity db)
        {
            foreach (var table in db.Tables.Values)
            {
                var constrWithMultipleCol = table.CheckConstraints.Where(c => c.Columns.Count > 1).ToList();
                int group = 1;
                foreach (var cc in constrWithMultipleCol)
                {
                    cc.Group = group;
                    group++;
                }
            }
        }

        /// <summary>
        /// Groups FKs by Name, and each name that appears on more than one FK entry of a table gets
        /// a shared number, starting at 1 for each table. Example: FK_A with 2 entries, FK_B with 1
        /// and FK_C with 3 give FK_A group 1 and FK_C group 2, and FK_B gets no group here.
        /// </summary>
        private static void GroupForeignKeys(DatabaseEntity db)
        {
            foreach (var table in db.Tables.Values)
            {
                List<IGrouping<string, ForeignKeyEntity>> groupedFks = table.ForeignKeys.GroupBy(fk => fk.Name).Where(g => g.Count() > 1).ToList();
                int group = 1;
                foreach (var groups in groupedFks)
                {
                    foreach (var fks in groups)
                    {
                        fks.Group = group;
                    }

                    group++;
                }
            }
        }

        private static void FillElementsToProcessDuringCount(CountHelper data, IEnumerable<ICountableEntity> elements)
        {
            foreach (var element in elements)
            {
                if (element.NumberOfExistingRows == null)
                {
                    data.ElementsToProcess.Add(element);
                }
            }
        }
    }
}
