/*
 * Describes a reference from a table to a related table through a list of columns, deriving a
 * display string and a nullability flag from those columns.
 */
using SharedComponents.Common.Enums;
using SharedComponents.WpfEntities.Base;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace SharedComponents.WpfEntities {
	[DebuggerDisplay("{RelatedTable.Name}|{Type}")]
	public class ReferenceWpfEntity: BaseWpfEntity {

		public ReferenceType Type {
			get;
			set;
		}

		public TableWpfEntity RelatedTable { get; set; }

		public List<ColumnWpfEntity> RelatedColumns { get; set; }

		public string CommaSeparatedColumns {
			get {
				// For columns named Id and Code this gives "Id, Code"; an empty list gives an
				// empty string.
				return string.Join(", ", RelatedColumns.Select(x => x.Name));
			}
		}

		public bool IsNullableRelation {
			get {
				// True only when every related column is nullable; LINQ All returns true for an
				// empty list.
				return RelatedColumns.All(x => x.IsNullable);
			}
		}

		public ReferenceWpfEntity(TableWpfEntity relatedTable) {
			this.RelatedTable = relatedTable;
			RelatedColumns = new List<ColumnWpfEntity>();
		}
	}
}
