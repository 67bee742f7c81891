/*
 * Holds the options for a profiling run: a traces path and a connection string as plain
 * properties, plus an optional client process id that raises a change notification when set.
 */
using System.ComponentModel.DataAnnotations;
using System.Windows.Controls;
using SharedComponents.WpfEntities.Base;

namespace SharedComponents.WpfEntities {
	public class ProfilerOptionsWpfEntity: BaseWpfEntity {

		public string TracesPath {
			get;
			set;
		}

		public string ConnectionString { get; set; }

		private int? _ClientProcessId;
		public int? ClientProcessId {
			get { return _ClientProcessId; }
			set {
				_ClientProcessId = value;
				OnPropertyChanged("ClientProcessId");
			}
		}

	}
}
