using System.Windows;
using System.Windows.Controls;
using DataGenerator.ViewModel.StartUp;

namespace DataGenerator.Views.StartUp
{
    /// <summary>
    /// Name under which the connection and its configuration are saved; its DataContext is SaveAsNewConnectionViewModel.
    /// </summary>
    public partial class SaveAsNewConnectionView : UserControl
    {
        public SaveAsNewConnectionViewModel ViewModel => DataContext as SaveAsNewConnectionViewModel;

        public SaveAsNewConnectionView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The DataContext must be a SaveAsNewConnectionViewModel, which does the saving.
        /// </summary>
        private void SaveNewConnection(object sender, RoutedEventArgs e)
        {
            ViewModel.SaveNewConnection();
        }
    }
}
