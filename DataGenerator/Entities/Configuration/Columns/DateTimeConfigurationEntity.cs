/*
 * Date-time column configuration that stores an offset flag and a DateTimePrecision choice.
 */
using SharedComponents.Common.Enums;

namespace DataGenerator.Entities.Configuration.Columns
{
    public class DateTimeConfigurationEntity : ColumnConfigurationEntity
    {
        public bool ShowOffset { get; set; }
        public DateTimePrecision SelectedPrecision { get; set; }
    }
}
