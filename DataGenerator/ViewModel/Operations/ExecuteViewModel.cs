/*
 * Runs a folder of generated SQL scripts against a database, after checking the connection and
 * schema, and reports each step through a shared ProgressViewModel. A script folder is loaded by
 * reading its global info file into _globalInfo and turning its table subfolders into
 * ScriptedTables. ExecuteScriptAsync then runs a fixed sequence: optional backup, index disabling,
 * pre-trigger, delete and global pre scripts, per-table inserts grouped by insert order, updates,
 * binary updates, global post script, index rebuild and finalization. Settings.ScriptFolder is
 * pointed at the chosen folder while a folder is read or executed, and is put back afterwards.
 * _globalInfo and ScriptedTables must be loaded before ExecuteScriptAsync is called, because its
 * first steps read both.
 */
using DataGenerator.Common.Helper;
using DataGenerator.Helpers;
using DataGenerator.Resources.Languages;
using DataGenerator.Resources.Messages;
using DataGenerator.ViewModel.Progress;
using DataGenerator.ViewModel.StartUp;
using DataLoaders;
using DataLoaders.Sql;
using Newtonsoft.Json;
using SharedComponents.Common.Enums;
using SharedComponents.Common.Helpers;
using SharedComponents.Common.Logging;
using SharedComponents.WpfEntities;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using DataLoaders.SchemaComparison;
using Directory = System.IO.Directory;
using Path = System.IO.Path;

namespace DataGenerator.ViewModel.Operations
{
    public class ExecuteViewModel : BaseViewModel
    {
        #region Properties

        private string _ExecutionScriptFolder;

        public string ExecutionScriptFolder
        {
            get { return _ExecutionScriptFolder; }
            set
            {
                _ExecutionScriptFolder = value;
                OnPropertyChanged(nameof(ExecutionScriptFolder));
            }
        }


        public ProgressViewModel ProgressVM { get; set; }

        /// <summary>
        /// Holds the user's Settings.ScriptFolder while it is replaced by ExecutionScriptFolder.
        /// LoadScriptFolder and ExecuteScriptAsync share this field, and each sets it again at its
        /// start.
        /// </summary>
        private string _currentScriptFolder;

        /// <summary>
        /// Global info of the loaded script folder. Its ConnectionString is the target of every
        /// ExecutionDal opened here, and ZipScript and IncludeBackup choose branches during
        /// execution.
        /// </summary>
        private GlobalInfoFile _globalInfo;

        private Visibility _VisibilityScriptExecutionSection;
        public Visibility VisibilityScriptExecutionSection
        {
            get { return _VisibilityScriptExecutionSection; }
            set
            {
                _VisibilityScriptExecutionSection = value;
                OnPropertyChanged(nameof(VisibilityScriptExecutionSection));
            }
        }

        private Visibility _VisibilityExecuteButton;
        public Visibility VisibilityExecuteButton
        {
            get { return _VisibilityExecuteButton; }
            set
            {
                _VisibilityExecuteButton = value;
                OnPropertyChanged(nameof(VisibilityExecuteButton));
            }
        }

        private bool _IsLoadScriptedTablesEnabled;

        public bool IsLoadScriptedTablesEnabled
        {
            get { return _IsLoadScriptedTablesEnabled; }
            set
            {
                _IsLoadScriptedTablesEnabled = value;
                OnPropertyChanged(nameof(IsLoadScriptedTablesEnabled));
            }
        }

        private List<TableWpfEntity> _ScriptedTables;

        public List<TableWpfEntity> ScriptedTables
        {
            get { return _ScriptedTables; }
            set
            {
                _ScriptedTables = value;
                OnPropertyChanged(nameof(ScriptedTables));
            }
        }

        private bool _RemoveScriptAfterExecution;

        public bool RemoveScriptAfterExecution
        {
            get { return _RemoveScriptAfterExecution; }
            set
            {
                _RemoveScriptAfterExecution = value;
                OnPropertyChanged(nameof(RemoveScriptAfterExecution));
            }
        }

        /// <summary>
        /// Builds the SQL text for backup, index disable and rebuild, and binary updates; this
        /// class only executes that text.
        /// </summary>
        private SqlCommandsGenerator _dbCommands = new SqlCommandsGenerator();

        #endregion

        #region Constructor

        /// <summary>
        /// The progress view is configured to ask for confirmation on cancel, and the execution
        /// section and execute button start hidden until a folder with tables is loaded.
        /// </summary>
        public ExecuteViewModel()
        {
            ProgressVM = new ProgressViewModel(false);
            SetProgressInfoToExecuteProcess();
            InitializeConstructorInfo();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Runs generation and execution as one operation. insertVM writes the script first, and
        /// this method then executes the folder it produced.
        /// </summary>
        public async Task GenerateAndExecuteScriptAsync(InsertViewModel insertVM)
        {
            try
            {
                PrepareGenerateAndExecuteData(insertVM);
                await insertVM.GenerateScriptAsync();

                // If generation failed or was cancelled, the return still passes through the
                // finally block, so the UI flags and insertVM state are reset either way.
                if (IsGenerationProcessWithErrorsOrCancelled(insertVM))
                {
                    return;
                }

                // The cancel confirmation is applied again, and the global info and table list are
                // reread, because the folder content has just been regenerated.
                SetProgressInfoToExecuteProcess();
                RetrieveGlobalInfoFile();
                ScriptedTables = GetTablesWithScript();
                await ExecuteScriptAsync();
            }
            catch (Exception e)
            {
                ShowError(e, TelemetryGroup.ExecuteScript);
            }
            finally
            {
                // This cleanup also runs after ExecuteScriptAsync's own finally block.
                // InsertGenerationProcess is cleared here so the next run starts without the old
                // generation state.
                IsWorking = false;
                ProgressVM.FinishProgress();
                IsLoadScriptedTablesEnabled = true;
                insertVM.InsertGenerationProcess = null;
                insertVM.IsGenerateAndExecuteProcessing = false;
            }
        }

        /// <summary>
        /// Only an OK result from the dialog changes the folder and loads it; a cancelled dialog
        /// leaves the current folder and tables as they are.
        /// </summary>
        public void BrowseForScriptFolder()
        {
            var folderBrowser = new FolderBrowserDialog();
            if (folderBrowser.ShowDialog() == DialogResult.OK)
            {
                ExecutionScriptFolder = folderBrowser.SelectedPath;
                LoadScriptFolder();
            }
        }

        /// <summary>
        /// Reloads the scripted tables from the configured script folder and reports an error when
        /// that folder does not exist on disk.
        /// </summary>
        public void LoadScriptedTables()
        {
            // Without a connection string, Settings.ScriptFolder is first set to the default
            // script path, and the folder is then read back through ScriptHelper.
            if (string.IsNullOrEmpty(Settings.Connection?.ConnectionString))
            {
                Settings.ScriptFolder = ScriptHelper.GetDefaultPathToScriptFolder();
            }

            ExecutionScriptFolder = ScriptHelper.GetPathToScriptFolder();

            if (!Directory.Exists(ExecutionScriptFolder))
            {
                ShowError(Messages.ErrorScriptFolderDoesNotExist, ExecutionScriptFolder);
                return;
            }

            LoadScriptFolder();
        }

        /// <summary>
        /// The step order matters. The backup comes before any data change, indexes are disabled
        /// before and rebuilt after the data load, and deletes run before inserts. Updates start
        /// only after the inserts of every table are done, and binary updates follow the updates.
        /// </summary>
        public async Task ExecuteScriptAsync()
        {
            // A declined connection prompt returns before the try block, so Settings.ScriptFolder
            // is never swapped and nothing needs to be restored.
            if (!ConfirmConnectionStringDifference())
            {
                return;
            }

            // The chosen folder becomes Settings.ScriptFolder for the whole run, and the finally
            // block puts the previous value back.
            _currentScriptFolder = Settings.ScriptFolder;
            Settings.ScriptFolder = ExecutionScriptFolder;
            var data = PrepareExecuteScriptTelemetry();

            try
            {
                await InitializeExecutionAsync();

                // A declined schema prompt returns inside the try block, so the finally block
                // still restores the folder and finishes the progress display.
                if (!await ConfirmSchemaDifferencesAsync())
                {
                    return;
                }

                await CreateBackupAsync();

                // Index disabling runs only when the script folder includes the disabled-indexes
                // file. RebuildIndexesAsync later works on the same index list.
                if (ScriptHelper.IsIncludedDisabledIndexesFile())
                {
                    await Task.Run(() =>
                    {
                        ExecuteDisableIndexes();
                    });
                }

                // The pre-trigger script runs on the calling thread, before the delete step and
                // the global pre script.
                ExecuteScriptFromMainFolder("Pre_Script_Triggers.txt");

                await DeleteScriptAsync();

                await Task.Run(() =>
                {
                    ExecuteBeforeGlobalScript();
                });

                // Each StartNewStep call starts a progress step over ScriptedTables before the
                // matching background work runs.
                ProgressVM.StartNewStep(ScriptedTables, ProgressType.ExecutingInserts);

                await Task.Run(() =>
                {
                    ExecuteInsertScriptInternal();
                });

                ProgressVM.StartNewStep(ScriptedTables, ProgressType.ExecutingUpdates);

                await Task.Run(() =>
                {
                    ExecuteUpdateScriptInternal(ScriptedTables);
                });

                await UpdateBinariesAsync();

                await Task.Run(() =>
                {
                    ExecuteAfterGlobalScript();
                });

                await RebuildIndexesAsync();
                await FinalizeExecutionAsync();

                ProgressVM.Title = Languages.lblScriptExecuted;
            }
            catch (Exception e)
            {
                // An exception raised while IsExecutionCanceled is set is recorded as a cancel
                // feature in telemetry. Any other exception marks the progress as failed, clears
                // the title and is shown to the user.
                if (!ProgressVM.IsExecutionCanceled)
                { 
                    ProgressVM.IsExecutionError = true;
                    ProgressVM.Title = string.Empty;
                    ShowError(e, TelemetryGroup.ExecuteScript);
                }
                else
                    Telemetry.Feature("Cancel", TelemetryGroup.ExecuteScript);
            }
            finally
            {
                // The run's telemetry is completed here with the recorded steps, so cancelled and
                // failed runs are logged as well.
                Settings.ScriptFolder = _currentScriptFolder;
                IsWorking = false;
                ProgressVM.FinishProgress();
                IsLoadScriptedTablesEnabled = true;
                ProgressVM.AddStepsToTelemetry(data);
                Telemetry.Info("Execute", TelemetryGroup.ExecuteScript, data);
            }
        }

        /// <summary>
        /// Collects telemetry on the size of the run. Tables without a row count add 0, so row
        /// counts of 100, null and 50 give a Records value of 150.
        /// </summary>
        private TelemetryData PrepareExecuteScriptTelemetry()
        {
            var data = new TelemetryData(true);
            data.Add("Tables", ScriptedTables.Count, true);
            data.Add("Records", ScriptedTables.Sum(x => x.NumberOfRows ?? 0), true);
            // A run counts as generate-and-execute when the step list contains a primary-key
            // generation step.
            data.Add("GenerateAndExecute", ProgressVM.Steps.Any(x => x.Type == ProgressType.GeneratingPrimaryKeys), true);
            return data;
        }

        /// <summary>
        /// Reads the error and cancel flags from the generation's own progress view model. A
        /// missing progress view model counts as neither.
        /// </summary>
        private bool IsGenerationProcessWithErrorsOrCancelled(InsertViewModel insertVM)
        {
            return (insertVM.InsertGenerationProcess.ProgressVM?.IsExecutionError ?? false)
                   || (insertVM.InsertGenerationProcess.ProgressVM?.IsExecutionCanceled ?? false);
        }

        private void SetProgressInfoToExecuteProcess()
        {
            ProgressVM.CancelConfirmationMessage = Messages.WarningCancelExecution;
            ProgressVM.ShouldConfirmOnCancelButton = true;
        }

        /// <summary>
        /// Compares the schema stored with the script against the current schema of the target
        /// database. With no differences it returns true without a prompt; otherwise the user
        /// decides in a modal window.
        /// </summary>
        private async Task<bool> ConfirmSchemaDifferencesAsync()
        {
            ProgressVM.StartNewStep(ScriptedTables, ProgressType.SchemaCompare);
            List<SchemaDifferenceEntity> diffs = null;

            await Task.Run(() =>
            {
                // The stored schema is JSON read from an archive entry and deserialized into
                // CompareDatabase. The live schema is read with the connection string from the
                // global info file.
                var jsonResult = ScriptHelper.LoadArchiveEntryFromFile(ScriptHelper.GetPathToDbSchema());
                var currentScriptedDatabaseScheme = JsonConvert.DeserializeObject<CompareDatabase>(jsonResult);
                var currentExecutionDatabaseScheme =
                    DataLoader.GetDatabaseInfoToCompare(_globalInfo.ConnectionString);
                diffs = SchemaComparer.Compare(currentScriptedDatabaseScheme, currentExecutionDatabaseScheme);
            });

            // diffs is assigned inside Task.Run and read only after the await has completed.
            if (diffs.Count == 0)
            {
                return true;
            }

            var vm = new SchemaDifferenceViewModel(true)
            {
                Differences = diffs
            };
            OpenModalWindow(vm);
            return vm.Accepted;
        }

        /// <summary>
        /// The delete step runs only when the prepared step list already contains ExecutingDelete.
        /// UpdateBinariesAsync and RebuildIndexesAsync are gated the same way.
        /// </summary>
        private async Task DeleteScriptAsync()
        {
            if (!ProgressVM.ContainsStep(ProgressType.ExecutingDelete))
            {
                return;
            }

            ProgressVM.StartNewStep(ScriptedTables, ProgressType.ExecutingDelete);

            await Task.Run(() =>
            {
                ExecuteDeleteScript();
            });
        }

        private async Task UpdateBinariesAsync()
        {
            if (!ProgressVM.ContainsStep(ProgressType.UpdatingBinaries))
            {
                return;
            }

            // The binary step tracks only the tables that own a reuse folder, so its progress is
            // not spread over tables that have nothing to update.
            var tablesWithBinariesToUpdate = GetTablesWithBinariesToUpdate(ScriptedTables);
            ProgressVM.StartNewStep(tablesWithBinariesToUpdate, ProgressType.UpdatingBinaries);

            await Task.Run(() =>
            {
                ExecuteUpdateBinariesInternal(tablesWithBinariesToUpdate);
            });
        }

        private async Task RebuildIndexesAsync()
        {
            if (!ProgressVM.ContainsStep(ProgressType.RebuildIndexes))
            {
                return;
            }

            ProgressVM.StartNewStep(ScriptedTables, ProgressType.RebuildIndexes);

            await Task.Run(() =>
            {
                ExecuteRebuildIndexes();
            });
        }

        /// <summary>
        /// Unlike the other optional steps, the backup is gated by IncludeBackup in the global info
        /// file rather than by the step list.
        /// </summary>
        private async Task CreateBackupAsync()
        {
            if (!_globalInfo.IncludeBackup)
            {
                return;
            }

            ProgressVM.StartNewStep(ScriptedTables, ProgressType.CreateBackup);

            await Task.Run(() =>
            {
                CreateBackup();
            });
        }

        /// <summary>
        /// Runs the post-trigger script and, if requested, clears the script folder. It then
        /// refreshes the identity values and row counts shown by the main window so they match the
        /// database after the load.
        /// </summary>
        private async Task FinalizeExecutionAsync()
        {
            ProgressVM.StartNewStep(ScriptedTables, ProgressType.FinalizeExecution);

            await Task.Run(() =>
            {
                ExecuteScriptFromMainFolder("Post_Script_Triggers.txt");

                if (RemoveScriptAfterExecution)
                {
                    ScriptHelper.ClearScriptFolder();
                }
            });

            await MainWindowViewModel.Instance.InsertVM.RefreshCurrentIdentityAsync();
            await MainWindowViewModel.Instance.RefreshExistingNumberOfRowsAsync();
        }

        private async Task InitializeExecutionAsync()
        {
            ProgressVM.StartNewStep(ScriptedTables, ProgressType.InitializeExeecution);
            PrepareScriptExecution();
            ProgressVM.TimerStart();

            await Task.Run(() =>
            {

            });
        }

        /// <summary>
        /// Reads the global info file and the table list with Settings.ScriptFolder pointing at
        /// ExecutionScriptFolder, then restores the setting. Errors are shown to the user rather
        /// than passed on.
        /// </summary>
        private void LoadScriptFolder()
        {
            _currentScriptFolder = Settings.ScriptFolder;
            Settings.ScriptFolder = ExecutionScriptFolder;
            try
            {
                RetrieveGlobalInfoFile();
                PrepareScriptedTablesAndUpdateScreen();
            }
            catch (Exception e)
            {
                ShowError(e, TelemetryGroup.ExecuteScript);
            }
            finally
            {
                Settings.ScriptFolder = _currentScriptFolder;
            }
        }

        /// <summary>
        /// The comparison short-circuits, so the prompt appears only when the current connection
        /// string differs from the one stored with the script. A missing current connection
        /// compares as null.
        /// </summary>
        private bool ConfirmConnectionStringDifference()
        {
            return Settings.Connection?.ConnectionString == _globalInfo.ConnectionString
                   || MessageManager.ShowConfirmation(string.Format(Messages.QuestionDifferentExecutionConnectionString, _globalInfo.ConnectionString), Languages.titleDifferentConnectionStrings);
        }

        /// <summary>
        /// Removes the unzipped copies of reused files only after every table's binary updates have
        /// finished.
        /// </summary>
        private void ExecuteUpdateBinariesInternal(List<TableWpfEntity> tables)
        {
            ParallelHelper.RunTableActionSyncOrParallel(ExecuteUpdateBinaries, tables, ProgressVM);
            RemoveUnzippedFiles();
        }

        /// <summary>
        /// Deletes every subfolder of the globally reused files folder, together with its contents.
        /// </summary>
        private void RemoveUnzippedFiles()
        {
            var reusedFilesFolders = System.IO.Directory.GetDirectories(ScriptHelper.GetPathForGloballyReusedFilesFolder(""));
            if (reusedFilesFolders == null)
            {
                return;
            }

            foreach (var dir in reusedFilesFolders)
            {
                if (System.IO.Directory.Exists(dir))
                {
                    System.IO.Directory.Delete(dir, true);
                }
            }
        }

        /// <summary>
        /// For each reuse column folder of the table, every file names a globally reused file and
        /// lists the row conditions that should receive it. The file's bytes go into the update as
        /// a hex string, and the conditions are sent in batches.
        /// </summary>
        private void ExecuteUpdateBinaries(TableWpfEntity table)
        {
            var reuseFolders = ScriptHelper.GetAllDirectoriesWithReuseColumnFoldersForTable(table);

            foreach (var reuseFolder in reuseFolders)
            {
                foreach (var columnFile in Directory.GetFiles(reuseFolder))
                {
                    // The reused file's name is the column file's name without its extension. When
                    // a zipped copy exists, the unzipped path is used instead.
                    var filePath = ScriptHelper.GetPathForGloballyReusedFilesFolder(Path.GetFileNameWithoutExtension(columnFile));
                    var zipFilePath = filePath + ".zip";
                    if (System.IO.File.Exists(zipFilePath))
                    {
                        filePath = GlobalReuseFileStorage.UnzipFileForReuse(zipFilePath);
                    }

                    var fileHexString = CommonHelper.ByteArrayToHexViaLookup32(File.ReadAllBytes(filePath));

                    string columnName = GetColumnNameFromReusePath(columnFile);
                    // Each line of the column file is one condition that is added to the WHERE
                    // text of the current batch.
                    string[] pkKeysWithValues = File.ReadAllLines(columnFile);

                    StringBuilder whereBuilder = new StringBuilder();
                    for (int count = 0; count < pkKeysWithValues.Length; count++)
                    {
                        ThrowCancelOrErrorException();

                        AppendWhereConditionForUpdateBinary(whereBuilder, pkKeysWithValues[count]);

                        // A batch count of 0 means keep adding conditions to the WHERE text; any
                        // other value sends the update that has been built so far.
                        int updateBatchCount = GetUpdateBinariesBatchCount(count, pkKeysWithValues);
                        if (updateBatchCount == 0)
                        {
                            continue;
                        }

                        string updateComand = _dbCommands.GetReuseFileUpdateComand(fileHexString, table, columnName, whereBuilder.ToString());

                        // A new connection is opened for each batch and disposed right after its
                        // single update.
                        using (ExecutionDal db = new ExecutionDal(_globalInfo.ConnectionString))
                        {
                            db.ExecuteNoResultQuery(updateComand);
                        }

                        // Progress is divided by the number of reuse column folders, so a table
                        // with several binary columns does not count the same rows more than once.
                        ModifyProgressValueForBinaryUpdates(table, reuseFolders.Length, updateBatchCount);

                        whereBuilder.Clear();
                    }
                }
            }
            
            // Once all folders are processed, the table's progress is completed whatever the batch
            // counts added up to.
            ProgressVM.CompleteProgress(table);
        }

        /// <summary>
        /// Integer division: a batch count of 10 with 2 column folders adds 5 rows, and a count of
        /// 1 with 2 folders adds 0.
        /// </summary>
        private void ModifyProgressValueForBinaryUpdates(TableWpfEntity table, int numberOfColumnsToUpdate, int count)
        {
            int numberOfRows = count / numberOfColumnsToUpdate;
            ProgressVM.ModifyProgress(table, numberOfRows);
        }

        /// <summary>
        /// Adds one condition line to the WHERE text of the current batch. Each call uses
        /// AppendLine, so conditions are separated by line breaks.
        /// </summary>
        private void AppendWhereConditionForUpdateBinary(StringBuilder sb, string line)
        {
            if (sb.Length == 0 && line.StartsWith("OR"))
            {
                // Cannot start with an OR
                sb.AppendLine(line.Substring(2));
            }
            sb.AppendLine(line);
        }

        /// <summary>
        /// Worked example with a batch size of 3 and seven lines: indexes 0 to 2 return 0, index 3
        /// returns 3, indexes 4 and 5 return 0, and the last index 6 returns Max(6 % 3, 1) = 1. The
        /// last-index check comes first, so a one-line file (index 0 is also the last) still
        /// returns 1 and runs.
        /// </summary>
        private int GetUpdateBinariesBatchCount(int index, string[] pkKeysWithValues)
        {
            // the remainder because the object count might not be a nice multiple of BatchSize (never 0: the last lines must run)
            if (index == pkKeysWithValues.Length - 1)
            {
                return Math.Max(index % Settings.UpdateBinariesBatchSize, 1);
            }

            // The first condition never sends a batch by itself, even though 0 % BatchSize is 0.
            if (index == 0)
            {
                return 0;
            }

            // 1 call batch size reached
            if (index % Settings.UpdateBinariesBatchSize == 0)
            {
                return Settings.UpdateBinariesBatchSize;
            }

            return 0;
        }

        /// <summary>
        /// The column name comes from the parent folder's name. For example, a file under
        /// ReuseFile_Photo gives the column Photo.
        /// </summary>
        private string GetColumnNameFromReusePath(string filePath)
        {
            return Path.GetFileName(Path.GetDirectoryName(filePath)).Replace("ReuseFile_", string.Empty);
        }

        /// <summary>
        /// A table is included when any reuse folder path contains its FullName as a substring.
        /// </summary>
        private List<TableWpfEntity> GetTablesWithBinariesToUpdate(List<TableWpfEntity> allTables)
        {
            var tablesWithBinariesToUpdate = new List<TableWpfEntity>();

            var reuseFolders = ScriptHelper.GetAllDirectoriesWithReuseFolder();
            foreach (var table in allTables)
            {
                if (reuseFolders.Any(x => x.Contains(table.FullName)))
                {
                    tablesWithBinariesToUpdate.Add(table);
                }
            }
            return tablesWithBinariesToUpdate;
        }

        private void ThrowCancelOrErrorException()
        {
            ProgressVM.ThrowCancelOrErrorException();
        }

        private void PrepareScriptExecution()
        {
            IsWorking = true;
            ProgressVM.Title = Languages.lblExecutingScript;
            IsLoadScriptedTablesEnabled = false;
            VisibilityExecuteButton = Visibility.Collapsed;
            ProgressVM.VisibilityCancelButton = Visibility.Visible;
        }

        /// <summary>
        /// Creates the backup folder through the database connection and then runs the backup
        /// command that writes to backupPath. Both use the connection string from the global info
        /// file.
        /// </summary>
        private void CreateBackup()
        {
            ThrowCancelOrErrorException();
            var backupPath = ScriptHelper.GetBackupPath();
            var backupFolderPath = Path.GetDirectoryName(backupPath);
            var backupCommand = _dbCommands.BackupCommand(backupPath, _globalInfo.ConnectionString);

            using (var db = new ExecutionDal(_globalInfo.ConnectionString))
            {
                // create the backup folder and execute backup command
                db.CreateDirectory(backupFolderPath);
                db.ExecuteNoResultQuery(backupCommand);
            }
        }

        private void RetrieveGlobalInfoFile()
        {
            _globalInfo = ScriptHelper.GetGlobalInfoFile();
        }

        private TableInfoFile RetrieveTableInfoFile(TableWpfEntity table)
        {
            return ScriptHelper.GetTableInfoFile(table);
        }

        /// <summary>
        /// Disables the indexes listed by ScriptHelper in a single command. ExecuteRebuildIndexes
        /// rebuilds the same list.
        /// </summary>
        private void ExecuteDisableIndexes()
        {
            ThrowCancelOrErrorException();
            var indexes = ScriptHelper.GetIndexesToDisable();
            var disableIndexesComand = _dbCommands.GetDisableIndexesCommand(indexes);

            ExecuteNoResultCommand(disableIndexesComand);
        }

        private void ExecuteRebuildIndexes()
        {
            ThrowCancelOrErrorException();
            var indexes = ScriptHelper.GetIndexesToDisable();
            var rebuildIndexesComand = _dbCommands.GetRebuildIndexesCommand(indexes);

            ExecuteNoResultCommand(rebuildIndexesComand);
        }

        /// <summary>
        /// Opens a connection for one command and disposes it afterwards.
        /// </summary>
        private void ExecuteNoResultCommand(string command)
        {
            using (var db = new ExecutionDal(_globalInfo.ConnectionString))
            {
                db.ExecuteNoResultQuery(command);
            }
        }

        /// <summary>
        /// Runs the folder's Delete_Script.sql as one command, read in full from disk.
        /// </summary>
        private void ExecuteDeleteScript()
        {
            ThrowCancelOrErrorException();

            var deletePath = Path.Combine(ScriptHelper.GetPathToScriptFolder(), "Delete_Script.sql");
            var deleteCommand = File.ReadAllText(deletePath);

            ExecuteNoResultCommand(deleteCommand);
        }

        /// <summary>
        /// Builds the table list from the script folder's subfolders. A name such as [dbo].[Orders]
        /// splits on "].[" into schema dbo and table Orders, and a name without that separator
        /// becomes the table name only.
        /// </summary>
        private List<TableWpfEntity> GetTablesWithScript()
        {
            var subDirs = Directory.GetDirectories(ScriptHelper.GetPathToScriptFolder());
            var tables = new List<TableWpfEntity>();

            foreach (var subDir in subDirs)
            {
                var tableToAdd = new TableWpfEntity();
                var folderName = new DirectoryInfo(subDir).Name;

                // The globally reused files folder sits next to the table folders but is not a
                // table, so it is skipped.
                if (SkipIfNotTableFolder(folderName))
                {
                    continue;
                }

                var splitSchemaAndTable = folderName.Split(new[] { "].[" }, StringSplitOptions.RemoveEmptyEntries);
                if (splitSchemaAndTable.Length > 1)
                {
                    tableToAdd.Schema = splitSchemaAndTable[0].Trim('[', ']');
                    tableToAdd.Name = splitSchemaAndTable[1].Trim('[', ']');
                }
                else
                {
                    tableToAdd.Name = folderName.Trim('[', ']');
                }
                // The expected row count comes from the table's info file. Progress and the
                // Records telemetry both use it.
                tableToAdd.NumberOfRows = RetrieveTableInfoFile(tableToAdd).NumberOfInserts;
                tables.Add(tableToAdd);
            }

            return tables;
        }

        private bool SkipIfNotTableFolder(string path)
        {
            return path.Contains("GloballyReusedFiles");
        }

        /// <summary>
        /// Runs the insert groups one after another, so a group starts only when the previous group
        /// has finished. The tables within a group are handed together to ParallelHelper.
        /// </summary>
        private void ExecuteInsertScriptInternal()
        {
            var tablesPerInsertOrder = GetGrouppedInsertTablesByOrder();

            foreach (var tablesGroup in tablesPerInsertOrder)
            {
                ParallelHelper.RunTableActionSyncOrParallel(ExecuteInsetScript, tablesGroup.Value, ProgressVM);
            }
        }

        /// <summary>
        /// Pre script, insert batches and post script run in that order on one connection per
        /// table.
        /// </summary>
        private void ExecuteInsetScript(TableWpfEntity table)
        {
            ThrowCancelOrErrorException();

            using (var db = new ExecutionDal(_globalInfo.ConnectionString))
            {
                ExecutePreScript(db, table);
                ExecuteInsertBatchScript(db, table);
                ExecutePostScript(db, table);
            }
        }

        /// <summary>
        /// Groups the scripted tables by the TableInsertOrder from each table's info file. The
        /// result is built from the keys sorted in ascending order, so tables with order 1 come
        /// before tables with order 2.
        /// </summary>
        private Dictionary<int, List<TableWpfEntity>> GetGrouppedInsertTablesByOrder()
        {
            var tablesPerInsertOrder = new Dictionary<int, List<TableWpfEntity>>();

            foreach (var table in ScriptedTables)
            {
                var tableInfo = RetrieveTableInfoFile(table);
                var tableInsertOrder = tableInfo.TableInsertOrder;

                if (tablesPerInsertOrder.ContainsKey(tableInsertOrder))
                {
                    tablesPerInsertOrder[tableInsertOrder].Add(table);
                }
                else
                {
                    tablesPerInsertOrder.Add(tableInsertOrder, new List<TableWpfEntity> { table });
                }
            }

            return tablesPerInsertOrder.OrderBy(x => x.Key).ToDictionary(k => k.Key, v => v.Value);
        }

        private void ExecuteUpdateScriptInternal(List<TableWpfEntity> tablesToUpdate)
        {
            ParallelHelper.RunTableActionSyncOrParallel(ExecuteUpdateScript, tablesToUpdate, ProgressVM);
        }

        /// <summary>
        /// Updates have no per-table pre or post script; only the update batches run on the table's
        /// connection.
        /// </summary>
        private void ExecuteUpdateScript(TableWpfEntity table)
        {
            using (var db = new ExecutionDal(_globalInfo.ConnectionString))
            {
                ExecuteUpdateBatchScript(db, table);
            }
        }

        /// <summary>
        /// Update and insert scripts are read from the zip archive when the global info says the
        /// script was zipped, and from a text file otherwise.
        /// </summary>
        private void ExecuteUpdateBatchScript(ExecutionDal db, TableWpfEntity table)
        {
            if (_globalInfo.ZipScript)
            {
                ExecuteUpdateBatchScriptFromZipFile(db, table);
                return;
            }

            string txtPath = ScriptHelper.GetUpdateScriptPathWithFileName(table);
            ExecuteBatchScriptFromPath(table, db, txtPath, OperationType.Update);
        }

        private void ExecuteInsertBatchScript(ExecutionDal db, TableWpfEntity table)
        {
            if (_globalInfo.ZipScript)
            {
                ExecuteInsertBatchScriptFromZipFile(db, table);
                return;
            }

            ExecuteInsertBatchScriptFromTxtFile(db, table);
        }

        private void ExecuteUpdateBatchScriptFromZipFile(ExecutionDal db, TableWpfEntity table)
        {
            string zipPath = ScriptHelper.GetUpdateScriptZipFilePath(table);
            ExecuteBatchScriptFromZipFile(db, table, zipPath, OperationType.Update);
        }

        private void ExecuteUpdateTableDependantBatchScriptFromZipFile(ExecutionDal db, TableWpfEntity table)
        {
            string zipPath = ScriptHelper.GetUpdateTableDependantScriptZipFilePath(table);
            ExecuteBatchScriptFromZipFile(db, table, zipPath, OperationType.Update);
        }

        private void ExecuteInsertBatchScriptFromZipFile(ExecutionDal db, TableWpfEntity table)
        {
            string zipPath = ScriptHelper.GetInsertScriptZipFilePath(table);
            ExecuteBatchScriptFromZipFile(db, table, zipPath, OperationType.Insert);
        }

        /// <summary>
        /// Reads every archive entry line by line and formats each line for the operation. Each
        /// time BatchSize lines have been collected, they are sent as one command. The counter and
        /// buffer carry over between entries, so with a BatchSize of 1000 and 2500 non-empty lines,
        /// two batches of 1000 and a final batch of 500 are sent.
        /// </summary>
        private void ExecuteBatchScriptFromZipFile(ExecutionDal db,
            TableWpfEntity table,
            string zipPath,
            OperationType operation)
        {
            var sb = new StringBuilder();
            int insertCount = 0;
            using (var zip = new FileStream(zipPath, FileMode.Open))
            {
                using (var archive = new ZipArchive(zip, ZipArchiveMode.Read))
                {
                    foreach (var entry in archive.Entries)
                    {
                        using (var reader = new StreamReader(entry.Open()))
                        {
                            string line;
                            while ((line = reader.ReadLine()) != null)
                            {
                                ThrowCancelOrErrorException();

                                // Empty lines are skipped and do not count toward the batch size
                                // or the progress.
                                if (string.IsNullOrEmpty(line))
                                {
                                    continue;
                                }

                                sb.Append(ScriptHelper.GetOperationFormattedLine(line, table, _globalInfo, operation));
                                ++insertCount;
                                if (insertCount < Settings.BatchSize)
                                {
                                    continue;
                                }

                                db.ExecuteNoResultQuery(sb.ToString());
                                ProgressVM.ModifyProgress(table, insertCount);
                                insertCount = 0;
                                sb = new StringBuilder();
                            }
                        }
                    }
                }
            }

            // The remaining lines that did not fill a whole batch are sent here after a final
            // cancel check. An empty buffer sends nothing.
            if (sb.Length == 0)
            {
                return;
            }

            ThrowCancelOrErrorException();
            db.ExecuteNoResultQuery(sb.ToString());
            ProgressVM.ModifyProgress(table, insertCount);
        }

        private void ExecuteInsertBatchScriptFromTxtFile(ExecutionDal db, TableWpfEntity table)
        {
            string txtPath = ScriptHelper.GetInsertScriptPathWithFileName(table);
            ExecuteBatchScriptFromPath(table, db, txtPath, OperationType.Insert);
        }

        private void ExecutePreScript(ExecutionDal db, TableWpfEntity table)
        {
            ExecuteScriptFromPath(db, table, "Pre_Script.sql");
        }

        private void ExecutePostScript(ExecutionDal db, TableWpfEntity table)
        {
            ExecuteScriptFromPath(db, table, "Post_Script.sql");
        }

        /// <summary>
        /// A missing script file is skipped without any progress change. Otherwise each batch that
        /// CustomFileReader yields is executed, and progress advances by the number of lines in
        /// that batch.
        /// </summary>
        private void ExecuteBatchScriptFromPath(TableWpfEntity table, ExecutionDal db, string path, OperationType operation)
        {
            if (!File.Exists(path))
            {
                return;
            }

            using (var reader = new CustomFileReader(path, table, operation, _globalInfo))
            {
                bool nothingRead = true;
                foreach (var batch in reader)
                {
                    nothingRead = false;
                    ThrowCancelOrErrorException();
                    db.ExecuteNoResultQuery(batch);
                    ProgressVM.ModifyProgress(table, reader.LinesInString);
                }

                // A file that yields no batches still advances progress by the table's full
                // expected row count, so that table's progress finishes.
                if (nothingRead)
                {
                    ProgressVM.ModifyProgress(table, table.NumberOfRows.Value);
                }
            }
        }

        private void ExecuteAfterGlobalScript()
        {
            ThrowCancelOrErrorException();
            ExecuteScriptFromMainFolder("Post_Script.sql");
        }

        /// <summary>
        /// Resolves a file name against the script folder root and runs it on its own connection,
        /// separate from the per-table scripts.
        /// </summary>
        private void ExecuteScriptFromMainFolder(string fileName)
        {
            var path = ScriptHelper.GetPathToScriptFolder();
            path = Path.Combine(path, fileName);
            using (var db = new ExecutionDal(_globalInfo.ConnectionString))
            {
                ExecuteScriptFromPath(db, path);
            }
        }

        private void ExecuteBeforeGlobalScript()
        {
            ThrowCancelOrErrorException();
            ExecuteScriptFromMainFolder("Pre_Script.sql");
        }

        private void ExecuteScriptFromPath(ExecutionDal db, TableWpfEntity table, string fileName)
        {
            string path = ScriptHelper.GetScriptFilePath(table, fileName);
            ExecuteScriptFromPath(db, path);
        }

        /// <summary>
        /// A missing or empty script file is skipped. Otherwise the whole file is sent as a single
        /// command.
        /// </summary>
        private void ExecuteScriptFromPath(ExecutionDal db, string path)
        {
            if (!File.Exists(path))
            {
                return;
            }

            string script = File.ReadAllText(path);
            if (string.IsNullOrEmpty(script))
            {
                return;
            }

            db.ExecuteNoResultQuery(script);
        }

        #region Generate and Execute Refactoring

        /// <summary>
        /// Prepares the view model for a combined generate-and-execute run. It takes over the
        /// insert view's option to remove the script, shows the execution section, starts with an
        /// empty step list and switches the UI into working state.
        /// </summary>
        private void PrepareGenerateAndExecuteData(InsertViewModel insertVM)
        {
            insertVM.IsGenerateAndExecuteProcessing = true;
            RemoveScriptAfterExecution = insertVM.RemoveScriptAfterExecution;
            ExecutionScriptFolder = ScriptHelper.GetPathToScriptFolder();
            VisibilityScriptExecutionSection = Visibility.Visible;
            ProgressVM.Steps = new ObservableCollection<ProgressStepWpfEntity>();
            PrepareScriptExecution();
        }

        #endregion

        #region Refactoring Script Execute

        private void InitializeConstructorInfo()
        {
            IsLoadScriptedTablesEnabled = true;
            VisibilityScriptExecutionSection = Visibility.Collapsed;
            VisibilityExecuteButton = Visibility.Collapsed;
        }

        /// <summary>
        /// Builds the table list and progress display, then shows or hides the execution section.
        /// </summary>
        private void PrepareScriptedTablesAndUpdateScreen()
        {
            PrepareScriptedTables();
            UpdateScreenWithScriptedTables();
        }

        private void PrepareScriptedTables()
        {
            ScriptedTables = GetTablesWithScript();
            ProgressVM.ShowProgressExecuteScript(ScriptedTables, _globalInfo);
        }

        /// <summary>
        /// With no tables only the section is collapsed, and the execute button keeps its current
        /// visibility.
        /// </summary>
        private void UpdateScreenWithScriptedTables()
        {
            if (ScriptedTables.Count > 0)
            {
                VisibilityScriptExecutionSection = Visibility.Visible;
                VisibilityExecuteButton = Visibility.Visible;
            }
            else
            {
                VisibilityScriptExecutionSection = Visibility.Collapsed;
            }
        }

        #endregion

        #endregion
    }
}
