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

            // Each type gets its own literal. The apostrophe in text is doubled, and the datetime2
            // value stays quoted with all seven fraction digits. Varbinary and int values go
            // unquoted, and a null value becomes NULL. The statement ends with a semicolon and a
            // newline.
            Assert.Equal("UPDATE [dbo].[Person] SET [Name] = 'O''Brien', [Born] = '2024-02-29 13:45:00.1234567', [Photo] = 0x0A0B, [Note] = NULL WHERE [Id] = 42;"
                + Environment.NewLine, update.GenerateScript());
        }

        [Fact]
        public void ShortUpdateLine_IsExecutedAsTheFullStatement()
        {
            var update = new UpdateOperation(Person, new ValueEntity(Person.Columns["Name"], "Ann"));
            update.Wheres.Add(new WhereEntity(WhereConstraint.Equals, Person.Columns["Id"], "7"));
            // The full operation shares the same Wheres list, so the two scripts differ only in
            // notation.
            var full = new UpdateOperation(Person, new ValueEntity(Person.Columns["Name"], "Ann")) { UseFullScriptNotation = true, Wheres = update.Wheres };

            // TrimEnd drops the newline that every script line ends with, so the line matches what
            // is read back from a script file.
            string line = update.GenerateScript().TrimEnd();

            // In short notation only the SET list and the WHERE clause are written, and the
            // statement head is left out.
            Assert.Equal("[Name] = 'Ann' WHERE [Id] = 7", line);
            // Short notation makes the helper put the UPDATE head for the given table back in
            // front, so the result must equal the full-notation script.
            Assert.Equal(full.GenerateScript(), ScriptHelper.GetOperationFormattedLine(line, Person, ShortNotation(), OperationType.Update));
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
            // The IsType checks below pass only if the concrete column and generator classes
            // survive the JSON and archive round trip.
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
            // The hex helper gives digits without a prefix. The command adds 0x and copies the
            // WHERE text as given, newline included.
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
            // Columns are keyed by name, which is how the tests look them up.
            table.Columns.Add(name, new ColumnWpfEntity { Name = name, Type = type, IsNullable = nullable, Table = table });
        }

        private static GlobalInfoFile ShortNotation()
        {
            return new GlobalInfoFile { UseFullScriptNotation = false };
        }
    }
}
