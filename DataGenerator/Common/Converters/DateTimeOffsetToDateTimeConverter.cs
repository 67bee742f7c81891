using System;
using System.Globalization;
using System.Windows.Data;

namespace DataGenerator.Common.Converters
{
    /// <summary>
    /// Shows a DateTimeOffset? in a DatePicker (date only); the picked date gets the local offset
    /// </summary>
    public class DateTimeOffsetToDateTimeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Keeps the clock time and drops the offset. Null or any other value type gives null.
            return (value as DateTimeOffset?)?.DateTime;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A Utc-kind date gets a zero offset instead of the local one.
            return value is DateTime date ? new DateTimeOffset(date) : (DateTimeOffset?)null;
        }
    }
}
