/*
 * Settings for a regular-expression string generator: the selected expression id, an optional
 * edited pattern and a name. None of them raise change notification.
 */
using System.Diagnostics;

namespace DataGenerator.Entities.Generators
{
    [DebuggerDisplay("{Name}")]
    public class StringRegExpEntity : NullAndDefaultEntity
    {
        public int SelectedRegExpId { get; set; }
        public string ModifiedRegExp { get; set; }
        public string Name { get; set; }
    }
}
