using System.Windows;
using System.Windows.Controls;
using DataGenerator.ViewModel.Details;

namespace DataGenerator.Views.Details
{
    /// <summary>
    /// Trigger definition and whether it stays enabled during the execution
    /// </summary>
    public partial class TriggerDetailView : UserControl
    {
        /// <summary>
        /// Null when the DataContext is another type.
        /// </summary>
        public TriggerDetailViewModel ViewModel => DataContext as TriggerDetailViewModel;

        public TriggerDetailView()
        {
            InitializeComponent();
        }

        private void TriggerChecked(object sender, RoutedEventArgs e)
        {
            // The change is handled by InsertVM for this trigger's Data; the view keeps no state.
            ViewModel.InsertVM.CheckedTriggerChanged(ViewModel.Data);
        }
    }
}
