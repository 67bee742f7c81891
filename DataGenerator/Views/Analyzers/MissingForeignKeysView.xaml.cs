using System.Windows;
using System.Windows.Controls;
using DataGenerator.ViewModel.Analyzers;

namespace DataGenerator.Views.Analyzers
{
    /// <summary>
    /// Missing foreign keys analyzer; its DataContext is MissingForeignKeysViewModel.
    /// </summary>
    public partial class MissingForeignKeysView : UserControl
    {
        /// <summary>
        /// Null when the DataContext is not a MissingForeignKeysViewModel; every handler below
        /// relies on it.
        /// </summary>
        public MissingForeignKeysViewModel ViewModel => DataContext as MissingForeignKeysViewModel;

        public MissingForeignKeysView()
        {
            InitializeComponent();
        }

        private void AllTablesSelectedClick(object sender, RoutedEventArgs e)
        {
            // IsChecked is a nullable bool, so the indeterminate state is passed on as null.
            ViewModel.AllTablesSelectedChanged((sender as CheckBox).IsChecked);
        }

        private void PrimaryKeyCheckedClick(object sender, RoutedEventArgs e)
        {
            // A primary key toggle can change whether all tables count as selected, so the
            // select-all state is recomputed.
            ViewModel.AllTablesSelected = ViewModel.ManageSelectAllPrimaryKeysState();
        }

        private async void FindSuspects(object sender, RoutedEventArgs e)
        {
            // Earlier state is reset before the new search starts.
            ViewModel.ResetDataGetSuspects();
            await ViewModel.GetColumnsSuspectedToBeFkAsync();
        }

        private async void Analyze(object sender, RoutedEventArgs e)
        {
            await ViewModel.AnalyzeAsync();
        }

        private void CancelAnalyze(object sender, RoutedEventArgs e)
        {
            // Only sets a flag on the analyzer; nothing is stopped or awaited here.
            ViewModel.Analyzer.AnalyzeCancelled = true;
        }

        private void FilterCorrelation(object sender, RoutedEventArgs e)
        {
            ViewModel.FilterCorrelation();
        }
    }
}
