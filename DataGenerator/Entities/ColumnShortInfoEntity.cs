/*
 * Holds a short description of one column, with its name, schema, full name, the column entity it
 * refers to and a checkable flag. Only IsChecked calls OnPropertyChanged when it is set.
 */
using SharedComponents.WpfEntities;
using SharedComponents.WpfEntities.Base;

namespace DataGenerator.Entities
{
    public class ColumnShortInfoEntity : BaseWpfEntity
    {
        public string Name { get; set; }
        public string Schema { get; set; }
        public string FullName { get; set; }

        public ColumnWpfEntity Column { get; set; }

        private bool _IsChecked;
        /// <summary>
        /// The setter calls OnPropertyChanged on every assignment, even when the value does not
        /// change.
        /// </summary>
        public bool IsChecked { get => _IsChecked; set { _IsChecked = value; OnPropertyChanged("IsChecked"); } }
        public string ColumnHeaderAdditionalInfo { get; set; }
    }
}
