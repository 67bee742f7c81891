/*
 * Represents a database schema as a tree node, with a back reference to its database and
 * string-keyed maps of its tables and views. The constructor starts both maps and the child node
 * list empty. The key is always null.
 */
using SharedComponents.WpfEntities.Base;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;

namespace SharedComponents.WpfEntities {
	[DebuggerDisplay("{Name}")]
	public class SchemaWpfEntity: BaseWpfEntity, ITreeViewElement {

		private ObservableCollection<ITreeViewElement> _TreeNodes;


		public DatabaseWpfEntity Db { get; set; }

		public string Key {
			get {
				return null;
			}
		}

		public ObservableCollection<ITreeViewElement> TreeNodes {
			get { return _TreeNodes; }
			set {
				_TreeNodes = value;
				OnPropertyChanged("TreeNodes");
			}
		}

		private bool _IsExpanded;
		public bool IsExpanded {
			get { return _IsExpanded; }
			set {
				_IsExpanded = value;
				OnPropertyChanged("IsExpanded");
			}
		}

		private bool _IsSelected;
		public bool IsSelected {
			get { return _IsSelected; }
			set {
				_IsSelected = value;
				OnPropertyChanged("IsSelected");
			}
		}

		public string Name { get; set; }

		/// <summary>
		/// Keyed by string; the two maps are kept apart from TreeNodes, so filling one does not
		/// fill the other.
		/// </summary>
		public Dictionary<string, TableWpfEntity> Tables { get; set; }

		public Dictionary<string, ViewWpfEntity> Views { get; set; }


		public SchemaWpfEntity() {
			this.Tables = new Dictionary<string, TableWpfEntity>();
			this.Views = new Dictionary<string, ViewWpfEntity>();
			TreeNodes = new ObservableCollection<ITreeViewElement>();
		}
	}
}
