/*
 * Persists schema snapshots as timestamped JSON files in a per-server, per-database folder under
 * the user's application data, and reads the newest one back. File names hold a local timestamp;
 * with the underscore removed, that stamp parses to a long key that orders versions, keeps only
 * the newest two, and discards a newest file older than 45 days. Reads and writes of file contents
 * take _fileLock, while deletions do not. SaveDb, LoadDb and LoadEf catch every exception, report
 * it to telemetry, and return null or nothing instead of throwing.
 */
using DataLoaders.Entities.Db;
using Newtonsoft.Json;
using SharedComponents.Common.Enums;
using SharedComponents.Common.Extensions;
using SharedComponents.Common.Logging;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;

namespace DataLoaders
{
    public static class FileCacheManager
    {
        public static readonly object _fileLock = new object();

        /// <summary>
        /// How many snapshot files are left after pruning.
        /// </summary>
        private const int NUMBER_OF_CACHED_DB_VERSIONS = 2;
        /// <summary>
        /// Age in days beyond which the newest file is deleted instead of loaded.
        /// </summary>
        private const int TOO_OLD_CACHE_DAYS = 45;

        /// <summary>
        /// Writes a file named after the current local time, then prunes the folder. Two saves
        /// within the same second use the same name, and the second overwrites the first.
        /// </summary>
        public static void SaveDb(SqlConnectionStringBuilder connString, DatabaseEntity database, TelemetryData data)
        {
            try
            {
                var path = GetCachePath(database);
                string fileName = GetTimeStampPostFix(DateTime.Now) + ".json";
                path = Path.Combine(path, fileName);

                var dir = Path.GetDirectoryName(path);
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }

                var config = new JsonSerializerSettings();
                config.ReferenceLoopHandling = ReferenceLoopHandling.Ignore;
                // With Objects handling, the serializer writes $id/$ref markers, so an object
                // reached from several places is written once.
                config.PreserveReferencesHandling = PreserveReferencesHandling.Objects;

                string serializedDb = JsonConvert.SerializeObject(database, config);
                // Estimates the size at two bytes per char, in decimal megabytes: 3,000,000 chars
                // gives 6.
                data.Add("DbCacheSizeMB", (decimal)serializedDb.Length * 2 / 1000000, true);

                lock (_fileLock)
                {
                    File.WriteAllText(path, serializedDb);
                }

                RemoveOldFilesVersion(dir);
            }
            catch (Exception ex)
            {
                Telemetry.Exception(ex, TelemetryGroup.EXCEPTIONS_MUST_BE_HANDLED, "DbCache");
            }
        }

        /// <summary>
        /// Deletes the lowest-keyed files until NUMBER_OF_CACHED_DB_VERSIONS remain, relying on the
        /// dictionary being built in ascending key order. Example: 5 files means the 3 oldest are
        /// deleted. Files whose names do not parse are never counted or deleted. A failed delete is
        /// logged and the loop continues.
        /// </summary>
        private static void RemoveOldFilesVersion(string directory)
        {
            var filesVersion = GetFilesSortedByDate(directory);
            if (filesVersion.Count == 0)
            {
                return;
            }

            var cachedVersionsToDelete = filesVersion.Count - NUMBER_OF_CACHED_DB_VERSIONS;
            if (cachedVersionsToDelete <= 0)
            {
                return;
            }

            var index = 0;
            foreach (var version in filesVersion)
            {
                if (index >= cachedVersionsToDelete)
                {
                    return;
                }
                else
                {
                    index++;
                }

                try
                {
                    File.Delete(version.Value);
                }
                catch (Exception ex)
                {
                    Telemetry.Exception(ex, TelemetryGroup.ERRORS, "DeleteOldCache");
                }
            }
        }

        /// <summary>
        /// Rebuilds the folder path from the catalog, the DataSource and the given id, in the same
        /// shape SaveDb derived from the full entity. Returns null for a missing folder, no usable
        /// file, empty content or any exception.
        /// </summary>
        public static DatabaseEntity LoadDb(SqlConnectionStringBuilder connString, int dbId)
        {
            try
            {
                var dbInfo = GetDbInfoFromDetails(connString, dbId);
                var path = GetCachePath(dbInfo);
                if (!Directory.Exists(path))
                {
                    return null;
                }

                string filePath = GetNewestFile(path);
                if (string.IsNullOrEmpty(filePath))
                {
                    return null;
                }

                var json = string.Empty;
                lock (_fileLock)
                {
                    json = File.ReadAllText(filePath);
                }

                if (string.IsNullOrEmpty(json))
                {
                    return null;
                }

                return JsonConvert.DeserializeObject<DatabaseEntity>(json);
            }
            catch (Exception ex)
            {
                Telemetry.Exception(ex, TelemetryGroup.EXCEPTIONS_MUST_BE_HANDLED, "DbCache");
                return null;
            }
        }

        /// <summary>
        /// Same lookup in the EF subfolder, but returns the raw JSON, and prunes that folder after
        /// a successful read.
        /// </summary>
        public static string LoadEf(SqlConnectionStringBuilder connString, int dbId)
        {
            try
            {
                var dbInfo = GetDbInfoFromDetails(connString, dbId);
                var path = GetEfCachePath(dbInfo);
                if (!Directory.Exists(path))
                {
                    return null;
                }

                string filePath = GetNewestFile(path);
                if (string.IsNullOrEmpty(filePath))
                {
                    return null;
                }

                var json = string.Empty;
                lock (_fileLock)
                {
                    json = File.ReadAllText(filePath);
                }

                if (string.IsNullOrEmpty(json))
                {
                    return null;
                }

                RemoveOldFilesVersion(path);
                return json;
            }
            catch (Exception ex)
            {
                Telemetry.Exception(ex, TelemetryGroup.EXCEPTIONS_MUST_BE_HANDLED, "EfCache");
                return null;
            }
        }

        /// <summary>
        /// Zero-padded year, month and day, an underscore, then 24-hour hour, minute and second, so
        /// numeric and chronological order agree.
        /// </summary>
        public static string GetTimeStampPostFix(DateTime date)
        {
            return $"{date.Year}{date.Month:00}{date.Day:00}_{date.Hour:00}{date.Minute:00}{date.Second:00}";
        }

        private static DatabaseEntity GetDbInfoFromDetails(SqlConnectionStringBuilder connString, int dbId)
        {
            return new DatabaseEntity()
            {
                Name = connString.InitialCatalog,
                Id = dbId,
                Server = connString.DataSource
            };
        }

        /// <summary>
        /// Takes the highest key. If that file is older than the cutoff, it is deleted and null is
        /// returned, and older files are not tried as a fallback.
        /// </summary>
        private static string GetNewestFile(string directory)
        {
            var filesVersion = GetFilesSortedByDate(directory);
            if (filesVersion.Count == 0)
            {
                return null;
            }

            var file = filesVersion.Last();
            var tooOld = GetTooOldDate();
            if (tooOld.HasValue && file.Key < tooOld)
            {
                try
                {
                    File.Delete(file.Value);
                    return null;
                }
                catch (Exception ex)
                {
                    Telemetry.Exception(ex, TelemetryGroup.ERRORS, "DeleteOldCache");
                    return null;
                }
            }

            return file.Value;
        }

        /// <summary>
        /// Cutoff in the same 14-digit form as file keys, so the two compare directly. If parsing
        /// fails, the result is null and GetNewestFile skips the age check.
        /// </summary>
        private static long? GetTooOldDate()
        {
            long date = 0;
            var text = GetTimeStampPostFix(DateTime.Now.AddDays(-1 * TOO_OLD_CACHE_DAYS));
            text = text.Replace("_", "");
            if (long.TryParse(text, out date))
            {
                return date;
            }

            return null;
        }

        /// <summary>
        /// Joins the first two underscore-separated parts and ignores any further ones. A name with
        /// fewer than two parts gives an empty string, which fails to parse and so excludes the
        /// file.
        /// </summary>
        private static string GetDateKeyFromPath(string fullPath)
        {
            var name = Path.GetFileNameWithoutExtension(fullPath);
            string[] parts = name.Split(new char[] { '_' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts != null && parts.Length >= 2)
            {
                return parts[0] + parts[1];
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// A second file with the same key makes Add throw ArgumentException, which the public
        /// callers' catch blocks report.
        /// </summary>
        private static Dictionary<long, string> GetFilesSortedByDate(string directory)
        {
            var sortedDict = new Dictionary<long, string>();
            // GetFiles returns only files, so the EF subfolder is never pruned along with the main
            // snapshots.
            var filesPatch = Directory.GetFiles(directory);
            if (filesPatch.IsEmpty())
            {
                return sortedDict;
            }

            foreach (var f in filesPatch)
            {
                if (long.TryParse(GetDateKeyFromPath(f), out var key))
                {
                    sortedDict.Add(key, f);
                }
            }

            sortedDict = sortedDict.OrderBy(x => x.Key).ToDictionary(k => k.Key, v => v.Value);
            return sortedDict;
        }

        public static string GetEfCachePath(DatabaseEntity db)
        {
            return Path.Combine(GetCachePath(db), "EF");
        }

        /// <summary>
        /// Builds ApplicationData, a fixed folder, the server, then the database name with "_" and
        /// the id appended to that same segment. Example: server host\SQLEXPRESS, database Sales,
        /// id 7 ends in host_SQLEXPRESS\Sales_7.
        /// </summary>
        public static string GetCachePath(DatabaseEntity db)
        {
            string server = ReplaceInvalidChars(db.Server);
            string dbName = ReplaceInvalidChars(db.Name);
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Weldarex", server, dbName) + "_" + db.Id;
        }

        /// <summary>
        /// Splits on every invalid file-name char and rejoins with "_", so each such char becomes
        /// one underscore.
        /// </summary>
        private static string ReplaceInvalidChars(string filename)
        {
            return string.Join("_", filename.Split(Path.GetInvalidFileNameChars()));
        }
    }
}
