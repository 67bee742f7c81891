using System.Windows;
using System.Windows.Controls;
using DataGenerator.Common.Helper;
using DataGenerator.ViewModel.DefinedValues;

namespace DataGenerator.Views.DefinedValues
{
    public partial class LoadDictionaryFromCsvFileView
    {
        public LoadDictionaryFromCsvFileViewModel ViewModel => DataContext as LoadDictionaryFromCsvFileViewModel;

        public LoadDictionaryFromCsvFileView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Recreates the grid columns for newly loaded dictionary data
        /// </summary>
        public void ReloadGrid()
        {
            if (!ViewModel.ReloadGrid)
            {
                return;
            }

            ViewModel.ReloadGrid = false;
            DynamicGridHelper.CreateDataGridWithIncludeHeaders(dataGrid, ViewModel.DictionaryData);
        }

        private void Browse(object sender, RoutedEventArgs e)
        {
            ViewModel.Browse();
            ReloadGrid();
        }

        private async void Save(object sender, RoutedEventArgs e)
        {
            await ViewModel.SaveAsync();
        }

        private void AddingNewRow(object sender, AddingNewItemEventArgs e)
        {
            DynamicGridHelper.AddingNewRow(e, ViewModel.DictionaryData);
        }
    }
}
