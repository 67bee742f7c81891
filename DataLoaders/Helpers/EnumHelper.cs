/*
 * Lists argument keywords numbered from one, so zero has no name.
 */
namespace DataLoaders.Helpers
{
    public enum ArgumentKeyword
    {
        OBJECT = 1,
        SEEK = 2,
        WHERE = 3,
    }
}
