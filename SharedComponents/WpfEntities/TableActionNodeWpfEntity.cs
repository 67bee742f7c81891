/*
 * Acts as an "Actions" tree node under a table, and its three-state check mirrors and drives the
 * check state of the table's column nodes. Setting IsChecked to true or false pushes that value
 * down to every enabled column; setting it to null leaves the columns alone. On construction, and
 * whenever SetIsCheckedToDefault is called, the state is read back from the columns: all alike
 * gives their shared value, a mix gives null, and no columns gives false.
 */
using SharedComponents.WpfEntities.Base;
using System.Collections.ObjectModel;
using System.Linq;

namespace SharedComponents.WpfEntities {
	public class TableActionNodeWpfEntity: BaseWpfEntity, ITreeViewElement {

		/// <summary>
		/// True only while CheckChanged is writing to the columns; during that time the IsChecked
		/// setter ignores every assignment to this node.
		/// </summary>
		private bool _internalChange = false;

		public TableActionNodeWpfEntity(TableWpfEntity table) {
			this.Table = table;
			// Reads Table.TreeNodes, so the table and its node list must exist before this node is
			// built.
			SetIsCheckedToDefault();
		}

		public string Key {
			get {
				return this.Table.Key + ".Actions";
			}
		}


		public TableWpfEntity Table { get; set; }

		private ObservableCollection<ITreeViewElement> _TreeNodes;
		public ObservableCollection<ITreeViewElement> TreeNodes {
			get {
				return this._TreeNodes;
			}
			set {
				this._TreeNodes = value;
				this.OnPropertyChanged("TreeNodes");
			}
		}

		private bool _IsExpanded;
		public bool IsExpanded {
			get {
				return this._IsExpanded;
			}
			set {
				this._IsExpanded = value;
				this.OnPropertyChanged("IsExpanded");
			}
		}

		/// <summary>
		/// Check / Uncheck all its children 
		/// </summary>
		private bool? _IsChecked;
		public bool? IsChecked {
			get {
				return this._IsChecked;
			}
			set {
				if(this._internalChange) {
					return;
				}
				this._IsChecked = value;
				this.CheckChanged();
				this.OnPropertyChanged("IsChecked");
			}
		}

		protected virtual void CheckChanged() {
			// A null, indeterminate state changes no columns.
			if(!this._IsChecked.HasValue) {
				return;
			}
			this._internalChange = true;

			// ToList takes a snapshot, so the column setters run against a fixed list; disabled
			// columns keep their own state.
			foreach(ColumnWpfEntity oTreeViewItem in this.Table.TreeNodes.OfType<ColumnWpfEntity>().ToList()) {
				if(oTreeViewItem.IsEnabled) {
					oTreeViewItem.IsChecked = this._IsChecked.Value;
				}
			}

			this._internalChange = false;
		}

		private bool _IsSelected;
		public bool IsSelected {
			get {
				return this._IsSelected;
			}
			set {
				this._IsSelected = value;
				this.OnPropertyChanged("IsSelected");
			}
		}

		public void SetIsCheckedToDefault() {
			var columns = this.Table.TreeNodes.OfType<ColumnWpfEntity>().ToList();
			if(columns.Count == 0) {
				this.IsChecked = false;
				return;
			}
			// Compares each column with the first: for the checks true, true, false the third one
			// differs and the node becomes null; for true, true it becomes true.
			for(int i = 1; i < columns.Count; i++) {
				if(columns[0].IsChecked != columns[i].IsChecked) {
					this.IsChecked = null;
					return;
				}
			}
			this.IsChecked = columns[0].IsChecked;

		}


	}
}
