using System.Collections.ObjectModel;

namespace SharedComponents.Common.Helpers
{
    /// <summary>
    /// Observable collection the UI binds to (callers use only what ObservableCollection offers)
    /// </summary>
    public class ObservableCollectionExtended<T> : ObservableCollection<T>
    {
    }
}
