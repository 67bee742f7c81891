using DataGenerator.Common.Enums;
using DataLoaders.Mappers;
using DataLoaders.Sql;
using SharedComponents.Common.Logic;
using Xunit;

namespace DataGenerator.Tests
{
    public class AnalyzerTests
    {
        [Fact]
        public void MissingForeignKeyAnalyzer_ProposesKeyByNamingConvention()
        {
            // The schema has no foreign key, so the analyzer must infer Orders.CustomerId from its
            // name.
            var db = new DatabaseMapper().Map(TestSchema.Build(withForeignKey: false));
            var analyzer = new MissingForeignKeyAnalyzer(db, "Data Source=none;Initial Catalog=Shop", 30);

            // The three steps run in this order before the propositions are read.
            analyzer.GetPrimaryKeyInfo();
            analyzer.GetColumnsSuspectedToBeFk();
            analyzer.Analyze();

            var group = Assert.Single(analyzer.GrouppedPropositions);
            Assert.Same(db.Tables["[dbo].[Orders]"].Columns["CustomerId"], group.FkColumn);
            var proposition = Assert.Single(group.Propositions);
            Assert.Same(db.Tables["[dbo].[Customers]"].Columns["Id"], proposition.PkColumn.Column);
            // CustomerId is matched to the plural table name Customers.
            Assert.Equal(MissingFkMatch.ConventionPlural, proposition.MatchType);
            // The script text for the proposal is checked as well as the match.
            Assert.Contains("FOREIGN KEY([CustomerId]) REFERENCES [dbo].[Customers] ([Id])", analyzer.GeneratePropositionScript(proposition, false));
        }

        [Fact]
        public void SqlCommandsGenerator_ScriptsForeignKeyAndIndexes()
        {
            var db = new DatabaseMapper().Map(TestSchema.Build(withForeignKey: true));
            var generator = new SqlCommandsGenerator();

            // With true the script also creates an index on the foreign key column, after an empty
            // line.
            var fkScript = generator.GenerateForeignKeyScript(db.Tables["[dbo].[Orders]"].Columns["CustomerId"], db.Tables["[dbo].[Customers]"].Columns["Id"], true);
            Assert.Equal(new[]
            {
                "ALTER TABLE [dbo].[Orders]",
                "WITH CHECK ADD CONSTRAINT [FK_Orders_CustomerId_Customers]",
                "FOREIGN KEY([CustomerId]) REFERENCES [dbo].[Customers] ([Id])",
                "",
                "CREATE NONCLUSTERED INDEX IX_CustomerId",
                "ON [dbo].[Orders] (CustomerId) ",
                "WITH(FILLFACTOR=100)"
            }, fkScript.Split(Environment.NewLine));

            // The index name joins the column names without brackets: [CustomerId], [Id] gives
            // IX_CustomerId_Id.
            var missingIndexScript = generator.GenerateIndexScript("[CustomerId], [Id]", "[Note]", "[Shop].[dbo].[Orders]");
            Assert.Equal(new[]
            {
                "CREATE NONCLUSTERED INDEX IX_CustomerId_Id",
                "ON [Shop].[dbo].[Orders] ([CustomerId], [Id]) ",
                "INCLUDE ([Note])",
                "WITH(FILLFACTOR=100)"
            }, missingIndexScript.Split(Environment.NewLine));

            var indexes = new List<IndexHelperDto> { new IndexHelperDto { Index = "IX_Note", TableFullName = "[dbo].[Orders]" } };
            // Each command ends with a new line, one per index.
            Assert.Equal("ALTER INDEX [IX_Note] ON [dbo].[Orders] DISABLE" + Environment.NewLine, generator.GetDisableIndexesCommand(indexes));
            Assert.Equal("ALTER INDEX [IX_Note] ON [dbo].[Orders] REBUILD" + Environment.NewLine, generator.GetRebuildIndexesCommand(indexes));
        }

        [Fact]
        public void SqlQueryPlanXmlAnalyzer_ReadsTablesOutsideOutputAndParameterLists()
        {
            // Only the hash key references count: Note sits in an OutputList, Archive only in a
            // ParameterList, and Expr1002 has no table.
            var plan = "<ShowPlanXML><BatchSequence><Batch><Statements>"
                + "<StmtSimple StatementText=\"SELECT o.Note FROM dbo.Orders o JOIN dbo.Customers c ON c.Id = o.CustomerId\" StatementType=\"SELECT\"><QueryPlan>"
                + "<RelOp><OutputList><ColumnReference Database=\"[Shop]\" Schema=\"[dbo]\" Table=\"[Orders]\" Alias=\"[o]\" Column=\"Note\" /></OutputList>"
                + "<Hash><HashKeysBuild><ColumnReference Database=\"[Shop]\" Schema=\"[dbo]\" Table=\"[Key Customers]\" Alias=\"[c]\" Column=\"Id\" /></HashKeysBuild>"
                + "<HashKeysProbe><ColumnReference Database=\"[Shop]\" Schema=\"[dbo]\" Table=\"[Orders]\" Alias=\"[o]\" Column=\"CustomerId\" /></HashKeysProbe>"
                + "<ColumnReference Column=\"Expr1002\" /></Hash></RelOp>"
                + "<ParameterList><ColumnReference Database=\"[Shop]\" Schema=\"[dbo]\" Table=\"[Archive]\" Column=\"Id\" /></ParameterList>"
                + "</QueryPlan></StmtSimple></Statements></Batch></BatchSequence></ShowPlanXML>";

            var tables = new SqlQueryPlanXmlAnalyzer(plan).GetTables();

            // A table name with a space, [Key Customers], is kept as written in the plan.
            Assert.Equal(new[] { "[Shop].[dbo].[Key Customers]", "[Shop].[dbo].[Orders]" }, tables.Keys.OrderBy(x => x));
            Assert.Equal("Id", Assert.Single(tables["[Shop].[dbo].[Key Customers]"].Columns).Column);
            var orderColumn = Assert.Single(tables["[Shop].[dbo].[Orders]"].Columns);
            Assert.Equal("CustomerId", orderColumn.Column);
            // The alias from the plan is kept with its brackets.
            Assert.Equal("[o]", orderColumn.Alias);
        }
    }
}
