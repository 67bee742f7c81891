/*
 * Holds one captured SQL statement from a profiling trace: its text and plan, timing, the session
 * and client that ran it, and the tables it touched. QueryGroup is the value a grouped-query node
 * reads from its first statement to number itself. The constructor starts the table map empty and
 * sets a fixed name; TreeNodes stays unset until a caller assigns it.
 */
using SharedComponents.DataContainers.SqlContainers;
using SharedComponents.WpfEntities.Base;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace SharedComponents.WpfEntities {
	public class ProfilingQueryStatementWpfEntity: CheckNameWpfEntity, ITreeViewElement {


		private ObservableCollection<ITreeViewElement> _TreeNodes;

		/// <summary>
		/// Always null; this node has no key of its own.
		/// </summary>
		public string Key {
			get {
				return null;
			}
		}

		public int Id { get; set; }

		public string SqlText { get; set; }

		public DateTime EventTime { get; set; }

		public string Plan { get; set; }

		public int DatabaseId { get; set; }

		public TimeSpan Duration { get; set; }

		public string ObjectName { get; set; }

		public string ObjectType { get; set; }

		public int ClientProcessId { get; set; }

		public string SessionNTUserName { get; set; }

		public string NTUserName { get; set; }

		public string ClientHostName { get; set; }

		public string ClientAppName { get; set; }

		public bool IsSystem { get; set; }

		public string QueryHash { get; set; }

		public string UserName { get; set; }

		/// <summary>
		/// A plain flag with no change notification.
		/// </summary>
		public bool NotAnalyzedCompletly { get; set; }

		/// <summary>
		/// Keyed by string; the constructor starts it empty.
		/// </summary>
		public Dictionary<string, ProfilingTableWpfEntity> Tables { get; set; }

		public string SqlTextHeader { get; set; }

		public int QueryGroup { get; set; }

		/// <summary>
		/// A separate list of table references, distinct from the Tables map.
		/// </summary>
		public List<TableReference> TablesFoundByAnalyzer { get; set; }

		public string TSqlStack { get; set; }

		public string SqlTextStatement { get; set; }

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

		public ProfilingQueryStatementWpfEntity() {
			Tables = new Dictionary<string, ProfilingTableWpfEntity>();

			// Assigns the fixed display name "Query" through the inherited Name.
			this.Name = "Query";
		}
 



	}
}
