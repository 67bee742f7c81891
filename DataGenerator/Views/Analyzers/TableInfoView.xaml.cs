using System.Windows.Controls;

namespace DataGenerator.Views.Analyzers
{
    /// <summary>
    /// Analyzer view; its DataContext is TableInfoViewModel.
    /// </summary>
    public partial class TableInfoView : UserControl
    {
        public TableInfoView()
        {
            // Loads the XAML; named elements exist only after this call.
            InitializeComponent();
        }
    }
}
