using System.Collections.ObjectModel;

namespace SharedComponents.WpfEntities
{
    /// <summary>
    /// Node of the database objects tree
    /// </summary>
    public interface ITreeViewElement
    {
        /// <summary>
        /// TriggerWpfEntity builds it from type name, table and object name.
        /// </summary>
        string Key { get; }
        bool IsExpanded { get; set; }
        bool IsSelected { get; set; }
        ObservableCollection<ITreeViewElement> TreeNodes { get; }
    }
}
