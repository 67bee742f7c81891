using DataGenerator.Common.Helper;
using DataGenerator.Entities;
using DataGenerator.Helpers;
using DataGenerator.Operations;
using DataGenerator.Validators;
using DataGenerator.ViewModel.Details;
using DataGenerator.ViewModel.Operations;
using DataGenerator.ViewModel.Progress;
using DataGenerator.ViewModel.StartUp;
using DataLoaders;
using DataLoaders.Sql;
using Newtonsoft.Json;
using SharedComponents.Common.Enums;
using SharedComponents.DataContainers.Common;
using SharedComponents.WpfEntities;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace DataGenerator.Processes
{
    /// <summary>
    /// Generates the insert script of the selected tables into the script folder: per table folder ([schema].[table])
    /// the insert and update scripts (zipped when Settings.ZipScript), the table info file and the table pre/post scripts;
    /// in the main folder the global info file, the database schema, the global pre/post scripts, the trigger scripts,
    /// the delete script and the indexes to disable. <see cref="ExecuteViewModel"/> reads them back and executes them.
    /// </summary>
    public class InsertScriptToTextGenerationProcess : InsertGenerationProcess
    {
        /// <summary>
        /// Builds the identity insert and trigger enable/disable commands that go into the pre and
        /// post scripts.
        /// </summary>
        private readonly SqlCommandsGenerator _dbCommands = new SqlCommandsGenerator();

        public InsertScriptToTextGenerationProcess(InsertViewModel insertVM)
            : base(insertVM)
        {
            Validator = new InsertScriptToTextGenerationProcessValidator(insertVM);
        }

        /// <summary>
        /// Runs in three steps off the UI thread: primary keys of all tables, then rows and
        /// scripts, then the main folder files. An error or a cancel ends the run, and the
        /// generated data is cleared either way.
        /// </summary>
        public override async Task ExecuteAsync()
        {
            //generate and execute validates before the execution view is shown
            if (!InsertVM.IsGenerateAndExecuteProcessing && !Validator.ValidateAndShow())
            {
                return;
            }

            IsExecuting = true;
            // Copied once, so the same list feeds the progress, the grouping and the main folder
            // step.
            List<TableWpfEntity> tables = InsertVM.SelectedTables.ToList();
            StartProgress(tables);

            try
            {
                // Every table's primary keys must exist before any rows are generated, because
                // foreign keys pick their values from them.
                Dictionary<int, List<TableWpfEntity>> groups = await Task.Run(() => GeneratePrimaryKeys(tables));
                ProgressVM.StartNewStep(tables, ProgressType.GeneratingRows);
                await Task.Run(() => GenerateRows(groups));
                ProgressVM.StartNewStep(tables, ProgressType.GeneratingCustomData);
                await Task.Run(() => WriteMainFolderFiles(tables));
            }
            catch (Exception e)
            {
                // A cancel also arrives here as an exception from ThrowCancelOrErrorException, and
                // it is not shown as an error.
                if (!ProgressVM.IsExecutionCanceled)
                {
                    ProgressVM.IsExecutionError = true;
                    InsertVM.ShowError(e, TelemetryGroup.GenerateData);
                }
            }
            finally
            {
                // Runs on success, error and cancel alike, so cached values don't outlive the run.
                ClearGeneratedData();
                IsExecuting = false;
                // In generate and execute, the execute view owns this progress and keeps it
                // running for the execution.
                if (!InsertVM.IsGenerateAndExecuteProcessing)
                {
                    ProgressVM.FinishProgress();
                }
            }
        }

        /// <summary>
        /// Generate and execute shows the progress in the execute view (which goes on with the execution),
        /// generating only in a modal window.
        /// </summary>
        private void StartProgress(List<TableWpfEntity> tables)
        {
            if (InsertVM.IsGenerateAndExecuteProcessing)
            {
                ProgressVM = MainWindowViewModel.Instance.ExecuteVM.ProgressVM;
                ProgressVM.ShowProgressGenerateAndExecuteScript(InsertVM);
            }
            else
            {
                ProgressVM = new ProgressViewModel(true);
                ProgressVM.ShowProgressGenerateScript(tables);
                ProgressVM.VisibilityCancelButton = System.Windows.Visibility.Visible;
                InsertVM.ShowModal(ProgressVM);
            }

            ProgressVM.TimerStart();
        }

        /// <summary>
        /// Prepares the script folder and the generators, then generates the primary keys of all tables (foreign keys use them)
        /// </summary>
        /// <returns>Tables grouped by insert order</returns>
        private Dictionary<int, List<TableWpfEntity>> GeneratePrimaryKeys(List<TableWpfEntity> tables)
        {
            // Clears earlier output and recreates the folder, so every file is written into an
            // empty folder. The zip step relies on this because it cannot overwrite an existing
            // archive.
            ScriptHelper.ClearScriptFolder();
            Directory.CreateDirectory(ScriptHelper.GetPathToScriptFolder());
            // Generator state from an earlier run is reset before seeds and foreign key helpers
            // are set up again.
            GlobalReuseFileStorage.CleanData();
            ClearGeneratedData();
            InitializeSeeds();
            InitializeMultiColumnForeignKeyHelpers(tables);

            Dictionary<int, List<TableWpfEntity>> groups = GroupTablesWithPkAsFKByDependencyLevel(tables);
            //tables that are not generated already have their rows
            TableInsertOrder = InsertVM.Database.Tables.Values.ToDictionary(t => t, t => -1);
            // Tables of one group share the group key as their insert order, and each table's info
            // file records it.
            foreach (var group in groups)
            {
                group.Value.ForEach(t => TableInsertOrder[t] = group.Key);
            }

            // Groups run one after another in enumeration order, while tables inside a group may
            // run in parallel. Tables of one group must therefore not need each other's keys.
            foreach (var group in groups)
            {
                ParallelHelper.RunTableActionSyncOrParallel(GenerateTablePrimaryKeys, group.Value, ProgressVM);
            }

            return groups;
        }

        private void GenerateRows(Dictionary<int, List<TableWpfEntity>> groups)
        {
            // Same group order as in the primary key step.
            foreach (var group in groups)
            {
                ParallelHelper.RunTableActionSyncOrParallel(GenerateTableScript, group.Value, ProgressVM);
            }
        }

        private void GenerateTablePrimaryKeys(TableWpfEntity table)
        {
            List<ColumnDetailViewModel> pks = GetPKColumnVMs(table);
            var data = new TableScriptData(table);
            data.MultipleColumnUniqueConstraintManager = new MultiColumnPkConstraintManager(data);

            // The cancel check runs once per batch here; row generation checks once per row.
            for (int batchNumber = 0; batchNumber < data.NumberOfBatches; batchNumber++)
            {
                ProgressVM.ThrowCancelOrErrorException();
                data.CalculateNumberOfRowsInBatch(batchNumber);
                GeneratePkBatchValues(pks, data, TableInsertOrder[table]);
                ProgressVM.ModifyProgress(table, data.NumberOfDataToGenerate);
            }

            // Set only after every batch has finished, so a cancel or error thrown above leaves
            // the flag unset.
            pks.ForEach(pk => pk.IsAllPKDataGeneratedAndCached = true);
        }

        private void GenerateTableScript(TableWpfEntity table)
        {
            var data = new TableScriptData(table)
            {
                Columns = InsertVM.GetCachedColumnVM(table.Columns.Values.Where(c => c.IsChecked).ToList()),
                PrimaryKeyColumns = GetPrimaryKeyColumns(table)
            };
            data.MultipleColumnUniqueConstraintManager = new MultipleColumnUniqueConstraintManager(data);
            //without a column list the values must fill every column that accepts a value
            int insertableColumns = table.Columns.Values.Count(c => !c.IsAutoGenerated && !c.IsIdentity);
            string insertPath = ScriptHelper.GetInsertScriptPathWithFileName(table);
            string updatePath = ScriptHelper.GetUpdateScriptPathWithFileName(table);
            // The table folder must exist before the writers open their files.
            Directory.CreateDirectory(ScriptHelper.GetScriptFilePath(table, string.Empty));

            // Both files stay open across all batches, and each batch's builders are written to
            // them at the end of that batch.
            using (var insertWriter = new StreamWriter(insertPath))
            using (var updateWriter = new StreamWriter(updatePath))
            {
                for (int batchNumber = 0; batchNumber < data.NumberOfBatches; batchNumber++)
                {
                    data.CalculateNumberOfRowsInBatch(batchNumber);
                    data.PrepareDataForNewBatch();
                    GenerateColumnBatchData(data);

                    for (int i = 0; i < data.NumberOfDataToGenerate; i++)
                    {
                        ProgressVM.ThrowCancelOrErrorException();
                        data.BatchIndex = i;
                        RowEntity row = GetRowData(data);
                        // Custom generators fill their columns before multi column uniqueness is
                        // enforced, so the row that gets scripted is the enforced one.
                        FillRowDataByCustomGenerator(data, row);
                        EnsureUniquenessOnMultipleColumns(data, row);
                        AppendRowScript(data, row, insertableColumns);
                    }

                    insertWriter.Write(data.InsertStringBuilder);
                    updateWriter.Write(data.UpdateStringBuilder);
                    ProgressVM.ModifyProgress(table, data.NumberOfDataToGenerate);
                }
            }

            // Zipped only after the writers are disposed, so the archived files are complete.
            if (Settings.ZipScript)
            {
                ZipScriptFile(insertPath, ScriptHelper.GetInsertScriptZipFilePath(table));
                ZipScriptFile(updatePath, ScriptHelper.GetUpdateScriptZipFilePath(table));
            }

            WriteTableFiles(table, data);
        }

        /// <summary>
        /// Appends the row's INSERT and, for nullable foreign keys to tables inserted later, its UPDATE.
        /// Default values and auto generated columns are left out of the INSERT.
        /// </summary>
        private void AppendRowScript(TableScriptData data, RowEntity row, int insertableColumns)
        {
            var insert = new InsertOperation(data.Table);
            var update = new UpdateOperation(data.Table) { UseFullScriptNotation = Settings.UseFullScriptNotation };

            foreach (CellEntity cell in row.Cells)
            {
                if (cell.IsDefaultValue || cell.IsAutoGeneratedColumn)
                {
                    continue;
                }

                if (cell.Operation == OperationType.Update)
                {
                    //inserted as NULL, the update sets the value once the other table has its rows
                    insert.Columns.Add(new ValueEntity(cell.Column, null));
                    // A NULL value needs no update, since the INSERT already wrote NULL.
                    if (!cell.IsNullValue)
                    {
                        update.Columns.Add(new ValueEntity(cell.Column, cell.Value));
                    }
                    continue;
                }

                insert.Columns.Add(new ValueEntity(cell.Column, cell.Value));
                // Primary key values become the WHERE of the row's UPDATE.
                if (cell.Column.IsPrimaryKey)
                {
                    update.Wheres.Add(new WhereEntity(WhereConstraint.Equals, cell.Column, cell.Value));
                }
            }

            //identity values are accepted only with a column list
            insert.HasDefaultValue = insert.Columns.Count != insertableColumns || insert.Columns.Any(x => x.Column.IsIdentity);
            AppendScriptLine(data.InsertStringBuilder, insert);

            // Without a primary key the row can't be found again, and without update columns there
            // is nothing to set, so no UPDATE line is written.
            if (update.Wheres.Count > 0 && update.Columns.Count > 0)
            {
                AppendScriptLine(data.UpdateStringBuilder, update);
            }
        }

        /// <summary>
        /// The execution reads the scripts line by line: line breaks inside values are written as CHAR(13) and CHAR(10).
        /// </summary>
        private static void AppendScriptLine(StringBuilder script, BaseOperation operation)
        {
            // Each statement stays on a single line. A value 'a\r\nb' is written as 'a' + CHAR(13)
            // + '' + CHAR(10) + 'b'.
            string line = operation.GenerateScript().TrimEnd('\r', '\n');
            script.AppendLine(line.Replace("\r", "' + CHAR(13) + '").Replace("\n", "' + CHAR(10) + '"));
        }

        /// <summary>
        /// Create mode fails if the archive already exists. The plain script is deleted afterwards,
        /// so only the zip remains.
        /// </summary>
        private void ZipScriptFile(string path, string zipPath)
        {
            using (ZipArchive archive = ZipFile.Open(zipPath, ZipArchiveMode.Create))
            {
                archive.CreateEntryFromFile(path, Path.GetFileName(path));
            }

            File.Delete(path);
        }

        /// <summary>
        /// Table info file and the table's pre and post scripts (identity insert and the user's scripts).
        /// </summary>
        private void WriteTableFiles(TableWpfEntity table, TableScriptData data)
        {
            // NumberOfRows must have a value here; the info file stores the table's insert order
            // and row count.
            var tableInfo = new TableInfoFile
            {
                TableInsertOrder = TableInsertOrder[table],
                NumberOfInserts = table.NumberOfRows.Value
            };
            File.WriteAllText(ScriptHelper.GetScriptFilePath(table, ScriptHelper.TABLE_INFO_FILE), JsonConvert.SerializeObject(tableInfo));

            // Identity insert is switched on only when an identity column is generated. ON follows
            // the user's pre script, and OFF comes before the user's post script.
            bool isIdentityInsert = data.Columns.Any(c => c.Column.IsIdentity);
            var preScript = new StringBuilder();
            var postScript = new StringBuilder();
            AppendLineIfNotEmpty(preScript, table.ScriptBeforeExecution);
            if (isIdentityInsert)
            {
                preScript.AppendLine(_dbCommands.TableIdentityInsertOn(table));
                postScript.AppendLine(_dbCommands.TableIdentityInsertOff(table));
            }
            AppendLineIfNotEmpty(postScript, table.ScriptAfterExecution);

            // Empty scripts produce no file.
            WriteFileIfNotEmpty(ScriptHelper.GetScriptFilePath(table, ScriptHelper.PRE_SCRIPT_FILE), preScript);
            WriteFileIfNotEmpty(ScriptHelper.GetScriptFilePath(table, ScriptHelper.POST_SCRIPT_FILE), postScript);
        }

        /// <summary>
        /// Records with reused files, global info, database schema, global pre/post scripts, triggers to switch,
        /// delete script and indexes to disable.
        /// </summary>
        private void WriteMainFolderFiles(List<TableWpfEntity> tables)
        {
            GlobalReuseFileStorage.AppendUpdateScripts();
            string connectionString = Settings.Connection.ConnectionString;
            // The settings and connection string are stored next to the scripts, so the execution
            // uses the ones the scripts were generated with.
            var globalInfo = new GlobalInfoFile
            {
                UseFullScriptNotation = Settings.UseFullScriptNotation,
                ZipScript = Settings.ZipScript,
                IncludeBackup = InsertVM.IncludeBackup,
                ConnectionString = connectionString
            };
            File.WriteAllText(ScriptHelper.GetGlobalInfoFilePath(), JsonConvert.SerializeObject(globalInfo));

            // The cached schema of this connection is stored so it can be compared at execution.
            string dbSchema = JsonConvert.SerializeObject(DataLoader.GetCachedDatabaseInfoToCompare(connectionString));
            File.WriteAllBytes(ScriptHelper.GetPathToDbSchema(), ScriptHelper.AddArchiveEntryToByteArray(dbSchema));

            string folder = ScriptHelper.GetPathToScriptFolder();
            WriteFileIfNotEmpty(Path.Combine(folder, ScriptHelper.PRE_SCRIPT_FILE), new StringBuilder(InsertVM.GlobalTreeNode.ScriptBeforeExecution));
            WriteFileIfNotEmpty(Path.Combine(folder, ScriptHelper.POST_SCRIPT_FILE), new StringBuilder(InsertVM.GlobalTreeNode.ScriptAfterExecution));

            //checked triggers stay (or are made) enabled during the insert, the others are disabled
            var preTriggers = new StringBuilder();
            var postTriggers = new StringBuilder();
            // Only triggers whose checked state differs from their current state are listed. A
            // checked, disabled trigger is enabled before the insert and disabled after it. An
            // unchecked, enabled trigger is disabled before and enabled after.
            foreach (TriggerWpfEntity trigger in tables.SelectMany(t => t.TriggersList.Triggers).Where(t => t.IsChecked == t.IsDisabled))
            {
                preTriggers.AppendLine(trigger.IsChecked ? _dbCommands.EnableTriggerCommand(trigger) : _dbCommands.DisableTriggerCommand(trigger));
                postTriggers.AppendLine(trigger.IsChecked ? _dbCommands.DisableTriggerCommand(trigger) : _dbCommands.EnableTriggerCommand(trigger));
            }
            WriteFileIfNotEmpty(Path.Combine(folder, ScriptHelper.PRE_SCRIPT_TRIGGERS_FILE), preTriggers);
            WriteFileIfNotEmpty(Path.Combine(folder, ScriptHelper.POST_SCRIPT_TRIGGERS_FILE), postTriggers);

            if (InsertVM.IncludeDeleteScript)
            {
                WriteFileIfNotEmpty(Path.Combine(folder, ScriptHelper.DELETE_SCRIPT_FILE), new StringBuilder(InsertVM.DeleteVM.Script));
            }

            if (InsertVM.IsDisablingIndexes())
            {
                // This file exists only when indexes are disabled.
                File.WriteAllText(ScriptHelper.GetDisabledIndexesFilePath(), JsonConvert.SerializeObject(InsertVM.GetAllIndexesToDisable()));
            }
        }

        private static void AppendLineIfNotEmpty(StringBuilder sb, string script)
        {
            // Null, empty and whitespace-only scripts add nothing.
            if (!string.IsNullOrWhiteSpace(script))
            {
                sb.AppendLine(script);
            }
        }

        private static void WriteFileIfNotEmpty(string path, StringBuilder script)
        {
            // An empty builder writes no file, so a missing file means there is nothing to run.
            if (script.Length > 0)
            {
                File.WriteAllText(path, script.ToString());
            }
        }
    }
}
