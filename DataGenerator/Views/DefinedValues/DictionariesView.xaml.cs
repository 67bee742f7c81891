using System.Windows;
using DataGenerator.ViewModel.DefinedValues;

namespace DataGenerator.Views.DefinedValues
{
    public partial class DictionariesView
    {
        /// <summary>
        /// Null when the DataContext is another type. The handlers below only forward to the view
        /// model, which owns the dictionaries and their values; the view keeps no state of its own.
        /// </summary>
        public DictionariesViewModel ViewModel => DataContext as DictionariesViewModel;

        public DictionariesView()
        {
            InitializeComponent();
        }

        private void AddDictionary(object sender, RoutedEventArgs e)
        {
            ViewModel.AddDictionary();
        }

        private void EditDictionary(object sender, RoutedEventArgs e)
        {
            ViewModel.EditDictionary();
        }

        private void DeleteDictionary(object sender, RoutedEventArgs e)
        {
            ViewModel.DeleteDictionary();
        }

        private void AddDictionaryValue(object sender, RoutedEventArgs e)
        {
            ViewModel.AddDictionaryValue();
        }

        private void EditDictionaryValue(object sender, RoutedEventArgs e)
        {
            ViewModel.EditDictionaryValue();
        }

        private void DeleteDictionaryValue(object sender, RoutedEventArgs e)
        {
            ViewModel.DeleteDictionaryValue();
        }

        private void ClearDistribution(object sender, RoutedEventArgs e)
        {
            ViewModel.ClearDistribution();
        }

        private void GetSelectedDictionary(object sender, RoutedEventArgs e)
        {
            ViewModel.GetSelectedDictionary();
        }
    }
}
