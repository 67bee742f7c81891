/*
 * Acts as a schema's tables folder in a tree view, keeping the schema, a plain list of its tables
 * and an observable list of child nodes. Both constructors end in the parameterless one, which
 * starts both lists empty; the schema constructor then sets Schema.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using SharedComponents.WpfEntities.Base;

namespace SharedComponents.WpfEntities
{
    public class ListOfTablesWpfEntity : BaseWpfEntity, ITreeViewElement
    {
        ObservableCollection<ITreeViewElement> _TreeNodes;  
        bool _IsExpanded;
        bool _IsSelected;

        public ListOfTablesWpfEntity(SchemaWpfEntity schema) : this()
        {
            this.Schema = schema;
        }

        public ListOfTablesWpfEntity()
        {
            // Initialize children collections
            TreeNodes = new ObservableCollection<ITreeViewElement>();
            Tables = new List<TableWpfEntity>();
        }

        public SchemaWpfEntity Schema { get; set; }

        public ObservableCollection<ITreeViewElement> TreeNodes
        {
            get { return _TreeNodes; }
            set { _TreeNodes = value; OnPropertyChanged("TreeNodes"); }
        }

        public List<TableWpfEntity> Tables { get; set; }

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

        public string Key
        {
            get
            {
                // The key is the schema name plus the class name, so dbo gives
                // dboListOfTablesWpfEntity and differs from the same schema's views folder. With
                // no schema, only the class name is left.
                return Schema?.Name + typeof(ListOfTablesWpfEntity).Name;
            }
        }
    }
}
