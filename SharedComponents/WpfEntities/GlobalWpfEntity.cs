/*
 * Holds settings for the whole run as a tree view node: whether to disable all indexes, and two
 * script texts kept for before and after execution. Each setter stores the value and raises a
 * change notification under the property's name as a string. Renaming a property therefore means
 * updating that string too.
 */
using System.Collections.ObjectModel;
using SharedComponents.WpfEntities.Base;

namespace SharedComponents.WpfEntities
{
    public class GlobalWpfEntity : BaseWpfEntity, ITreeViewElement
    {
        ObservableCollection<ITreeViewElement> _TreeNodes;
        bool _IsExpanded;
        bool _IsSelected;
        bool _DisableAllIndexes;
        string _ScriptBeforeExecution;
        string _ScriptAfterExecution;


        public GlobalWpfEntity()
        {
            TreeNodes = new ObservableCollection<ITreeViewElement>();
            // New instances start with DisableAllIndexes on, and its notification fires during
            // construction.
            DisableAllIndexes = true;
        }


        /// <summary>
        /// The key is the runtime class name, so every instance of this class shares one fixed key;
        /// a subclass would report its own name.
        /// </summary>
        public string Key => this.GetType().Name;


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


        public bool DisableAllIndexes
        {
            get { return _DisableAllIndexes; }
            set { _DisableAllIndexes = value; OnPropertyChanged("DisableAllIndexes"); }
        }

        public string ScriptBeforeExecution
        {
            get { return _ScriptBeforeExecution; }
            set { _ScriptBeforeExecution = value; OnPropertyChanged("ScriptBeforeExecution"); }
        }

        public string ScriptAfterExecution
        {
            get { return _ScriptAfterExecution; }
            set { _ScriptAfterExecution = value; OnPropertyChanged("ScriptAfterExecution"); }
        }
    }
}
