/*
 * Holds the cells of one dictionary row as a list of DictionaryCellData.
 */
using System.Collections.Generic;
using SharedComponents.WpfEntities.Base;

namespace DataGenerator.Entities
{
    public class DictionaryRowData : BaseWpfEntity
    {
        private List<DictionaryCellData> _Cells;
        /// <summary>
        /// Only replacing the whole list calls OnPropertyChanged. Adding a cell to the existing
        /// list does not.
        /// </summary>
        public List<DictionaryCellData> Cells { get => _Cells; set { _Cells = value; OnPropertyChanged("Cells"); } }

        /// <summary>
        /// Starts with an empty list so Cells is not null on a new row.
        /// </summary>
        public DictionaryRowData()
        {
            Cells = new List<DictionaryCellData>();
        }
    }
}
