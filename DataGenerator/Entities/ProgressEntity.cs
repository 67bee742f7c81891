/*
 * Carries a single count of finished items, NumberOfDone, as a plain auto-property.
 */
namespace DataGenerator.Entities
{
    public class ProgressEntity
    {
        public int NumberOfDone { get; set; }
    }
}
