using System.Data.SqlClient;
using DataLoaders;
using DataLoaders.Entities.Db;
using DataLoaders.Mappers;
using DataLoaders.SchemaComparison;
using SharedComponents.Common.Enums;
using SharedComponents.Common.Logging;
using Xunit;

namespace DataGenerator.Tests
{
    /// <summary>
    /// Schema as DbInformationDal loads it: [dbo].[Customers](Id) and [dbo].[Orders](Id, CustomerId, Note).
    /// </summary>
    internal static class TestSchema
    {
        /// <summary>
        /// This schema has a check constraint on Note, a disabled insert trigger and a synonym. The
        /// Orders.CustomerId to Customers.Id foreign key is optional.
        /// </summary>
        public static DatabaseEntity Build(bool withForeignKey)
        {
            // A new Guid in the server name gives each test its own cache folder, which the test
            // deletes afterwards. Id 7 is what LoadDb is asked for.
            var db = new DatabaseEntity(7, "Shop", "dg-test-" + Guid.NewGuid().ToString("N")) { LoadDate = DateTime.Now };
            var customers = AddTable(db, "Customers");
            var customerId = AddColumn(customers, "Id", ColumnDataType.Int, isPrimaryKey: true);
            var orders = AddTable(db, "Orders");
            AddColumn(orders, "Id", ColumnDataType.Int, isPrimaryKey: true);
            var orderCustomerId = AddColumn(orders, "CustomerId", ColumnDataType.Int);
            var note = AddColumn(orders, "Note", ColumnDataType.NVarChar);
            note.IsNullable = true;

            var check = new CheckConstraintEntity { Name = "CK_Note", Expression = "(len([Note])>(0))", Table = orders };
            check.Columns.Add(note);
            orders.CheckConstraints.Add(check);
            orders.Triggers.Add(new TriggerEntity { Name = "TR_Orders", Body = "CREATE TRIGGER TR_Orders", IsInsert = true, IsAfter = true, IsDisabled = true });
            db.Synonyms.Add(new SynonymEntity { Id = 5, Name = "OrdersSyn", Schema = "dbo", SchemaId = 1, BaseObjectName = "[dbo].[Orders]" });

            if (withForeignKey)
            {
                orderCustomerId.IsForeignKey = true;
                var fk = new ForeignKeyEntity { Name = "FK_Orders_Customers", EndOneTable = customers, EndOneColumn = customerId, EndTwoTable = orders, EndTwoColumn = orderCustomerId };
                orders.ForeignKeys.Add(fk);
                db.ForeignKeys.Add(fk);
            }

            return db;
        }

        private static TableEntity AddTable(DatabaseEntity db, string name)
        {
            var table = new TableEntity { Schema = "dbo", Name = name };
            // Tables are keyed by FullName, in the "[dbo].[Customers]" form the tests look up.
            db.Tables.Add(table.FullName, table);
            return table;
        }

        private static ColumnEntity AddColumn(TableEntity table, string name, ColumnDataType type, bool isPrimaryKey = false)
        {
            var column = new ColumnEntity { Name = name, Type = type, IsPrimaryKey = isPrimaryKey, Table = table };
            table.Columns.Add(name, column);
            return column;
        }
    }

    public class SchemaTests
    {
        [Fact]
        public void DatabaseMapper_MapsKeysTriggersChecksAndSynonymsOntoWpfEntities()
        {
            var db = new DatabaseMapper().Map(TestSchema.Build(withForeignKey: true));

            var orders = db.Tables["[dbo].[Orders]"];
            var fk = Assert.Single(orders.ForeignKeys);
            // Same, not Equal: the mapped foreign key must reuse the mapped column instances. The
            // table and the database must share one foreign key object.
            Assert.Same(db.Tables["[dbo].[Customers]"].Columns["Id"], fk.EndOneColumn);
            Assert.Same(orders.Columns["CustomerId"], fk.EndTwoColumn);
            Assert.Same(fk, Assert.Single(db.ForeignKeys));

            var trigger = Assert.Single(orders.TriggersList.Triggers);
            Assert.Same(orders, trigger.Table);
            Assert.True(trigger.IsInsert);
            // The disabled trigger maps to unchecked.
            Assert.False(trigger.IsChecked);

            var check = Assert.Single(orders.CheckConstraints);
            Assert.Same(orders.Columns["Note"], Assert.Single(check.Columns));
            Assert.Same(check, Assert.Single(orders.Columns["Note"].CheckConstraints));

            var synonym = Assert.Single(db.Synonyms);
            Assert.Equal("[dbo].[OrdersSyn]", synonym.FullName);
            Assert.Same(db, synonym.Db);
            Assert.Equal("dbo", Assert.Single(db.Schemas).Name);

            // The not-null CustomerId maps checked. Note, nullable and under a check constraint,
            // maps unchecked.
            Assert.True(orders.Columns["CustomerId"].IsChecked);
            Assert.False(orders.Columns["Note"].IsChecked);
        }

        [Fact]
        public void SchemaComparer_ReportsDroppedAndAddedColumn()
        {
            var saved = TestSchema.Build(withForeignKey: true);
            var current = TestSchema.Build(withForeignKey: true);
            var orders = current.Tables["[dbo].[Orders]"];
            orders.Columns.Remove("Note");
            // The check on Note is removed along with the column. Filtering to Column elements
            // must then leave exactly the drop of Note and the addition of Amount.
            orders.CheckConstraints.Clear();
            orders.Columns.Add("Amount", new ColumnEntity { Name = "Amount", Type = ColumnDataType.Decimal, Table = orders });

            var diffs = SchemaComparer.Compare(SchemaCompareMapper.Map(saved), SchemaCompareMapper.Map(current))
                .Where(x => x.ElementType == DbElementType.Column).ToList();

            Assert.Equal(2, diffs.Count);
            Assert.Contains(diffs, x => x.Operation == SchemaChangeType.Delete && x.Element.ElementName == "Note" && x.Object.ElementName == "[dbo].[Orders]");
            Assert.Contains(diffs, x => x.Operation == SchemaChangeType.Create && x.Element.ElementName == "Amount" && x.Object.ElementName == "[dbo].[Orders]");
        }

        [Fact]
        public void FileCacheManager_LoadsTheSavedSchemaWithItsReferences()
        {
            var db = TestSchema.Build(withForeignKey: true);
            var conn = new SqlConnectionStringBuilder { DataSource = db.Server, InitialCatalog = db.Name };
            try
            {
                // The schema is saved per server under ApplicationData and reloaded by database
                // Id. An unknown Id, 8 here, must return null.
                FileCacheManager.SaveDb(conn, db, new TelemetryData());

                var loaded = FileCacheManager.LoadDb(conn, db.Id);

                var orders = loaded.Tables["[dbo].[Orders]"];
                var fk = Assert.Single(orders.ForeignKeys);
                Assert.Same(orders.Columns["CustomerId"], fk.EndTwoColumn);
                Assert.Same(loaded.Tables["[dbo].[Customers]"], fk.EndOneTable);
                Assert.Equal("TR_Orders", Assert.Single(orders.Triggers).Name);
                Assert.Equal("[dbo].[Orders]", Assert.Single(loaded.Synonyms).BaseObjectName);
                Assert.Null(FileCacheManager.LoadDb(conn, db.Id + 1));
            }
            finally
            {
                // Removes the per-server cache folder that SaveDb created, whether or not the
                // assertions passed.
                Directory.Delete(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Weldarex", db.Server), true);
            }
        }

        [Fact]
        public void DatabaseMapper_KeepsTheIndexTypeThatDisableAllIndexesFiltersOn()
        {
            var db = TestSchema.Build(withForeignKey: false);
            var orders = db.Tables["[dbo].[Orders]"];
            orders.Indexes.Add(new IndexEntity { Name = "IX_Note", IndexType = IndexType.NonClustered, Table = orders });

            // IndexType must survive mapping, since disabling all indexes filters on it.
            var index = Assert.Single(new DatabaseMapper().Map(db).Tables["[dbo].[Orders]"].Indexes);
            Assert.Equal(IndexType.NonClustered, index.IndexType);
        }
    }
}
