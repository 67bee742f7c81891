/*
 * Holds three counts for one column: nulls, unique values and all values, each starting at zero.
 */
namespace SharedComponents.DataContainers.Common
{
    public class ColumnStatsDto
    {
        public ColumnStatsDto()
        {
        }

        public int NumberOfNulls { get; set; }

        public int NumberOfUniqueValues { get; set; }

        public int NumberOfValues { get; set; }
    }
}
