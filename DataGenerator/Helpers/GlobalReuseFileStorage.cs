using DataGenerator.Common.Helper;
using DataGenerator.Entities;
using DataGenerator.Entities.Generators;
using DataGenerator.Operations;
using DataGenerator.ViewModel.Columns;
using DataGenerator.ViewModel.Generators.Base;
using DataGenerator.ViewModel.Generators.BinaryGen;
using DataGenerator.ViewModel.StartUp;
using SharedComponents.Common.Helpers;
using SharedComponents.DataContainers.Common;
using SharedComponents.WpfEntities;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;

namespace DataGenerator.Helpers
{
    /// <summary>
    /// This class is used for files reuse feature.
    /// It stores reused files to the given location and also store information about which record contains which file.
    /// </summary>
    public static class GlobalReuseFileStorage
    {
        public const string REUSE_COLUMN_FOLDER_PREFIX = "ReuseFile_";
        public const string ZIP_EXTENSION = ".zip";
        private const string TXT_EXTENSION = ".txt";
        private static readonly object _isWorkingLock = new object();
        /// <summary>
        /// Maps each per-column text file path to the key conditions of the rows that use that
        /// file. The lines are written out by AppendUpdateScripts.
        /// </summary>
        private static Dictionary<string, List<string>> _fileWithPkValues;
        /// <summary>
        /// Taken when CleanData runs, so record indices stay consistent for the whole run.
        /// </summary>
        private static int _batchSize;

        /// <summary>
        /// Keys of already stored files.
        /// Used only for Binary and File columns with reuse flag and without reuse folder specified.
        /// </summary>
        private static HashSet<string> _fileKeys;

        /// <summary>
        /// Checks whether reuse and generate with update flag is checked on given generator which is about to apply new value 
        /// </summary>
        /// <typeparam name="T">Type of generator ViewModel</typeparam>
        /// <typeparam name="V">Type of generator Entity</typeparam>
        /// <param name="gen">Generator which will be checked</param>
        /// <returns>True when reuse mode is on, false otherwise</returns>
        public static bool ShouldReuseAndGenerateOnUpdate<T,V>(BaseColumnGeneratorViewModel<T,V> gen) where T : BinaryViewModel where V : BaseGeneratorEntity, new()
        {
            // Previews never write reuse files, even when the flag is set.
            return gen.ParentVM.ReuseAndGenerateOnUpdate && !gen.IsPreviewing;
        }


        /// <summary>
        /// Cleans dictionary for appending reused files entities
        /// </summary>
        public static void CleanData()
        {
            // Must run before any file is saved, because the collections are null until then and
            // the methods lock on them.
            _fileWithPkValues = new Dictionary<string, List<string>>();
            _batchSize = Settings.BatchSize;
            _fileKeys = new HashSet<string>();
        }

        /// <summary>
        /// Saves the randomly generated file and stores the information about the file into the memory dictionary
        /// </summary>
        /// <param name="bytes">Array of bytes of the file</param>
        /// <param name="gen">File generator instance</param>
        /// <param name="batchIndex">Index into a single batch of operations</param>
        /// <param name="indexOfFile">Index of the generated file</param>
        /// <returns>Null or 0, based on whether column is nullable or not</returns>
        public static string SaveRandomFile(byte[] bytes, BinaryRandomGeneratorViewModel gen, int batchIndex, int indexOfFile)
        {
            // Every random file shares this name. The key adds the size limits and indexOfFile, so
            // each index gets its own stored file and repeats of that index reuse it.
            string fileName = "Generated_File.dat";
          
            string key = CreateFileKeyHash(fileName, null, gen.Data.MinSize, gen.Data.MaxSize, indexOfFile);
            return SaveFileFromValue(gen.ParentVM, batchIndex, fileName, bytes, key);
        }

        /// <summary>
        /// Saves the given file from value generator as fail and stores the information about the file into the memory dictionary
        /// </summary>
        /// <param name="binaryVM">Parent VM</param>
        /// <param name="value">Base64/hex string file representation</param>
        /// <param name="batchIndex">Index into a single batch of operations</param>
        /// <returns>Null or 0, based on whether column is nullable or not</returns>
        public static string SaveFileFromValue(BinaryViewModel binaryVM, string value, int batchIndex)
        {
            string fileName = "From_Value_File.dat";
           
            var bytes = Converter.ConvertBinaryStringRepresentationToByteArray(value);
            // The key includes the value itself, so identical values share one stored file.
            string key = CreateFileKeyHash(fileName, value, null, null, null);
            return SaveFileFromValue(binaryVM, batchIndex, fileName, bytes, key);
        }

        public static string GetFilePathWithoutZipExtension(string path)
        {
            // Expects path to end in ".zip": "a/b.dat.zip" gives "a/b.dat".
            return path.Substring(0, path.Length - ZIP_EXTENSION.Length);
        }
        /// <summary>
        /// Saves the given file, zip it if necessary
        /// </summary>
        /// <param name="path">Path to file</param>       
        /// <param name="batchIndex">Index into a single batch of operations</param>
        /// <returns>Placeholder result.(Based on column settings - NULL or zero)</returns>
        public static string SaveFileFromPath(BinaryViewModel binaryVM, string path, int batchIndex)
        {

            if (string.IsNullOrEmpty(path))
            {
                // With no file there is no record to store, so the column simply gets NULL.
                return "NULL";
            }
            string key = CreateFileKeyHash(path, null, null, null, null);
            ReuseFileData data = GetReuseData(path, key);

            // AlreadyExist covers keys seen in this run. File.Exists inside the lock also covers
            // files already on disk, and the lock keeps two threads from writing the same
            // destination.
            if (!data.AlreadyExist)
            {
                lock (_isWorkingLock)
                {
                    if (!File.Exists(data.DestinationPath))
                    {
                        EnsureDirectory(data.DestinationPath);
                        // The archive holds one entry named after the original file.
                        // UnzipFileForReuse later extracts it into a folder named after the
                        // archive without ".zip".
                        if (Settings.ZipScript)
                        {
                            using (var archive = ZipFile.Open(data.DestinationPathZip, ZipArchiveMode.Create))
                            {                                
                                archive.CreateEntryFromFile(path, data.OriginalFileNameWithExtension);
                            }
                        }
                        else
                        {
                            File.Copy(path, data.DestinationPath);
                        }                        
                    }                    
                }
            }

            CreateAndStoreRecordIdsForFile(binaryVM, batchIndex, data);
            return ReturnPlaceHolder(binaryVM.Column);
        }

        public static string UnzipFileForReuse(string path)
        {
            lock (_isWorkingLock)
            {
                var dir = GetFilePathWithoutZipExtension(path);
                // Extracted only once; later calls reuse the existing folder.
                if(!Directory.Exists(dir))
                {
                    ZipFile.ExtractToDirectory(path, dir);
                }
                return GetPathToUnzippedReuseFileInsideDirectory(dir);
            }
        }
      
        public static string ReturnPlaceHolder(ColumnWpfEntity column)
        {
            if (column.IsNullable)
            {
                return "NULL";
            }

            return "0";
        }

        /// <summary>
        /// Method is called at the end of the script file generation and appends all records with reused file into particular txt file.
        /// </summary>
        public static void AppendUpdateScripts()
        {
            // Locks the same object as CreateAndStoreRecordIdsForFile, so no record is added while
            // files are written. Each list is cleared after writing so a later call does not
            // append it twice, but the keys remain.
            lock(_fileWithPkValues)
            {
                foreach (KeyValuePair<string, List<string>> path in _fileWithPkValues)
                {
                    var folderPath = Path.GetDirectoryName(path.Key);

                    if (!Directory.Exists(folderPath))
                    {
                        Directory.CreateDirectory(folderPath);
                    }

                    File.AppendAllLines(path.Key, path.Value);
                    path.Value.Clear();
                }
            }
            
        }

        private static string GetPathToUnzippedReuseFileInsideDirectory(string dir)
        {
            string[] files = Directory.GetFiles(dir);
            // Takes the first file, because the archive written by SaveFileFromPath holds a single
            // entry.
            return Path.Combine(dir, files[0]);
        }

        private static string SaveFileFromValue(BinaryViewModel binaryVM, int batchIndex, string fileName, byte[] bytes, string key)
        {
            
            var data = GetReuseData(fileName, key);

            if (!data.AlreadyExist)
            {
                lock (_isWorkingLock)
                {
                    if (!File.Exists(data.DestinationPath))
                    {
                        EnsureDirectory(data.DestinationPath);
                        File.WriteAllBytes(data.DestinationPath, bytes);
                    }
                }
            }
            CreateAndStoreRecordIdsForFile(binaryVM, batchIndex, data);
            return ReturnPlaceHolder(binaryVM.Column);
        }
       
        public static string[] GetAllReusedZipFiles()
        {
            return Directory.GetFiles(Path.Combine(ScriptHelper.GetPathToScriptFolder(), ScriptHelper.GLOBALLY_REUSED_FILES_FOLDER), $"*{ZIP_EXTENSION}", SearchOption.TopDirectoryOnly);
        }

        private static void EnsureDirectory (string path)
        {
            var directory = Path.GetDirectoryName(path);
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }
        }

        /// <summary>
        /// Creates update script with primary key values and stores it in dictionary which is used at the end of the script to apply changes.
        /// </summary>
        /// <param name="binaryVM">Binary VM</param>
        /// <param name="batchIndex">Index into a single batch of records</param>
        /// <param name="data">Reuse File Data</param>
        private static void CreateAndStoreRecordIdsForFile(BinaryViewModel binaryVM, int batchIndex, ReuseFileData data)
        {
            var vals = GetPkValuesForRecord(binaryVM, batchIndex);
            string value = CreateRowWithPKValues(vals);
            var dir = GetReuseColumnFolder(binaryVM);
            if(!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }

            // The stored file name with ".txt" added, so each stored file has one record list per
            // column folder.
            var filePath = Path.Combine(dir, data.FileName) + TXT_EXTENSION;

            lock (_fileWithPkValues)
            {
                if (_fileWithPkValues.ContainsKey(filePath))
                {
                    _fileWithPkValues[filePath].Add(value);
                }
                else
                {
                    // The first condition for a file drops its leading "OR ", so the lines join
                    // into a valid condition: "(Id = 1)" then "OR (Id = 2)".
                    value = value.Substring("OR ".Length);
                    _fileWithPkValues.Add(filePath, new List<string> { value });
                }
            }
        }

        /// <summary>
        /// Returns primary key values for current record
        /// </summary>
        /// <param name="binaryVM">Binary VM</param>
        /// <param name="batchIndex">Index into a single batch of records</param>
        /// <returns>List of primary key values with valid names</returns>
        private static List<ValueEntity> GetPkValuesForRecord(BinaryViewModel binaryVM, int batchIndex)
        {
            var totalIndex = GetTotalOperationNumber(binaryVM, batchIndex);
            return MainWindowViewModel.Instance.InsertVM.PkHelper.GetPrimaryKeyValues(binaryVM.Column.Table, totalIndex);
        }

        private static string CreateRowWithPKValues(List<ValueEntity> pks)
        {
            var sb = new StringBuilder();
            sb.Append("OR (");
            foreach (var value in pks)
            {
                string valueString = BaseOperation.GetValue(value);
                sb.Append(value.Column.Name + " = " + valueString);
                // " AND " goes only between conditions. The check compares against the last list
                // item by reference.
                if (value != pks.Last())
                {
                    sb.Append(" AND ");
                }

            }

            sb.Append(")");
            return sb.ToString();
        }

        /// <summary>
        /// Helper method to count total index of the current operation
        /// </summary>
        /// <param name="binaryVM">Binary VM</param>
        /// <param name="batchIndex">Index into a single batch of records</param>
        /// <returns>Total index of the current operation</returns>
        private static int GetTotalOperationNumber(BinaryViewModel binaryVM, int batchIndex)
        {
            // Example: batch 3 with a batch size of 1000 and batchIndex 5 gives record 3005.
            return binaryVM.BatchNumber * _batchSize + batchIndex;
        }

        /// <summary>
        /// Returns a path to reuse file folder
        /// </summary>
        /// <param name="binaryVM">Column binary VM</param>
        /// <returns>Path to reuse folder</returns>
        private static string GetReuseColumnFolder(BinaryViewModel binaryVM)
        {          
            return ScriptHelper.GetScriptFilePath(binaryVM.Column.Table, $"{REUSE_COLUMN_FOLDER_PREFIX}{binaryVM.Column.Name }");
        }

        /// <summary>
        /// Used for reuse file folders, when user do not specify reuse path.
        /// File will be stored to the folder specified by this path and consecutive files with the same key will be considered as already stored and will not be stored again.
        /// </summary>
        private static string CreateFileKeyHash(string path, string value, string minSize, string maxSize, int? indexOfFile)
        {
            // Null parts become empty. SaveRandomFile with sizes 10 and 20 and index 2 gives
            // "Generated_File.dat||10|20|2".
            return $"{path}|{value}|{minSize}|{maxSize}|{indexOfFile}";
        }

        private static ReuseFileData GetReuseData (string path, string key)
        {
            var data = new ReuseFileData();
            // Dashes are removed from the hash so it can be used in a file name.
            data.Hash = CommonHelper.GetStringSha256Hash(key).Replace("-", string.Empty);
            lock (_fileKeys)
            {
                // HashSet.Add returns false for a key already seen, which marks the file as
                // stored.
                data.AlreadyExist = !_fileKeys.Add(data.Hash);
            }
            data.OriginalFileName = Path.GetFileNameWithoutExtension(path);
            data.OriginalFileNameWithExtension = Path.GetFileName(path);
            data.Extension = Path.GetExtension(path);
            // Example: "doc.pdf" becomes "doc_" + hash + ".pdf", so different keys never share a
            // destination name.
            data.FileName = data.OriginalFileName + "_" + data.Hash + data.Extension;
            data.DestinationPath = ScriptHelper.GetPathForGloballyReusedFilesFolder(data.FileName);
            data.DestinationPathZip = data.DestinationPath + ZIP_EXTENSION;

            return data;
        }



    }
}
