/*
 * Holds the old and new value text of an element's differences; HasDifferences is true when either
 * side is non-empty.
 */
namespace DataLoaders.SchemaComparison
{
    public class CompareElementDiff
    {
        public string OldValues { get; set; }

        public string NewValues { get; set; }

        public bool HasDifferences { get { return !string.IsNullOrEmpty(OldValues) || !string.IsNullOrEmpty(NewValues); } }

        public CompareElementDiff Trim()
        {
            CompareElementDiff result = new CompareElementDiff();
            // Trim strips leading and trailing pipes, so "|Type|Scale|" becomes "Type|Scale"; null
            // stays null.
            result.OldValues = OldValues?.Trim('|');
            result.NewValues = NewValues?.Trim('|');
            return result;
        }
    }
}
