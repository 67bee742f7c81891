using System.Windows;
using System.Windows.Controls;
using DataGenerator.ViewModel.Details;

namespace DataGenerator.Views.Details
{
    /// <summary>
    /// Adds a new custom generator to the table
    /// </summary>
    public partial class CustomGeneratorListDetailView : UserControl
    {
        public CustomGeneratorListDetailViewModel ViewModel => DataContext as CustomGeneratorListDetailViewModel;

        public CustomGeneratorListDetailView()
        {
            InitializeComponent();
        }

        private void AddNewCustomGenerator(object sender, RoutedEventArgs e)
        {
            // Without a selected custom generator the click does nothing.
            if (ViewModel.SelectedCustomGenerator != null)
            {
                ViewModel.AddNewCustomGenerator();
            }
        }
    }
}
