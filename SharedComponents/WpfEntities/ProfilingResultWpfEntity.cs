/*
 * Forms the root node of a profiling result, holding summary counts, the total duration, the full
 * list of queries and their grouped form. The group collection and the child node list are created
 * empty by the constructor. The key is the runtime type name, and the name is a fixed localized
 * label.
 */
using SharedComponents.WpfEntities.Base;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace SharedComponents.WpfEntities {
	public class ProfilingResultWpfEntity: BaseWpfEntity, ITreeViewElement {

		private ObservableCollection<ITreeViewElement> _TreeNodes;

		public string Key {
			get {
				// Gives "ProfilingResultWpfEntity" for this type, or a subclass's name when the
				// runtime type is derived.
				return this.GetType().Name;
			}
		}

		public string Name { get { return DataGenerator.Resources.Languages.Languages.lblProfilingResults; } }

		/// <summary>
		/// The four counts are plain properties and raise no change notification when they are set.
		/// </summary>
		public int NumberOfQueryGroups { get; set; }

		public int NumberOfQueryStatements { get; set; }

		public int NumberOfNotAnalyzedCompletly { get; set; }

		public int NumberOfUniqueTables { get; set; }

		private List<ProfilingQueryStatementWpfEntity> _AllQueries;
		/// <summary>
		/// Raises a change notification only when the list itself is replaced, not when items are
		/// added to it.
		/// </summary>
		public List<ProfilingQueryStatementWpfEntity> AllQueries {
			get { return _AllQueries; }
			set {
				_AllQueries = value;
				OnPropertyChanged("AllQueries");
			}
		}

		private TimeSpan _Duration;
		public TimeSpan Duration {
			get { return _Duration; }
			set {
				_Duration = value;
				OnPropertyChanged("Duration");
			}
		}


		private ObservableCollection<ProfilingGrouppedQueryWpfEntity> _GruppedQueries;
		/// <summary>
		/// An observable collection, so items added to it are reported on their own, separately
		/// from replacing the whole collection.
		/// </summary>
		public ObservableCollection<ProfilingGrouppedQueryWpfEntity> GruppedQueries {
			get { return _GruppedQueries; }
			set {
				_GruppedQueries = value;
				OnPropertyChanged("GruppedQueries");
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

		public ProfilingResultWpfEntity() {
			GruppedQueries = new ObservableCollection<ProfilingGrouppedQueryWpfEntity>();
			TreeNodes = new ObservableCollection<ITreeViewElement>();
		}



	}
}
