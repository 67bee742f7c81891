/*
 * Acts as a schema's views folder in a tree view, keeping the schema, a plain list of its views
 * and an observable list of child nodes. The schema constructor first runs the parameterless one,
 * which starts both lists empty, and then sets Schema.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using SharedComponents.WpfEntities.Base;

namespace SharedComponents.WpfEntities
{
    public class ListOfViewsWpfEntity : BaseWpfEntity, ITreeViewElement
    {
        ObservableCollection<ITreeViewElement> _TreeNodes;
        bool _IsExpanded;
        bool _IsSelected;

        public ListOfViewsWpfEntity(SchemaWpfEntity schema) : this()
        {
            this.Schema = schema;
        }

        public ListOfViewsWpfEntity()
        {
            // Initialize children collections
            TreeNodes = new ObservableCollection<ITreeViewElement>();
            Views = new List<ViewWpfEntity>();
        }

        public SchemaWpfEntity Schema { get; set; }

        public ObservableCollection<ITreeViewElement> TreeNodes
        {
            get { return _TreeNodes; }
            set { _TreeNodes = value; OnPropertyChanged("TreeNodes"); }
        }

        public List<ViewWpfEntity> Views { get; set; }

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
                // dboListOfViewsWpfEntity and never matches that schema's tables folder. When
                // Schema is null, only the class name remains.
                return Schema?.Name + typeof(ListOfViewsWpfEntity).Name;
            }
        }
    }
}
