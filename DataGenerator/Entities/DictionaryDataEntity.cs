/*
 * Holds a dictionary being edited. It has a list of column definitions, the data types a column
 * may take, and an observable collection of rows whose cells follow the column order.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using DataGenerator.Helpers;
using SharedComponents.Common.Enums;
using SharedComponents.WpfEntities.Base;

namespace DataGenerator.Entities
{
    public class DictionaryDataEntity : BaseWpfEntity
    {
        /// <summary>
        /// Computed each time it is read, so with 2 columns it is true and with 1 or 0 it is false.
        /// No change notification is raised when Columns grows.
        /// </summary>
        public bool ShowIncludedFlag => Columns.Count > 1;

        /// <summary>
        /// Columns is a plain List, so adding or removing columns does not notify bound views.
        /// </summary>
        public List<DictionaryColumnEntity> Columns { get; set; } = new List<DictionaryColumnEntity>();
        public List<ColumnDataType> DataTypeItems { get; set; }

        private ObservableCollection<DictionaryRowData> _Rows;
        public ObservableCollection<DictionaryRowData> Rows
        {
            get => _Rows;
            set
            {
                _Rows = value;
                OnPropertyChanged("Rows");
            }
        }

        /// <summary>
        /// Each new instance starts with an empty Rows collection, and DataTypeItems is filled from
        /// DictionaryHelper.GetSupportedDictionaryTypes.
        /// </summary>
        public DictionaryDataEntity()
        {
            Rows = new ObservableCollection<DictionaryRowData>();
            DataTypeItems = DictionaryHelper.GetSupportedDictionaryTypes();
        }
    }
}
