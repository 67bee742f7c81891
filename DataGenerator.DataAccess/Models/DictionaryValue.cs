/*
 * One entry of a Dictionary. By EF Core convention DictionaryId is the foreign key behind the
 * Dictionary navigation, and Distribution may be null.
 */
using System.Diagnostics;

namespace DataGenerator.DataAccess.Models
{
    [DebuggerDisplay("Id:{Id}|{Value}")]
    public class DictionaryValue : KeyModel
    {
        public string Value { get; set; }
        public int DictionaryId { get; set; }
        public string Description { get; set; }
        public virtual Dictionary Dictionary { get; set; }
        public double? Distribution { get; set; }
    }
}
