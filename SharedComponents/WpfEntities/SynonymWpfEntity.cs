/*
 * Holds a synonym's identity and base object name; FullName wraps the schema and name in brackets,
 * as in [dbo].[Orders].
 */
using System.Diagnostics;

namespace SharedComponents.WpfEntities {
	[DebuggerDisplay("{Name}")]
	public class SynonymWpfEntity {

		public DatabaseWpfEntity Db { get; set; }

		public int Id { get; set; }

		public string Name { get; set; }

		public string Schema { get; set; }

		public int SchemaId { get; set; }

		public string BaseObjectName { get; set; }

		public string FullName {
			get {

				return "[" + this.Schema + "].[" + this.Name + "]";
			}
		}

	}
}
