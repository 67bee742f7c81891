/*
 * Empty abstract base class. The table, trigger, custom generator and global node configuration
 * types derive from it.
 */
namespace DataGenerator.Entities.Configuration
{
    public abstract class DetailConfigurationEntity
    {
    }
}
