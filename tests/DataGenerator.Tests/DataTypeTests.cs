using DataGenerator.DataAccess.Helpers;
using DataGenerator.DataAccess.Models;
using DataGenerator.Helpers;
using SharedComponents.Common.Enums;
using SharedComponents.Common.Helpers;
using Xunit;

namespace DataGenerator.Tests
{
    public class DataTypeTests
    {
        [Fact]
        public void FileDictionary_OfferedInTheEditor_IsSizedByItsFiles()
        {
            var file = Path.GetTempFileName();
            try
            {
                // For FileContent, min and max are file sizes. Adding this 10-byte file widens max
                // from 3 to 10 and keeps min at 3.
                File.WriteAllBytes(file, new byte[10]);
                var dict = new DictionaryInfoWpfEntity { DataType = ColumnDataType.FileContent, Min = "3", Max = "3" };

                Assert.Contains(ColumnDataType.FileContent, DictionaryHelper.GetSupportedDictionaryTypes());
                Assert.True(DictionaryHelper.ChangeMinMaxOnAdd(new DictionaryValue { Value = file }, dict));
                Assert.Equal(("3", "10"), (dict.Min, dict.Max));
                Assert.True(DictionaryHelper.IsDictionaryWithinMinMaxRange("1", "10", dict));
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void UniversalDateTime_KeepsThePartsDownToThePrecision()
        {
            var value = new DateTime(2024, 1, 5, 13, 7, 9, 250);

            // Time parts are not zero-padded: 13:07:09.250 becomes "13:7:9:250". Lower precisions
            // drop the trailing parts.
            Assert.Equal("20240105 13:7:9:250", Converter.ParseUniversalDateTime(value, DateTimePrecision.Milliseconds));
            Assert.Equal("20240105 13:7", Converter.ParseUniversalDateTime(value, DateTimePrecision.Minutes));
            Assert.Equal("20240105", Converter.ParseUniversalDateTime(value, DateTimePrecision.Days));
            Assert.Equal("13:7:9", Converter.ParseToShortestTimeNotation(value.TimeOfDay, DateTimePrecision.Seconds));
        }
    }
}
