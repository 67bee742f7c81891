using System.Text;
using DataGenerator.Common.Helper;
using DataGenerator.Entities;
using DataGenerator.Entities.Configuration;
using DataGenerator.Entities.Configuration.Columns;
using DataGenerator.Entities.Generators;
using DataGenerator.Helpers;
using DataGenerator.Operations;
using DataLoaders.SchemaComparison;
using DataLoaders.Sql;
using Newtonsoft.Json;
using SharedComponents.Common.Enums;
using SharedComponents.Common.Helpers;
using SharedComponents.DataContainers.Common;
using SharedComponents.WpfEntities;
using Xunit;

namespace DataGenerator.Tests
{
    /// <summary>
    /// Script text of the operations and how the execution turns script lines back into statements.
    /// </summary>
    public class ScriptTextTests
    {
        private static readonly TableWpfEntity Person = PersonTable();

        [Fact]
        public void Update_WritesEachColumnTypeAsSqlLiteral()
        {
            var update = new UpdateOperation(Person) { UseFullScriptNotation = true };
            update.Columns.Add(new ValueEntity(Person.Columns["Name"], "O'Brien"));
            update.Columns.Add(new ValueEntity(Person.Columns["Born"], "2024-02-29 13:45:00.1234567"));
            update.Columns.Add(new ValueEntity(Person.Columns["Photo"], "0x0A0B"));
            update.Columns.Add(new ValueEntity(Person.Columns["Note"], null));
            update.Wheres.Add(new WhereEntity(WhereConstraint.Equals, Person.Columns["Id"], "42"));

            Assert.Equal("UPDATE [dbo].[Person] SET [Name] = 'O''Brien', [Born] = '2024-02-29 13:45:00.1234567', [Photo] = 0x0A0B, [Note] = NULL WHERE [Id] = 42;"
                + Environment.NewLine, update.GenerateScript());
        }

        [Fact]
        public void ShortUpdateLine_IsExecutedAsTheFullStatement()
        {
            var update = new UpdateOperation(Person, new ValueEntity(Person.Columns["Name"], "Ann"));
            update.Wheres.Add(new WhereEntity(WhereConstraint.Equals, Person.Columns["Id"], "7"));
            var full = new UpdateOperation(Person, new ValueEntity(Person.Columns["Name"], "Ann")) { UseFullScriptNotation = true, Wheres = update.Wheres };

            string line = update.GenerateScript().TrimEnd();

            Assert.Equal("[Name] = 'Ann' WHERE [Id] = 7", line);
            Assert.Equal(full.GenerateScript(), ScriptHelper.GetOperationFormattedLine(line, Person, ShortNotation(), OperationType.Update));
        }

        [Fact]
        public void ShortInsertLines_WithAndWithoutColumnList_AreExecutedAsInserts()
        {
            var insert = new InsertOperation(Person, new ValueEntity(Person.Columns["Id"], "1"));
            insert.Columns.Add(new ValueEntity(Person.Columns["Name"], "Ann"));
            string values = "1, 'Ann'";
            string columnsLine = insert.AppendColumns(new StringBuilder()) + values;
            string fullStatement = insert.AppendInsertIntoWithColumns(new StringBuilder()) + values + ");" + Environment.NewLine;

            Assert.Equal(fullStatement, ScriptHelper.GetOperationFormattedLine(columnsLine, Person, ShortNotation(), OperationType.Insert));
            Assert.Equal("INSERT INTO [dbo].[Person] VALUES (" + values + ");" + Environment.NewLine,
                ScriptHelper.GetOperationFormattedLine(values, Person, ShortNotation(), OperationType.Insert));
            Assert.Equal(fullStatement, ScriptHelper.GetOperationFormattedLine(fullStatement.TrimEnd(), Person, new GlobalInfoFile { UseFullScriptNotation = true }, OperationType.Insert));
        }

        [Fact]
        public void Archive_KeepsTheTextInByteArrayAndFile()
        {
            const string text = "{\"Name\":\"Žluťoučký kůň\"}";
            byte[] archive = ScriptHelper.AddArchiveEntryToByteArray(text);
            string path = Path.GetTempFileName();
            File.WriteAllBytes(path, archive);

            Assert.Equal(text, ScriptHelper.LoadArchiveEntryFromByteArray(archive));
            Assert.Equal(text, ScriptHelper.LoadArchiveEntryFromFile(path));
            File.Delete(path);
        }

        [Fact]
        public void SavedConfiguration_ComesBackWithItsDerivedTypes()
        {
            var table = new TableConfigurationEntity { FullName = "[dbo].[Person]", NumberOfRows = 500, IsChecked = true };
            var photo = new BinaryConfigurationEntity { Name = "Photo", ReuseAndGenerateOnUpdate = true };
            photo.Generators.Add(new BinaryFixedPathEntity { FixedPath = @"C:\photo.png", NumberOfRows = 500 });
            table.Columns.Add(photo);
            var saved = new SaveConfigurationEntity
            {
                DbSchema = new CompareDatabase { Tables = new List<CompareTable> { new CompareTable { FullName = "[dbo].[Person]", Name = "Person", Schema = "dbo" } } },
                Ribbon = new RibbonConfigurationEntity { ExecuteAfterGeneration = false, IncludeBackup = true },
                Settings = new SettingsConfigurationEntity { ZipScript = true, ScriptBatchSize = "1000" },
                GeneratorConfiguration = new GeneratorConfigurationEntity { Tables = { table } }
            };

            //as MainWindowViewModel.SaveConfiguration stores it and StartViewModel.LoadSavedData reads it
            byte[] stored = ScriptHelper.AddArchiveEntryToByteArray(JsonConvert.SerializeObject(saved, Settings.JsonSettings));
            var loaded = JsonConvert.DeserializeObject<SaveConfigurationEntity>(ScriptHelper.LoadArchiveEntryFromByteArray(stored), Settings.JsonSettings);

            var loadedPhoto = Assert.IsType<BinaryConfigurationEntity>(Assert.Single(loaded.GeneratorConfiguration.Tables.Single().Columns));
            Assert.True(loadedPhoto.ReuseAndGenerateOnUpdate);
            Assert.Equal(@"C:\photo.png", Assert.IsType<BinaryFixedPathEntity>(Assert.Single(loadedPhoto.Generators)).FixedPath);
            Assert.Equal(500, loaded.GeneratorConfiguration.Tables[0].NumberOfRows);
            Assert.False(loaded.Ribbon.ExecuteAfterGeneration);
            Assert.True(loaded.Settings.ZipScript);
            Assert.Equal("[dbo].[Person]", loaded.DbSchema.Tables.Single().FullName);
        }

        [Fact]
        public void ReusedFile_IsUpdatedAsBinaryLiteralForTheRecordsThatUseIt()
        {
            string command = new SqlCommandsGenerator().GetReuseFileUpdateComand(CommonHelper.ByteArrayToHexViaLookup32(new byte[] { 0x89, 0x50, 0x0A }), Person, "Photo", "(Id = 1)\nOR (Id = 2)");

            Assert.Equal("UPDATE [dbo].[Person] SET [Photo] = 0x89500A WHERE (Id = 1)\nOR (Id = 2)", command);
        }

        internal static TableWpfEntity PersonTable()
        {
            var table = new TableWpfEntity { Schema = "dbo", Name = "Person" };
            AddColumn(table, "Id", ColumnDataType.Int, false);
            AddColumn(table, "Name", ColumnDataType.NVarChar, false);
            AddColumn(table, "Born", ColumnDataType.DateTime2, false);
            AddColumn(table, "Photo", ColumnDataType.VarBinary, true);
            AddColumn(table, "Note", ColumnDataType.NVarChar, true);
            return table;
        }

        private static void AddColumn(TableWpfEntity table, string name, ColumnDataType type, bool nullable)
        {
            table.Columns.Add(name, new ColumnWpfEntity { Name = name, Type = type, IsNullable = nullable, Table = table });
        }

        private static GlobalInfoFile ShortNotation()
        {
            return new GlobalInfoFile { UseFullScriptNotation = false };
        }
    }

    /// <summary>
    /// Layout of the script folder that the generation writes and the execution reads back.
    /// </summary>
    public class ScriptFolderTests : IDisposable
    {
        private readonly string _folder = Directory.CreateTempSubdirectory().FullName;
        private readonly TableWpfEntity _person = ScriptTextTests.PersonTable();

        public ScriptFolderTests()
        {
            Settings.ScriptFolder = _folder;
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        [Fact]
        public void TableFiles_AreFoundInTheTableFolderWithTheirInfo()
        {
            Directory.CreateDirectory(ScriptHelper.GetScriptFilePath(_person, GlobalReuseFileStorage.REUSE_COLUMN_FOLDER_PREFIX + "Photo"));
            File.WriteAllText(ScriptHelper.GetScriptFilePath(_person, ScriptHelper.TABLE_INFO_FILE), JsonConvert.SerializeObject(new TableInfoFile { TableInsertOrder = 2, NumberOfInserts = 300 }));
            File.WriteAllText(ScriptHelper.GetGlobalInfoFilePath(), JsonConvert.SerializeObject(new GlobalInfoFile { ZipScript = true, ConnectionString = "Server=.;Database=Shop" }));
            File.WriteAllText(ScriptHelper.GetDisabledIndexesFilePath(), JsonConvert.SerializeObject(new List<IndexHelperDto> { new IndexHelperDto { Index = "IX_Name", TableFullName = _person.FullName } }));

            Assert.Equal(Path.Combine(_folder, "[dbo].[Person]", "Insert_Script.txt"), ScriptHelper.GetInsertScriptPathWithFileName(_person));
            Assert.Single(ScriptHelper.GetAllDirectoriesWithReuseColumnFoldersForTable(_person));
            Assert.Contains(_person.FullName, Assert.Single(ScriptHelper.GetAllDirectoriesWithReuseFolder()));
            Assert.True(ScriptHelper.HasBinariesToUpdate());
            Assert.Equal(300, ScriptHelper.GetTableInfoFile(_person).NumberOfInserts);
            Assert.True(ScriptHelper.GetGlobalInfoFile().ZipScript);
            Assert.True(ScriptHelper.IsIncludedDisabledIndexesFile());
            Assert.Equal("IX_Name", Assert.Single(ScriptHelper.GetIndexesToDisable()).Index);
            Assert.False(ScriptHelper.IsIncludedDeleteScript());
        }

        [Fact]
        public void ClearScriptFolder_DeletesOnlyWhatTheGenerationWrites()
        {
            Directory.CreateDirectory(ScriptHelper.GetScriptFilePath(_person, string.Empty));
            Directory.CreateDirectory(ScriptHelper.GetPathForGloballyReusedFilesFolder(string.Empty));
            File.WriteAllText(Path.Combine(_folder, ScriptHelper.DELETE_SCRIPT_FILE), "DELETE FROM [dbo].[Person];");
            File.WriteAllText(Path.Combine(_folder, ScriptHelper.PRE_SCRIPT_FILE), "SELECT 1");
            File.WriteAllText(Path.Combine(_folder, "notes.txt"), "mine");
            Directory.CreateDirectory(Path.Combine(_folder, "Archive"));
            Assert.True(ScriptHelper.IsIncludedDeleteScript());

            ScriptHelper.ClearScriptFolder();

            Assert.Equal(new[] { "notes.txt" }, Directory.GetFiles(_folder).Select(Path.GetFileName));
            Assert.Equal(new[] { "Archive" }, Directory.GetDirectories(_folder).Select(Path.GetFileName));
        }
    }
}
