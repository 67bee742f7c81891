/*
 * Gives comparable schema elements a display name and a key string.
 */
namespace DataLoaders.SchemaComparison
{
    public interface ICompareElement
    {
        string ElementName { get; }
        string Key { get; }
    }
}
