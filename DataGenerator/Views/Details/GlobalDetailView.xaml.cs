using System.Windows;
using System.Windows.Controls;
using DataGenerator.ViewModel.Details;

namespace DataGenerator.Views.Details
{
    /// <summary>
    /// Global options: script folder, seeds, indexes, triggers and scripts
    /// </summary>
    public partial class GlobalDetailView : UserControl
    {
        /// <summary>
        /// Null when the DataContext is another type; the handlers below only forward to it and the
        /// view keeps no state.
        /// </summary>
        public GlobalDetailViewModel ViewModel => DataContext as GlobalDetailViewModel;

        public GlobalDetailView()
        {
            InitializeComponent();
        }

        private void BrowseForScriptFolder(object sender, RoutedEventArgs e)
        {
            ViewModel.BrowseForScriptFolder();
        }

        private void SetDefaultScriptFolder(object sender, RoutedEventArgs e)
        {
            ViewModel.SetDefaultScriptFolder();
        }

        private void DisableAllTriggers(object sender, RoutedEventArgs e)
        {
            ViewModel.DisableAllTriggers();
        }

        private void DefaultAllTriggers(object sender, RoutedEventArgs e)
        {
            ViewModel.DefaultAllTriggers();
        }
    }
}
