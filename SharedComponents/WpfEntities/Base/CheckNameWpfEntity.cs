/*
 * Adds a virtual, overridable Name to a checkable entity.
 */
using System.Diagnostics;

namespace SharedComponents.WpfEntities.Base
{

    [DebuggerDisplay("{Name}")]
    public class CheckNameWpfEntity : CheckWpfEntity
    {
        public virtual string Name { get; set; }
    }
}
