/*
 * Extends INameDbEntity with a nullable, settable row count.
 */
using SharedComponents.Interfaces;

namespace DataLoaders.Entities.Db
{
    public interface ICountableEntity : INameDbEntity
    {
        long? NumberOfExistingRows { get; set; }
    }
}
