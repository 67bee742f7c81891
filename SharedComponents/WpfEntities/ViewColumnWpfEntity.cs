/*
 * Wraps a table column as a node in a view's tree and marks whether the view actually uses it. The
 * tree properties notify on set and TreeNodes starts empty. Key is taken from the wrapped Column,
 * so Column must be assigned before Key is read.
 */
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Windows.Controls;
using SharedComponents.Common.Helpers;
using SharedComponents.WpfEntities.Base;

namespace SharedComponents.WpfEntities {
    [DebuggerDisplay("{Column.Name}|IsUsedByView:{IsUsedByView}")]
public class ViewColumnWpfEntity: BaseWpfEntity, ITreeViewElement {
    private ObservableCollection<ITreeViewElement> _TreeNodes;
    private bool _IsExpanded;
    private bool _IsSelected;

    public ObservableCollection<ITreeViewElement> TreeNodes {
        get => _TreeNodes;
        set {
            _TreeNodes = value;
            OnPropertyChanged(nameof(TreeNodes));
        }
    }

    public bool IsExpanded {
        get => _IsExpanded;
        set {
            _IsExpanded = value;
            OnPropertyChanged(nameof(IsExpanded));
        }
    }

    public bool IsSelected {
        get => _IsSelected;
        set {
            _IsSelected = value;
            OnPropertyChanged(nameof(IsSelected));
        }
    }

    /// <summary>
    /// Mirrors the column's own key, so this node and the column it wraps share one identity.
    /// </summary>
    public string Key => Column.Key;

    public ColumnWpfEntity Column { get; set; }
    /// <summary>
    /// This column is used in view
    /// </summary>
    public bool IsUsedByView { get; set; }
    public ViewColumnWpfEntity()
        {
        TreeNodes= new ObservableCollection<ITreeViewElement>();
    }
}
}
