/*
 * Represents one custom generator attached to a table as a tree-view node, pairing the generator
 * object with its owning table, a display name and its local and global order. Most properties
 * raise a change notification when set, while UniqueKey, Table, CustomGenerator and the two
 * recalculation helpers are plain properties. Key combines the runtime type name, the table's full
 * name and UniqueKey, so Table must be set before Key is read.
 */
using SharedComponents.Interfaces;
using SharedComponents.WpfEntities.Base;
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;

namespace SharedComponents.WpfEntities {
	[DebuggerDisplay("{Name}|LocalOrder:{LocalOrder}")]
	public class CustomGeneratorInfoWpfEntity: BaseWpfEntity, ITreeViewElement {


		public Guid UniqueKey { get; set; }

		public string Key {
			get {
				// With a table full name T and unique key G this returns
				// "CustomGeneratorInfoWpfEntity.T.G"; GetType reads the runtime type, so a
				// subclass puts its own name first.
				return string.Format("{0}.{1}.{2}", this.GetType().Name, Table.FullName, UniqueKey);
			}
		}

		public TableWpfEntity Table { get; set; }

		public ICustomGenerator CustomGenerator { get; set; }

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

		private string _Name;
		public string Name {
			get { return _Name; }
			set {
				_Name = value;
				OnPropertyChanged("Name");
			}
		}


		/// <summary>
		/// A plain flag and a saved order value with no change notification; nothing in this class
		/// reads them.
		/// </summary>
		public bool IsRecalculatingLocalOrder { get; set; }
		public int PreviousLocalOrder { get; set; }


		private int _LocalOrder;
		public int LocalOrder {
			get { return _LocalOrder; }
			set {
				_LocalOrder = value;
				OnPropertyChanged("LocalOrder");
			}
		}

		private int? _GlobalOrder;
		public int? GlobalOrder {
			get { return _GlobalOrder; }
			set {
				_GlobalOrder = value;
				OnPropertyChanged("GlobalOrder");
			}
		}

		/// <summary>
		/// Only the generator and the table are stored here; UniqueKey, Name, both orders and
		/// TreeNodes keep their default values until they are set.
		/// </summary>
		public CustomGeneratorInfoWpfEntity(TableWpfEntity table, ICustomGenerator cg) {
			this.CustomGenerator = cg;
			Table = table;
		}

		public override string this[string columnName] {
			get {
				// Name is the only column given its own check, marked as required; every other
				// column name falls through to the base indexer.
				if(columnName == "Name") {
					return (string)Check(columnName, true)
						.Required();
				}
				return base[columnName];
			}
		}




	}
}
