using System.Windows;
using System.Windows.Controls;
using DataGenerator.ViewModel.Analyzers;

namespace DataGenerator.Views.Analyzers
{
    /// <summary>
    /// Analyzer view; its DataContext is MissingIndexesOnFkColumnsViewModel.
    /// </summary>
    public partial class MissingIndexesOnFkColumnsView : UserControl
    {
        /// <summary>
        /// Null when the DataContext is of another type.
        /// </summary>
        public MissingIndexesOnFkColumnsViewModel ViewModel => DataContext as MissingIndexesOnFkColumnsViewModel;

        public MissingIndexesOnFkColumnsView()
        {
            InitializeComponent();
        }

        private async void Analyze(object sender, RoutedEventArgs e)
        {
            // Awaited so the UI thread stays free while the analysis runs.
            await ViewModel.AnalyzeAsync();
        }
    }
}
