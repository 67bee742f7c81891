/*
 * Groups profiled query statements that share a query group under one tree node, exposing their
 * tables and a display name built from the group number. Its name is computed and can't be
 * assigned.
 */
using SharedComponents.WpfEntities.Base;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace SharedComponents.WpfEntities {
	public class ProfilingGrouppedQueryWpfEntity: CheckNameWpfEntity, ITreeViewElement {

		private ObservableCollection<ITreeViewElement> _TreeNodes;

		public string Key {
			get {
				return null;
			}
		}


		public Dictionary<string, ProfilingTableWpfEntity> Tables { get; set; }

		public List<ProfilingQueryStatementWpfEntity> QueryStatements { get; set; }


		public int QueryGroup {
			get {
				// Reads the group from the first statement; a null or empty statement list gives
				// 0.
				return this.QueryStatements?.FirstOrDefault()?.QueryGroup ?? 0;
			}
		}


		public override string Name {
			get {
				// For group 3 this gives the localized label followed by " - 3".
				return $"{DataGenerator.Resources.Languages.Languages.lblGruppedQueryName} - {this.QueryGroup}";
			}

			set {
				// Any assignment to Name throws NotSupportedException, so callers must not set it.
				throw new NotSupportedException();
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

	}
}
