/*
 * Represents a table trigger as a tree node, holding its body and flags for the events it fires
 * on, its timing and whether it is disabled. The key joins the runtime type name, the table's full
 * name and the trigger name, so Table must be set first.
 */
using SharedComponents.WpfEntities.Base;
using System.Collections.ObjectModel;

namespace SharedComponents.WpfEntities {
	public class TriggerWpfEntity: CheckNameWpfEntity, ITreeViewElement {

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
				// With table full name T and trigger name N this gives "TriggerWpfEntity.T.N".
				return this.GetType().Name + "." + this.Table.FullName + "." + this.Name;
			}
		}

		public TableWpfEntity Table { get; set; }

		public string Body { get; set; }



		/// <summary>
		/// These six flags are plain properties and raise no change notification when they are set.
		/// </summary>
		public bool IsUpdate { get; set; }

		public bool IsDelete { get; set; }

		public bool IsInsert { get; set; }

		public bool IsAfter { get; set; }

		public bool IsInsteadOf { get; set; }

		public bool IsDisabled { get; set; }


		public TriggerWpfEntity() {
			TreeNodes = new ObservableCollection<ITreeViewElement>();
		}
	}
}
