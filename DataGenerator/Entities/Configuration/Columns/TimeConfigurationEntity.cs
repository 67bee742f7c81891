/*
 * Time column configuration that adds only a DateTimePrecision choice.
 */
using SharedComponents.Common.Enums;

namespace DataGenerator.Entities.Configuration.Columns
{
    public class TimeConfigurationEntity : ColumnConfigurationEntity
    {
        public DateTimePrecision SelectedPrecision { get; set; }
    }
}
