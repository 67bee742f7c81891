using DataGenerator.DataAccess;
using DataGenerator.DataAccess.Common;
using DataGenerator.DataAccess.DefinedValues;
using DataGenerator.DataAccess.Helpers;
using DataGenerator.DataAccess.Models;
using DataGenerator.Helpers;
using DataGenerator.StrategiesAndDefaults;
using Fare;
using Microsoft.Data.Sqlite;
using SharedComponents.Common.Enums;
using Xunit;

namespace DataGenerator.Tests
{
    /// <summary>
    /// Tests that change the current directory; they run alone.
    /// </summary>
    [CollectionDefinition(nameof(CurrentDirectoryCollection), DisableParallelization = true)]
    public class CurrentDirectoryCollection
    {
    }

    /// <summary>
    /// DbModel opens DataGenerator.db in the current directory: each test works on a copy of the shipped database in a temporary folder.
    /// </summary>
    [Collection(nameof(CurrentDirectoryCollection))]
    public class AppDatabaseTests : IDisposable
    {
        /// <summary>
        /// Captured before the constructor switches directories so that Dispose can put it back.
        /// Later tests resolve relative paths against it.
        /// </summary>
        private readonly string _previousDirectory = Environment.CurrentDirectory;
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own folder and its own
        /// copy of the database.
        /// </summary>
        private readonly string _folder = Directory.CreateTempSubdirectory("dg-appdb-").FullName;

        public AppDatabaseTests()
        {
            // The source is taken from the output directory rather than the current one. This must
            // happen before the switch below. Tests that delete rows or blank the file only ever
            // touch the copy.
            File.Copy(Path.Combine(AppContext.BaseDirectory, DbModel.DATABASE_FILE), Path.Combine(_folder, DbModel.DATABASE_FILE));
            Environment.CurrentDirectory = _folder;
        }

        public void Dispose()
        {
            Environment.CurrentDirectory = _previousDirectory;
            // Pooled SQLite connections can keep the database file open. Clearing them first lets
            // the recursive delete remove the folder.
            SqliteConnection.ClearAllPools();
            Directory.Delete(_folder, true);
        }

        [Fact]
        public void ShippedDatabase_PassesTheStartUpCheckAndHoldsWhatTheDefaultsPointAt()
        {
            CommonDal.InitDataGeneratorDatabase();

            var defaults = new StandardValues();
            var characterSets = new CharacterSetDal().GetAll();
            var regularExpressions = new RegularExpressionDal().GetAll();
            // The shipped defaults must point at rows that exist. Every character set must be
            // non-empty, and every regular expression must generate a non-empty string.
            Assert.Contains(characterSets, x => x.Id == defaults.StringCharacterSetId);
            Assert.Contains(regularExpressions, x => x.Id == defaults.StringRegularExpressionId);
            Assert.All(characterSets, x => Assert.NotEmpty(x.AllowedCharacters));
            // A fixed seed of 1 makes the generated string the same on every run.
            Assert.All(regularExpressions, x => Assert.NotEmpty(new Xeger(x.Definition, new Random(1)).Generate()));
        }

        [Fact]
        public void StartUpCheck_PassesOnAnEmptyTableAndFailsOnAnEmptyFile()
        {
            // Deleting every regular expression shows that an empty table still passes the
            // start-up check.
            new RegularExpressionDal().GetAll().ForEach(new RegularExpressionDal().Delete);
            CommonDal.InitDataGeneratorDatabase();

            // The pools are cleared so no connection holds the old file while it is overwritten.
            // The check must then throw on the zero-length file.
            SqliteConnection.ClearAllPools();
            File.WriteAllBytes(DbModel.DATABASE_FILE, Array.Empty<byte>());
            Assert.ThrowsAny<Exception>(CommonDal.InitDataGeneratorDatabase);
        }

        [Fact]
        public void Dictionary_WithItsValues_IsCreatedFilteredUpdatedAndDeleted()
        {
            var dal = new DictionaryDal();
            var dictionary = new Dictionary
            {
                Name = "Colours",
                Group = "Paint",
                DataType = ColumnDataType.VarChar,
                Values = new List<DictionaryValue> { new DictionaryValue { Value = "Red" }, new DictionaryValue { Value = "Green" } }
            };
            // Min and max are filled before Create. For VarChar they are string lengths: "Red" is
            // 3 and "Green" is 5, so the expected pair is ("3", "5").
            DictionaryHelper.FillDictionaryWithMinAndMax(dictionary);
            dal.Create(dictionary);

            // Name and group are matched by lower-case fragments ("colo", "pai"). Count is the
            // number of values, here 2.
            var found = dal.GetAll(new DictionaryFilters { Name = "colo", Group = "pai", Types = new List<ColumnDataType> { ColumnDataType.VarChar } });
            Assert.Equal(2, Assert.Single(found).Count);
            Assert.Empty(dal.GetAll(new DictionaryFilters { Types = new List<ColumnDataType> { ColumnDataType.Int } }));
            var info = dal.GetInfoById(dictionary.Id);
            Assert.Equal(new[] { "Red", "Green" }, info.Values.Select(x => x.Value));
            Assert.Equal(("3", "5"), (info.Min, info.Max));
            Assert.True(dal.ExistsGroup("Paint"));

            dictionary.Values = null;
            dictionary.Name = "Colors";
            dal.Update(dictionary);
            Assert.Equal("Colors", dal.Get(dictionary.Id).Name);

            // Delete needs only the Id. It also removes the dictionary's values, as the last
            // assertion shows.
            dal.Delete(new Dictionary { Id = dictionary.Id });
            Assert.Null(dal.GetInfoById(dictionary.Id));
            Assert.Empty(new DictionaryValueDal().GetValuesFor(dictionary));
        }

        [Fact]
        public void DictionaryValue_IsCreatedUpdatedDeletedAndItsDistributionCleared()
        {
            var dictionary = new Dictionary { Name = "Sizes", DataType = ColumnDataType.Int };
            new DictionaryDal().Create(dictionary);
            var dal = new DictionaryValueDal();
            var value = new DictionaryValue { DictionaryId = dictionary.Id, Value = "1", Distribution = 40 };
            dal.Create(value);
            dal.Create(new DictionaryValue { DictionaryId = dictionary.Id, Value = "2", Distribution = 60 });

            value.Value = "3";
            dal.Update(value);
            Assert.Equal("3", dal.Get(value.Id).Value);

            // Both distributions, 40 and 60, are reset to null by one call for the dictionary.
            dal.ClearDistribution(dictionary.Id);
            Assert.All(dal.GetValuesFor(dictionary), x => Assert.Null(x.Distribution));

            dal.Delete(value);
            Assert.Equal("2", Assert.Single(dal.GetValuesFor(dictionary)).Value);
        }

        [Fact]
        public void RegularExpression_IsCreatedUpdatedAndDeleted()
        {
            var dal = new RegularExpressionDal();
            var regularExpression = new RegularExpression { Name = "Code", Definition = "[A-Z]{3}" };
            dal.Create(regularExpression);

            regularExpression.Definition = "[0-9]{3}";
            dal.Update(regularExpression);
            Assert.Equal("[0-9]{3}", dal.Get(regularExpression.Id).Definition);

            dal.Delete(regularExpression);
            Assert.DoesNotContain(dal.GetAll(), x => x.Id == regularExpression.Id);
        }

        [Fact]
        public void CharacterSet_IsCreatedUpdatedAndDeleted()
        {
            var dal = new CharacterSetDal();
            var characterSet = new CharacterSet { Name = "Vowels", AllowedCharacters = "aeiou" };
            dal.Create(characterSet);

            characterSet.AllowedCharacters = "AEIOU";
            dal.Update(characterSet);
            Assert.Equal("AEIOU", dal.Get(characterSet.Id).AllowedCharacters);

            dal.Delete(characterSet);
            Assert.DoesNotContain(dal.GetAll(), x => x.Id == characterSet.Id);
        }

        [Fact]
        public void Connections_AreListedMostRecentFirst_AndDeleted()
        {
            var dal = new ConnectionDal();
            // One connection carries Configuration bytes and DefaultValues while the other leaves
            // them unset. Both shapes are stored, and the bytes must come back unchanged.
            var older = new Connection { Name = "Old", ConnectionString = "Server=a", LastUsed = DateTime.Now.AddDays(-1), Configuration = new byte[] { 1, 2 }, DefaultValues = "{}" };
            var newer = new Connection { Name = "New", ConnectionString = "Server=b", LastUsed = DateTime.Now, IsAnalysisMode = true };
            dal.Create(older);
            dal.Create(newer);
            // Results are ordered by LastUsed, newest first. A limit of 16 is above the two
            // stored, so both are returned.
            Assert.Equal(new[] { "New", "Old" }, dal.GetMostRecentConnections(16).Select(x => x.Name));
            Assert.Equal(new byte[] { 1, 2 }, dal.Get(older.Id).Configuration);

            // After moving LastUsed to tomorrow and saving, "Old" is the only connection returned
            // under a limit of 1.
            older.LastUsed = DateTime.Now.AddDays(1);
            dal.Update(older);
            Assert.Equal("Old", Assert.Single(dal.GetMostRecentConnections(1)).Name);

            dal.Delete(older);
            Assert.Equal("New", Assert.Single(dal.GetMostRecentConnections(16)).Name);
        }
    }
}
