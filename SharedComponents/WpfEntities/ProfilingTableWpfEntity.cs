/*
 * Wraps a table as a node in a profiling result tree, holding its profiled columns in a
 * string-keyed map. The key is taken from the wrapped table; both the child node list and the
 * column map start empty.
 */
using SharedComponents.WpfEntities.Base;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;

namespace SharedComponents.WpfEntities {
	[DebuggerDisplay("{Table.FullName}")]
	public class ProfilingTableWpfEntity: BaseWpfEntity, ITreeViewElement {
		private ObservableCollection<ITreeViewElement> _TreeNodes;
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

		public string Key {
			get {
				// Reads Table.Key, so Table must be assigned before Key is read.
				return this.Table.Key;
			}
		}

		public TableWpfEntity Table { get; set; }

		/// <summary>
		/// Keyed by string and separate from TreeNodes; adding a column here does not add a tree
		/// node.
		/// </summary>
		public Dictionary<string, ProfilingColumnWpfEntity> Columns { get; set; }

		public ProfilingTableWpfEntity() {
			TreeNodes = new ObservableCollection<ITreeViewElement>();
			Columns = new Dictionary<string, ProfilingColumnWpfEntity>();
		}
	}
}
