using SharedComponents.Common.Logic;
using SharedComponents.WpfEntities;
using Xunit;

namespace DataGenerator.Tests
{
    public class DeleteTests
    {
        [Fact]
        public void Script_DeletesTwoLevelsOfDependantsFirst_TruncatingOnlyUnreferencedTables()
        {
            var customer = Table("Customer");
            var order = Table("Order");
            var orderItem = Table("OrderItem");
            Reference(order, "CustomerId", customer, false);
            Reference(orderItem, "OrderId", order, false);

            // Customer is referenced by Order, and Order by OrderItem, so deletion runs from the
            // deepest dependant up. Even with UseTruncate, only OrderItem is truncated, because
            // nothing references it. The referenced tables get DELETE.
            var model = new DeleteManager { UseTruncate = true }.GenerateDeleteScript(new List<TableWpfEntity> { customer });

            Assert.Equal(new[]
            {
                "TRUNCATE TABLE " + orderItem.FullName + ";",
                "DELETE FROM " + order.FullName + ";",
                "DELETE FROM " + customer.FullName + ";",
            }, Lines(model.Script));
        }

        [Fact]
        public void Script_OfTablesRequiringEachOther_DeletesEachOnce()
        {
            var order = Table("Order");
            var invoice = Table("Invoice");
            Reference(invoice, "OrderId", order, false);
            Reference(order, "InvoiceId", invoice, false);

            // Order and Invoice reference each other. The cycle must still produce exactly one
            // statement per table.
            var model = new DeleteManager().GenerateDeleteScript(new List<TableWpfEntity> { order });

            Assert.Equal(new[] { "DELETE FROM " + invoice.FullName + ";", "DELETE FROM " + order.FullName + ";" }, Lines(model.Script));
        }

        [Fact]
        public void Script_SetsNullableReferenceToNullBeforeDeletingTheParent()
        {
            var customer = Table("Customer");
            var note = Table("Note");
            Reference(note, "CustomerId", customer, true);

            // A nullable reference is set to NULL rather than deleting Note's rows. Note itself is
            // neither deleted nor truncated.
            var model = new DeleteManager { UseTruncate = true }.GenerateDeleteScript(new List<TableWpfEntity> { customer });

            Assert.Equal(new[]
            {
                "UPDATE " + note.FullName + " SET [CustomerId] = NULL;",
                "DELETE FROM " + customer.FullName + ";",
            }, Lines(model.Script));
        }

        [Fact]
        public void Script_DeletesSelfReferencingTableInOneStatement()
        {
            var employee = Table("Employee");
            Reference(employee, "ManagerId", employee, true);

            // A nullable self reference yields a single DELETE and no tree error.
            var model = new DeleteManager { UseTruncate = true }.GenerateDeleteScript(employee);

            Assert.Equal(new[] { "DELETE FROM " + employee.FullName + ";" }, Lines(model.Script));
            Assert.Null(model.TreeGenerationError);
        }

        [Fact]
        public void Tree_OfNotNullableHierarchy_ReportsErrorAndKeepsScript()
        {
            var employee = Table("Employee");
            Reference(employee, "ManagerId", employee, false);

            // A not-nullable self reference reports a NotSupportedException in
            // TreeGenerationError. The script is still produced.
            var model = new DeleteManager().GenerateDeleteScript(employee);

            Assert.Contains(nameof(NotSupportedException), model.TreeGenerationError);
            Assert.Equal(new[] { "DELETE FROM " + employee.FullName + ";" }, Lines(model.Script));
        }

        /// <summary>
        /// Each table gets a primary key Id, which Reference points its foreign keys at.
        /// </summary>
        private static TableWpfEntity Table(string name)
        {
            var table = new TableWpfEntity { Schema = "dbo", Name = name };
            table.Columns.Add("Id", new ColumnWpfEntity { Name = "Id", IsPrimaryKey = true, Table = table });
            return table;
        }

        /// <summary>
        /// The foreign key is placed on the child, and the dependent entry with its join is placed
        /// on the parent's DependentTables.
        /// </summary>
        private static void Reference(TableWpfEntity child, string columnName, TableWpfEntity parent, bool nullable)
        {
            var column = new ColumnWpfEntity { Name = columnName, IsNullable = nullable, IsForeignKey = true, Table = child };
            child.Columns.Add(columnName, column);
            var fk = new ForeignKeyWpfEntity { EndOneTable = parent, EndOneColumn = parent.Columns["Id"], EndTwoTable = child, EndTwoColumn = column };
            child.ForeignKeys.Add(fk);
            var dependent = new DependentTableWpfEntity(child, new List<ColumnWpfEntity> { column }) { AllFks = { fk } };
            dependent.Joins.Add(new JoinEntity(fk));
            parent.DependentTables.Add(dependent);
        }

        private static string[] Lines(string script)
        {
            // Empty entries are dropped so that a trailing newline does not add a blank line.
            return script.Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);
        }
    }
}
