/*
 * Holds one enum entry as a numeric id, a value string and a description.
 */
using System.Diagnostics;

namespace DataGenerator.Entities
{
    [DebuggerDisplay("{Value}")]
    public class EnumEntryDetail
    {
        public int Id { get; set; }
        public string Value { get; set; }
        public string Description { get; set; }
    }
}
