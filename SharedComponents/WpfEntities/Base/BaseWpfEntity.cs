/*
 * Adds no members of its own and gives WPF entities one shared BaseNotifyObject base.
 */
namespace SharedComponents.WpfEntities.Base
{
    public class BaseWpfEntity : BaseNotifyObject
    {
    }
}
