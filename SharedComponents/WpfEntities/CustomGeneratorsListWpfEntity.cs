/*
 * Holds a table's custom generators as a tree view node. The constructor stores the owning table
 * and starts both child collections empty, and each settable property raises a change notification
 * under its own name so bound views refresh.
 */
using System.Collections.ObjectModel;
using SharedComponents.WpfEntities.Base;

namespace SharedComponents.WpfEntities
{
    public class CustomGeneratorsListWpfEntity : BaseWpfEntity, ITreeViewElement
    {
        ObservableCollection<CustomGeneratorInfoWpfEntity> _CustomGenerators;      
        public TableWpfEntity Table { get; set; }

        ObservableCollection<ITreeViewElement> _TreeNodes;
        bool _IsExpanded;
        bool _IsSelected;

        public CustomGeneratorsListWpfEntity(TableWpfEntity table)
        {
            this.Table = table;

            // Initialize children collections
            TreeNodes = new ObservableCollection<ITreeViewElement>();
            CustomGenerators = new ObservableCollection<CustomGeneratorInfoWpfEntity>();
        }

        public string Key
        {
            get
            {
                // Always null, unlike the schema folder nodes, whose keys combine the schema name
                // and the class name.
                return null;
            }
        }


        public ObservableCollection<CustomGeneratorInfoWpfEntity> CustomGenerators
        {
            get { return _CustomGenerators; }
            // Replacing the whole collection raises CustomGenerators here; adding or removing
            // items is reported by the ObservableCollection itself.
            set { _CustomGenerators = value; OnPropertyChanged("CustomGenerators"); }
        }


        public ObservableCollection<ITreeViewElement> TreeNodes
        {
            get { return _TreeNodes; }
            set { _TreeNodes = value; OnPropertyChanged("TreeNodes"); }
        }

        public bool IsExpanded
        {
            get { return _IsExpanded; }
            set { _IsExpanded = value; OnPropertyChanged("IsExpanded"); }
        }
        public bool IsSelected
        {
            get { return _IsSelected; }
            set { _IsSelected = value; OnPropertyChanged("IsSelected"); }
        }

    }
}
