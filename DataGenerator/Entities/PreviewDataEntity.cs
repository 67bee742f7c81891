/*
 * Holds preview data: the rows, a preview type for each column keyed by string, the preview size,
 * the columns and tables involved, and an error text.
 */
using System.Collections.Generic;
using DataLoaders.Helpers;
using SharedComponents.Common.Enums;
using SharedComponents.WpfEntities;
using SharedComponents.WpfEntities.Base;

namespace DataGenerator.Entities
{
    public class PreviewDataEntity : BaseWpfEntity
    {
        private List<PreviewRowData> _Rows;
        public List<PreviewRowData> Rows
        {
            get => _Rows;
            set
            {
                _Rows = value;
                OnPropertyChanged("Rows");
            }
        }

        public Dictionary<string, PreviewColumnType> ColumnsTypes { get; set; }

        /// <summary>
        /// PreviewSize, NeededColumns, NeededTables and Error are auto-properties without change
        /// notification.
        /// </summary>
        public int PreviewSize { get; set; }
        public List<ColumnWpfEntity> NeededColumns { get; set; }
        public List<TableWpfEntity> NeededTables { get; set; }
        public string Error { get; set; }

        /// <summary>
        /// Only Rows and ColumnsTypes are created here. NeededColumns and NeededTables stay null
        /// until they are assigned.
        /// </summary>
        public PreviewDataEntity()
        {
            Rows = new List<PreviewRowData>();
            ColumnsTypes = new Dictionary<string, PreviewColumnType>();
        }
    }
}
