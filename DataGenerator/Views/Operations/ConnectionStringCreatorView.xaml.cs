using System.Windows;
using System.Windows.Controls;
using DataGenerator.ViewModel.Operations;

namespace DataGenerator.Views.Operations
{
    /// <summary>
    /// Modal window building a connection string; its DataContext is ConnectionStringCreatorViewModel.
    /// </summary>
    public partial class ConnectionStringCreatorView : UserControl
    {
        public ConnectionStringCreatorViewModel ViewModel => DataContext as ConnectionStringCreatorViewModel;

        public ConnectionStringCreatorView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Confirm only closes the modal window; the connection string itself is assembled in the
        /// view model.
        /// </summary>
        private void Confirm(object sender, RoutedEventArgs e)
        {
            ViewModel.CloseModalWindow();
        }
    }
}
