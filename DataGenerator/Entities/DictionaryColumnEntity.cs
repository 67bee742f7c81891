/*
 * Describes one dictionary column: its position, name, whether it is included, and its data type.
 * It also supplies per-property validation messages through an overridden string indexer.
 */
using SharedComponents.Common.Enums;
using SharedComponents.Common.Helpers;
using SharedComponents.WpfEntities.Base;

namespace DataGenerator.Entities
{
    public class DictionaryColumnEntity : BaseWpfEntity
    {
        /// <summary>
        /// Index is a plain auto-property and does not call OnPropertyChanged when set.
        /// </summary>
        public int Index { get; set; }

        private string _Name;
        public string Name { get => _Name; set { _Name = value; OnPropertyChanged("Name"); } }

        private bool _Included;
        public bool Included { get => _Included; set { _Included = value; OnPropertyChanged("Included"); } }


        private ColumnDataType _SelectedType;
        public ColumnDataType SelectedType { get => _SelectedType; set { _SelectedType = value; OnPropertyChanged("SelectedType"); } }

        /// <summary>
        /// Returns the check result for the property named in columnName. Name is checked with
        /// Length(1) and SelectedType with ValueOthenThen(ColumnDataType.Unknown). Any other
        /// property name falls through to the base indexer, so new validated properties need their
        /// own branch here.
        /// </summary>
        public override string this[string columnName]
        {
            get
            {
                if (columnName == "Name")
                {
                    return Check(columnName).Length(1);
                }
                else if (columnName == "SelectedType")
                {
                    return Check(columnName).ValueOthenThen(ColumnDataType.Unknown);
                }

                return base[columnName];
            }
        }
    }
}
