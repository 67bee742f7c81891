using System.Windows;
using System.Windows.Controls;
using DataGenerator.Common.Helper;
using DataGenerator.ViewModel.DefinedValues;

namespace DataGenerator.Views.DefinedValues
{
    public partial class LoadDictionaryFromEnumView
    {
        public LoadDictionaryFromEnumViewModel ViewModel => DataContext as LoadDictionaryFromEnumViewModel;

        public LoadDictionaryFromEnumView()
        {
            InitializeComponent();
        }

        private async void LoadEnumsFromProjectDirectory(object sender, RoutedEventArgs e)
        {
            await ViewModel.LoadEnumsFromProjectDirectoryAsync();
        }

        private async void LoadEnumsFromDll(object sender, RoutedEventArgs e)
        {
            await ViewModel.LoadEnumsFromDllAsync();
        }

        private void SelectedEnumChanged(object sender, SelectionChangedEventArgs e)
        {
            // Must run before the rebuild below, which reads DictionaryData.
            ViewModel.OnSelectedEnumChanged();
            // Unlike the file and database imports, the columns are rebuilt on every enum change
            // without checking ReloadGrid.
            DynamicGridHelper.CreateDataGridWithIncludeHeaders(dataGrid, ViewModel.DictionaryData);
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
