using System.Windows;
using System.Windows.Controls;
using DataGenerator.ViewModel.Progress;

namespace DataGenerator.Views.Progress
{
    /// <summary>
    /// Steps, time and per-table progress of a script generation or execution; its DataContext is ProgressViewModel.
    /// </summary>
    public partial class ProgressView : UserControl
    {
        public ProgressViewModel ViewModel => DataContext as ProgressViewModel;

        public ProgressView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Cancellation is only requested here; stopping the run is up to the view model.
        /// </summary>
        private void CancelExecution(object sender, RoutedEventArgs e)
        {
            ViewModel.CancelExecution();
        }
    }
}
