using System.Windows;
using System.Windows.Controls;
using DataGenerator.ViewModel.Details;

namespace DataGenerator.Views.Details
{
    /// <summary>
    /// Detail of profiling results; its DataContext is ProfilingResultsDetailViewModel.
    /// </summary>
    public partial class ProfilingResultsDetailView : UserControl
    {
        /// <summary>
        /// Null when the DataContext is of another type.
        /// </summary>
        public ProfilingResultsDetailViewModel ViewModel => DataContext as ProfilingResultsDetailViewModel;

        public ProfilingResultsDetailView()
        {
            InitializeComponent();
        }

        private void ClearFilters(object sender, RoutedEventArgs e)
        {
            // Clearing is left to the view model.
            ViewModel.ClearFilters();
        }
    }
}
