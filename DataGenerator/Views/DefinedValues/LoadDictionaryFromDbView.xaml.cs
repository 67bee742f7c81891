using System.Windows;
using System.Windows.Controls;
using DataGenerator.Common.Helper;
using DataGenerator.ViewModel.DefinedValues;

namespace DataGenerator.Views.DefinedValues
{
    public partial class LoadDictionaryFromDbView
    {
        public LoadDictionaryFromDbViewModel ViewModel => DataContext as LoadDictionaryFromDbViewModel;

        public LoadDictionaryFromDbView()
        {
            InitializeComponent();
        }

        private async void LoadData(object sender, RoutedEventArgs e)
        {
            await ViewModel.LoadDataForTableAsync();
            // Columns are rebuilt only when the view model flags new data; the flag is cleared
            // first so the same data is not rebuilt twice.
            if (ViewModel.ReloadGrid)
            {
                ViewModel.ReloadGrid = false;
                DynamicGridHelper.CreateDataGridWithIncludeHeaders(dataGrid, ViewModel.DictionaryData);
            }
        }

        private async void Save(object sender, RoutedEventArgs e)
        {
            await ViewModel.SaveAsync();
        }

        private void AddingNewRow(object sender, AddingNewItemEventArgs e)
        {
            // New grid rows go through the helper, against the same data the columns were built
            // from.
            DynamicGridHelper.AddingNewRow(e, ViewModel.DictionaryData);
        }
    }
}
