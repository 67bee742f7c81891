/*
 * Groups a table's triggers under one tree node. Both the trigger list and the child node list
 * start empty and are kept apart, and the key is always null.
 */
using SharedComponents.WpfEntities.Base;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace SharedComponents.WpfEntities {
	public class TriggersListWpfEntity: BaseWpfEntity, ITreeViewElement {
		public string Key {
			get {
				return null;
			}
		}

		/// <summary>
		/// A plain list, separate from TreeNodes; adding a trigger here does not add a child node.
		/// </summary>
		public List<TriggerWpfEntity> Triggers { get; set; }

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

		public TriggersListWpfEntity() {
			TreeNodes = new ObservableCollection<ITreeViewElement>();
			Triggers = new List<TriggerWpfEntity>();
		}
	}
}
