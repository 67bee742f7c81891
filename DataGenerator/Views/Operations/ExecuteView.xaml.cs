using System.Windows;
using System.Windows.Controls;
using DataGenerator.ViewModel.Operations;

namespace DataGenerator.Views.Operations
{
    /// <summary>
    /// Loads a script folder and executes it; its DataContext is ExecuteViewModel.
    /// </summary>
    public partial class ExecuteView : UserControl
    {
        public ExecuteViewModel ViewModel => DataContext as ExecuteViewModel;

        public ExecuteView()
        {
            InitializeComponent();
        }

        private void BrowseForScriptFolder(object sender, RoutedEventArgs e)
        {
            ViewModel.BrowseForScriptFolder();
        }

        /// <summary>
        /// Loading is synchronous here, unlike execution, which is awaited.
        /// </summary>
        private void LoadScriptedTables(object sender, RoutedEventArgs e)
        {
            ViewModel.LoadScriptedTables();
        }

        /// <summary>
        /// async void because it is an event handler; the await keeps the UI thread free while the
        /// script runs.
        /// </summary>
        private async void ExecuteScript(object sender, RoutedEventArgs e)
        {
            await ViewModel.ExecuteScriptAsync();
        }
    }
}
