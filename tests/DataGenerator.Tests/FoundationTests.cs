using DataGenerator.Entities;
using SharedComponents.WpfEntities;
using Xunit;

namespace DataGenerator.Tests
{
    public class FoundationTests
    {
        [Fact]
        public void EntityIndexer_SurfacesErrorThroughValidations_AndClearsItOnceValid()
        {
            var column = new DictionaryColumnEntity { Name = string.Empty };

            Assert.Equal("- Name must be at least 1 characters long.", column["Name"]);
            Assert.True(column.Validations["Name"].HasErrors);
            Assert.True(column.HasErrors);

            column.Name = "Id";

            Assert.Equal(string.Empty, column["Name"]);
            Assert.False(column.Validations["Name"].HasErrors);
            Assert.False(column.HasErrors);
            Assert.Null(column["Index"]);
        }

        [Fact]
        public void EntityIndexer_DropsErrorsWhenConditionIsOff()
        {
            var table = new TableWpfEntity { IsChecked = true };

            Assert.Equal("- NumberOfRows is required.", table["NumberOfRows"]);

            table.IsChecked = false;

            Assert.Equal(string.Empty, table["NumberOfRows"]);
            Assert.False(table.Validations["NumberOfRows"].HasErrors);
            Assert.False(table.HasErrors);
        }
    }
}
