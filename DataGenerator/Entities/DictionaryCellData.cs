/*
 * Wraps a single string value for one dictionary cell and calls OnPropertyChanged whenever that
 * value is replaced.
 */
using SharedComponents.WpfEntities.Base;

namespace DataGenerator.Entities
{
    public class DictionaryCellData : BaseWpfEntity
    {
        /// <summary>
        /// The parameterless constructor leaves Value null.
        /// </summary>
        public DictionaryCellData() { }

        public DictionaryCellData(string value)
        {
            Value = value;
        }

        private string _Value;
        public string Value { get => _Value; set { _Value = value; OnPropertyChanged("Value"); } }
    }
}
