using System;
using System.IO;
using SharedComponents.Common.Enums;

namespace DataGenerator.Common.Helper
{
    public static class DataTypeValidationHelper
    {
        /// <summary>
        /// Checks that the value fits the data type (a file type needs an existing file)
        /// </summary>
        /// <param name="dataType">Data type of the dictionary</param>
        /// <param name="value">Dictionary value</param>
        /// <returns>Value is valid for the data type</returns>
        public static bool Validate(ColumnDataType dataType, string value)
        {
            // TryParse uses the current culture, so decimal separators and date formats follow the
            // user's settings.
            return dataType switch
            {
                ColumnDataType.TinyInt => byte.TryParse(value, out _),
                ColumnDataType.SmallInt => short.TryParse(value, out _),
                ColumnDataType.Int => int.TryParse(value, out _),
                ColumnDataType.BigInt => long.TryParse(value, out _),
                ColumnDataType.Decimal or ColumnDataType.Numeric or ColumnDataType.Money or ColumnDataType.SmallMoney => decimal.TryParse(value, out _),
                ColumnDataType.Float => double.TryParse(value, out _),
                ColumnDataType.Real => float.TryParse(value, out _),
                ColumnDataType.Bit => value == "0" || value == "1" || bool.TryParse(value, out _),
                ColumnDataType.UniqueIdentifier => Guid.TryParse(value, out _),
                ColumnDataType.Time => TimeSpan.TryParse(value, out _),
                ColumnDataType.Date or ColumnDataType.DateTime or ColumnDataType.DateTime2 or ColumnDataType.SmallDateTime or ColumnDataType.DateTimeOffset => DateTimeOffset.TryParse(value, out _),
                ColumnDataType.FileContent => File.Exists(value),
                _ => true
            };
        }
    }
}
