/*
 * Column configuration that adds one flag on top of ColumnConfigurationEntity.
 */
namespace DataGenerator.Entities.Configuration.Columns
{
    public class BinaryConfigurationEntity : ColumnConfigurationEntity
    {
        public bool ReuseAndGenerateOnUpdate { get; set; }
    }
}
