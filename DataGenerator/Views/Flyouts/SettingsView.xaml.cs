using System.Windows.Controls;

namespace DataGenerator.Views.Flyouts
{
    /// <summary>
    /// Settings flyout of the main window; its DataContext is MainWindowViewModel.SettingsVM.
    /// </summary>
    public partial class SettingsView : UserControl
    {
        /// <summary>
        /// Only loads the XAML; this code-behind adds no behaviour of its own.
        /// </summary>
        public SettingsView()
        {
            InitializeComponent();
        }
    }
}
