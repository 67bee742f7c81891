/*
 * Display model for a dictionary's summary and values. Min, Max and Count store into backing
 * fields and raise property-change notifications through the base class, so bound views refresh
 * when they are edited. The other properties are plain auto-properties that raise nothing when
 * they change.
 */
using DataGenerator.DataAccess.Models;
using SharedComponents.Common.Enums;
using SharedComponents.WpfEntities.Base;
using System.Collections.ObjectModel;

namespace DataGenerator.DataAccess.Helpers
{
    public class DictionaryInfoWpfEntity : BaseWpfEntity
    {
        private string _Min;

        private string _Max;

        private int _Count;

        public int Id { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public ObservableCollection<DictionaryValue> Values { get; set; }

        public ColumnDataType DataType { get; set; }

        public string Group { get; set; }

        public string Min
        {
            get { return _Min; }
            // The property name is passed as a literal string, so renaming a property also
            // requires updating this text.
            set { _Min = value; OnPropertyChanged("Min"); }
        }

        public string Max
        {
            get { return _Max; }
            set { _Max = value; OnPropertyChanged("Max"); }
        }

        public int Count
        {
            get { return _Count; }
            set { _Count = value; OnPropertyChanged("Count"); }
        }
    }
}
