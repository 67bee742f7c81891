/*
 * Links a table that a view reads to that view and holds the view's per-column entries for it,
 * keyed by column name. Key is borrowed from the table, so Table must be set before Key is read.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using SharedComponents.WpfEntities.Base;

namespace SharedComponents.WpfEntities {
public class ViewTableWpfEntity: BaseWpfEntity, ITreeViewElement {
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

    public string Key => Table.Key;

    public TableWpfEntity Table { get; set; }

    public ViewWpfEntity View { get; set; }

    public Dictionary<string, ViewColumnWpfEntity> Columns { get; set; }

    public ViewTableWpfEntity()
    {
        TreeNodes = new ObservableCollection<ITreeViewElement>();
        // Case-insensitive, matching TableWpfEntity.Columns, so a column name written with
        // different casing still finds its entry.
        Columns= new Dictionary<string, ViewColumnWpfEntity>(StringComparer.OrdinalIgnoreCase);
    }
}

}
