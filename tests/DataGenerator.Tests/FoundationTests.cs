using System.Reflection;
using DataGenerator.Entities;
using DataLoaders;
using DataLoaders.Entities.Db;
using DataLoaders.Mappers;
using SharedComponents.Common.Enums;
using SharedComponents.WpfEntities;
using Xunit;

namespace DataGenerator.Tests
{
    public class FoundationTests
    {
        [Fact]
        public void EntityIndexer_SurfacesError_AndClearsItOnceValid()
        {
            var column = new DictionaryColumnEntity { Name = string.Empty };

            // The indexer returns a property's errors, each prefixed with "- ". Once the property
            // is valid it returns an empty string, not null.
            Assert.Equal("- Name must be at least 1 characters long.", column["Name"]);

            column.Name = "Id";

            Assert.Equal(string.Empty, column["Name"]);
        }

        [Fact]
        public void EntityIndexer_DropsErrorsWhenConditionIsOff()
        {
            // NumberOfRows is required only while the table is checked.
            var table = new TableWpfEntity { IsChecked = true };

            Assert.Equal("- NumberOfRows is required.", table["NumberOfRows"]);

            table.IsChecked = false;

            Assert.Equal(string.Empty, table["NumberOfRows"]);
        }

        [Fact]
        public void ForeignKeyType_SetByDataLoader_IsTheOneTheColumnAnnotationReads()
        {
            var db = TestSchema.Build(withForeignKey: true);
            var customers = db.Tables["[dbo].[Customers]"];
            var details = new TableEntity { Schema = "dbo", Name = "Details" };
            var id = new ColumnEntity { Name = "Id", Type = ColumnDataType.Int, IsPrimaryKey = true, IsForeignKey = true, Table = details };
            details.Columns.Add("Id", id);
            details.ForeignKeys.Add(new ForeignKeyEntity { Name = "FK_Details", EndOneTable = customers, EndOneColumn = customers.Columns["Id"], EndTwoTable = details, EndTwoColumn = id });
            db.Tables.Add(details.FullName, details);
            // ManageFkData is private and static, so it is reached through reflection. Details.Id
            // is both primary and foreign key, which must annotate as "FK(1-0)". The plain
            // Orders.CustomerId must annotate as "FK(1-*)".
            typeof(DataLoader).GetMethod("ManageFkData", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { db });

            var tables = new DatabaseMapper().Map(db).Tables;

            Assert.Equal("FK(1-0) ", tables["[dbo].[Details]"].Columns["Id"].AddForeignKeyAnnotations(string.Empty));
            Assert.Equal("FK(1-*) ", tables["[dbo].[Orders]"].Columns["CustomerId"].AddForeignKeyAnnotations(string.Empty));
        }
    }
}
