using System.Windows;
using System.Windows.Controls;
using DataGenerator.ViewModel.Progress;

namespace DataGenerator.Views.Progress
{
    /// <summary>
    /// Modal window listing schema differences; its DataContext is SchemaDifferenceViewModel.
    /// </summary>
    public partial class SchemaDifferenceView : UserControl
    {
        public SchemaDifferenceViewModel ViewModel => DataContext as SchemaDifferenceViewModel;

        public SchemaDifferenceView()
        {
            InitializeComponent();
        }

        private void Accept(object sender, RoutedEventArgs e)
        {
            // Set before closing so the code reading the result of the modal window sees true;
            // Close leaves Accepted unchanged.
            ViewModel.Accepted = true;
            ViewModel.CloseModalWindow();
        }

        private void Close(object sender, RoutedEventArgs e)
        {
            ViewModel.CloseModalWindow();
        }
    }
}
