/*
 * Wraps a column as a node in a profiling result tree, adding whether a query used it. Its key is
 * taken from the wrapped column, and the child node list starts empty.
 */
using SharedComponents.WpfEntities.Base;
using System.Collections.ObjectModel;
using System.Diagnostics;

namespace SharedComponents.WpfEntities {
	[DebuggerDisplay("{Column.Name}")]
	public class ProfilingColumnWpfEntity: BaseWpfEntity, ITreeViewElement {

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

		/// <summary>
		/// Reads Column.Key, so Column must be assigned before Key is read.
		/// </summary>
		public string Key {
			get {
				return this.Column.Key;
			}
		}

		public ColumnWpfEntity Column { get; set; }

		/// <summary>
		/// A plain property with no change notification.
		/// </summary>
		public bool IsUsedByQuery { get; set; }


		public ProfilingColumnWpfEntity() {
			TreeNodes = new ObservableCollection<ITreeViewElement>();
		}
	}
}
