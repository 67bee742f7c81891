/*
 * Describes a key column with the columns that reference it, and a checkbox state that starts
 * checked and notifies bindings when it changes.
 */
using SharedComponents.WpfEntities.Base;
using System.Collections.Generic;

namespace SharedComponents.WpfEntities
{
    [System.Diagnostics.DebuggerDisplay("{Column.Table.FullName}.{Column.Name}, ReferencedBy: {ReferencedBy.Count}")]
    public class PrimaryKeyInfo : BaseWpfEntity
    {
        public PrimaryKeyInfo()
        {
            this.IsChecked = true;
            this.ReferencedBy = new List<ColumnWpfEntity>();
        }


        bool _IsChecked;

        public ColumnWpfEntity Column { get; set; }

        /// <summary>
        /// Reads the owning table's row count each time and gives 0 when the count is null. Column
        /// and its Table must be set.
        /// </summary>
        public long NumberOfRows => Column.Table.NumberOfExistingRows.GetValueOrDefault();
        
        public List<ColumnWpfEntity> ReferencedBy { get; set; }

        public string HintsCommaSeparated { get; set; }

        public bool IsView { get; set; }

        public bool IsChecked
        {
            get { return _IsChecked; }
            set { _IsChecked = value; OnPropertyChanged("IsChecked"); }
        }
    }
}
