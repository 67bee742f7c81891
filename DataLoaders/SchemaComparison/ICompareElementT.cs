/*
 * Each element type diffs itself against a new item of the same type.
 */
namespace DataLoaders.SchemaComparison
{
    public interface ICompareElement <T>: ICompareElement where T : ICompareElement<T>
    {
        CompareElementDiff GetDifferences(T newItem);
    }
}
