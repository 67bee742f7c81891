using System.Windows;
using System.Windows.Controls;
using DataGenerator.Common.Helper;
using DataGenerator.ViewModel.DefinedValues;

namespace DataGenerator.Views.DefinedValues
{
    /// <summary>
    /// Dictionary import from a file, shared by the txt, csv and Excel imports (LoadDictionaryFromFileViews.cs)
    /// </summary>
    public partial class LoadDictionaryFromFileView
    {
        public LoadDictionaryFromFileViewModel ViewModel => DataContext as LoadDictionaryFromFileViewModel;

        public LoadDictionaryFromFileView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Recreates the grid columns for newly loaded dictionary data
        /// </summary>
        public void ReloadGrid()
        {
            // Nothing to do unless the view model has flagged new data.
            if (!ViewModel.ReloadGrid)
            {
                return;
            }

            // Cleared before rebuilding so a later call does not rebuild the same data again.
            ViewModel.ReloadGrid = false;
            DynamicGridHelper.CreateDataGridWithIncludeHeaders(dataGrid, ViewModel.DictionaryData);
        }

        private void Browse(object sender, RoutedEventArgs e)
        {
            ViewModel.Browse();
            // Browse returns synchronously, so the flag can be checked right after it.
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
