using System.Windows;
using DataGenerator.ViewModel.Operations;

namespace DataGenerator.Views.Operations
{
    /// <summary>
    /// Delete script of the selected tables and its execution
    /// </summary>
    public partial class DeleteView
    {
        public DeleteViewModel ViewModel => DataContext as DeleteViewModel;

        public DeleteView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// async void because it is an event handler; the await keeps the UI thread free while the
        /// delete script runs.
        /// </summary>
        private async void ExecuteDeleteScript(object sender, RoutedEventArgs e)
        {
            await ViewModel.ExecuteDeleteScriptAsync();
        }
    }
}
