using DataGenerator.Helpers;
using DataLoaders.Sql;
using Newtonsoft.Json;
using SharedComponents.Common.Enums;
using SharedComponents.WpfEntities;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace DataGenerator.Common.Helper
{
    /// <summary>
    /// Layout of the script folder (what the script generation writes and the execution reads back),
    /// paths on the SQL Server host and the zip archives that hold saved data.
    /// </summary>
    public static class ScriptHelper
    {
        public const string GLOBALLY_REUSED_FILES_FOLDER = "GloballyReusedFiles";
        public const string GLOBAL_INFO_FILE = "GlobalInfo.json";
        public const string TABLE_INFO_FILE = "TableInfo.json";
        public const string DB_SCHEMA_FILE = "DbSchema.zip";
        public const string DISABLED_INDEXES_FILE = "Disabled_Indexes.json";
        public const string DELETE_SCRIPT_FILE = "Delete_Script.sql";
        public const string PRE_SCRIPT_FILE = "Pre_Script.sql";
        public const string POST_SCRIPT_FILE = "Post_Script.sql";
        public const string PRE_SCRIPT_TRIGGERS_FILE = "Pre_Script_Triggers.txt";
        public const string POST_SCRIPT_TRIGGERS_FILE = "Post_Script_Triggers.txt";
        public const string INSERT_SCRIPT_FILE = "Insert_Script.txt";
        public const string UPDATE_SCRIPT_FILE = "Update_Script.txt";
        public const string INSERT_SCRIPT_ZIP_FILE = "Insert_Script.zip";
        public const string UPDATE_SCRIPT_ZIP_FILE = "Update_Script.zip";
        public const string UPDATE_TABLE_DEPENDANT_SCRIPT_ZIP_FILE = "Update_Table_Dependant_Script.zip";

        /// <summary>
        /// This is the only entry that AddArchiveEntryToByteArray writes. Reading takes the first
        /// entry whatever its name.
        /// </summary>
        private const string ARCHIVE_ENTRY_NAME = "Data.json";

        /// <summary>
        /// Files of the main script folder that the generation writes.
        /// </summary>
        private static readonly string[] MainFolderFiles =
        {
            GLOBAL_INFO_FILE, DB_SCHEMA_FILE, DISABLED_INDEXES_FILE, DELETE_SCRIPT_FILE, PRE_SCRIPT_FILE,
            POST_SCRIPT_FILE, PRE_SCRIPT_TRIGGERS_FILE, POST_SCRIPT_TRIGGERS_FILE
        };

        #region Script folder

        public static string GetDefaultPathToScriptFolder()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "DataGenerator", "Scripts");
        }

        public static string GetPathToScriptFolder()
        {
            return Settings.ScriptFolder;
        }

        /// <summary>
        /// Deletes what the generation writes into the script folder: table folders, reused files and the main files.
        /// </summary>
        public static void ClearScriptFolder()
        {
            string folder = GetPathToScriptFolder();
            if (!Directory.Exists(folder))
            {
                return;
            }

            foreach (string directory in Directory.GetDirectories(folder))
            {
                string name = Path.GetFileName(directory);
                // Table folders are named [schema].[table], so only those folders and the reused
                // files folder are removed. Any other folder is kept.
                if (name.StartsWith("[") || name == GLOBALLY_REUSED_FILES_FOLDER)
                {
                    Directory.Delete(directory, true);
                }
            }

            foreach (string file in MainFolderFiles)
            {
                // File.Delete does not throw for a missing file, so main files that were never
                // written are skipped.
                File.Delete(Path.Combine(folder, file));
            }
        }

        public static string GetPathToDbSchema()
        {
            return Path.Combine(GetPathToScriptFolder(), DB_SCHEMA_FILE);
        }

        public static string GetGlobalInfoFilePath()
        {
            return Path.Combine(GetPathToScriptFolder(), GLOBAL_INFO_FILE);
        }

        public static string GetDisabledIndexesFilePath()
        {
            return Path.Combine(GetPathToScriptFolder(), DISABLED_INDEXES_FILE);
        }

        public static string GetPathForGloballyReusedFilesFolder(string fileName)
        {
            return Path.Combine(GetPathToScriptFolder(), GLOBALLY_REUSED_FILES_FOLDER, fileName);
        }

        /// <summary>
        /// Column folders with reused files (and the records that use them) of all tables.
        /// </summary>
        public static string[] GetAllDirectoriesWithReuseFolder()
        {
            // Searches every level, so the reuse column folders inside all table folders are
            // found.
            return Directory.GetDirectories(GetPathToScriptFolder(), GlobalReuseFileStorage.REUSE_COLUMN_FOLDER_PREFIX + "*", SearchOption.AllDirectories);
        }

        public static string[] GetAllDirectoriesWithReuseColumnFoldersForTable(TableWpfEntity table)
        {
            // Looks only at direct subfolders. It throws if the table folder does not exist.
            return Directory.GetDirectories(GetScriptFilePath(table, string.Empty), GlobalReuseFileStorage.REUSE_COLUMN_FOLDER_PREFIX + "*");
        }

        /// <summary>
        /// Path of a file in the table's folder ([schema].[table]).
        /// </summary>
        public static string GetScriptFilePath(TableWpfEntity table, string fileName)
        {
            return Path.Combine(GetPathToScriptFolder(), table.FullName, fileName);
        }

        public static string GetInsertScriptPathWithFileName(TableWpfEntity table)
        {
            return GetScriptFilePath(table, INSERT_SCRIPT_FILE);
        }

        public static string GetInsertScriptZipFilePath(TableWpfEntity table)
        {
            return GetScriptFilePath(table, INSERT_SCRIPT_ZIP_FILE);
        }

        public static string GetUpdateScriptPathWithFileName(TableWpfEntity table)
        {
            return GetScriptFilePath(table, UPDATE_SCRIPT_FILE);
        }

        public static string GetUpdateScriptZipFilePath(TableWpfEntity table)
        {
            return GetScriptFilePath(table, UPDATE_SCRIPT_ZIP_FILE);
        }

        public static string GetUpdateTableDependantScriptZipFilePath(TableWpfEntity table)
        {
            return GetScriptFilePath(table, UPDATE_TABLE_DEPENDANT_SCRIPT_ZIP_FILE);
        }

        public static GlobalInfoFile GetGlobalInfoFile()
        {
            // File.ReadAllText throws when the file is missing, so this needs a generated script
            // folder.
            return JsonConvert.DeserializeObject<GlobalInfoFile>(File.ReadAllText(GetGlobalInfoFilePath()));
        }

        public static TableInfoFile GetTableInfoFile(TableWpfEntity table)
        {
            return JsonConvert.DeserializeObject<TableInfoFile>(File.ReadAllText(GetScriptFilePath(table, TABLE_INFO_FILE)));
        }

        public static List<IndexHelperDto> GetIndexesToDisable()
        {
            return JsonConvert.DeserializeObject<List<IndexHelperDto>>(File.ReadAllText(GetDisabledIndexesFilePath()));
        }

        public static bool IsIncludedDisabledIndexesFile()
        {
            // The file's presence alone tells the execution that indexes are to be disabled.
            return File.Exists(GetDisabledIndexesFilePath());
        }

        public static bool IsIncludedDeleteScript()
        {
            return File.Exists(Path.Combine(GetPathToScriptFolder(), DELETE_SCRIPT_FILE));
        }

        public static bool HasBinariesToUpdate()
        {
            return GetAllDirectoriesWithReuseFolder().Any();
        }

        #endregion

        #region Paths on the SQL Server host

        public static string GetBackupPath()
        {
            // The name is stamped to the second, so two backups taken in the same second get the
            // same name.
            return Path.Combine(GetPathOnSqlServer(), "Backups", "DataGenerator_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".bak");
        }

        /// <summary>
        /// Path of the Extended Events files without extension; its folder is deleted when profiling ends.
        /// </summary>
        public static string GetProfilingTracesPath()
        {
            return Path.Combine(GetPathOnSqlServer(), "Profiling", "DataGeneratorTraces");
        }

        private static string GetPathOnSqlServer()
        {
            // These paths are on the SQL Server machine: the configured remote path, or the local
            // common application data folder when the server runs locally.
            if (Settings.RemoteServer)
            {
                return Settings.RemoteServerPath;
            }

            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "DataGenerator");
        }

        #endregion

        #region Script lines

        /// <summary>
        /// Beginning of an INSERT statement with a column list: the columns, ") VALUES (", the values and ");" follow.
        /// </summary>
        public static string GetInsertIntoTableScriptPart(string tableFullName)
        {
            return "INSERT INTO " + tableFullName + " (";
        }

        /// <summary>
        /// Turns a line of an insert or update script into a statement. Lines in full notation are statements already;
        /// short insert lines hold the values (or the columns, ") VALUES (" and the values), short update lines the SET part.
        /// </summary>
        public static string GetOperationFormattedLine(string line, TableWpfEntity table, GlobalInfoFile globalInfo, OperationType operation)
        {
            // Every result ends with a new line. For example, for [dbo].[T] the insert line "1,
            // 'a'" becomes "INSERT INTO [dbo].[T] VALUES (1, 'a');".
            if (globalInfo.UseFullScriptNotation)
            {
                return line + Environment.NewLine;
            }

            if (operation == OperationType.Update)
            {
                return "UPDATE " + table.FullName + " SET " + line + ";" + Environment.NewLine;
            }

            // A short line that starts with "[" begins with a column name, so it gets the form
            // with a column list.
            if (line.StartsWith("["))
            {
                return GetInsertIntoTableScriptPart(table.FullName) + line + ");" + Environment.NewLine;
            }

            return "INSERT INTO " + table.FullName + " VALUES (" + line + ");" + Environment.NewLine;
        }

        public static string GenerateIndexScript(string columns, string includedColumns, string tableFullName)
        {
            return new SqlCommandsGenerator().GenerateIndexScript(columns, includedColumns, tableFullName);
        }

        #endregion

        #region Archives

        /// <summary>
        /// Zip archive with the data as its only entry.
        /// </summary>
        public static byte[] AddArchiveEntryToByteArray(string data)
        {
            using (var stream = new MemoryStream())
            {
                // leaveOpen keeps the stream usable after the archive is disposed. The archive
                // must be disposed before ToArray, because it finishes writing the zip on dispose.
                using (var archive = new ZipArchive(stream, ZipArchiveMode.Create, true))
                using (var writer = new StreamWriter(archive.CreateEntry(ARCHIVE_ENTRY_NAME).Open()))
                {
                    writer.Write(data);
                }

                return stream.ToArray();
            }
        }

        public static string LoadArchiveEntryFromByteArray(byte[] data)
        {
            return LoadArchiveEntry(new MemoryStream(data));
        }

        public static string LoadArchiveEntryFromFile(string path)
        {
            return LoadArchiveEntry(File.OpenRead(path));
        }

        private static string LoadArchiveEntry(Stream stream)
        {
            // Disposing the archive also disposes the given stream. Only the first entry is read,
            // and an archive with no entries throws.
            using (var archive = new ZipArchive(stream, ZipArchiveMode.Read))
            using (var reader = new StreamReader(archive.Entries[0].Open()))
            {
                return reader.ReadToEnd();
            }
        }

        #endregion
    }
}
