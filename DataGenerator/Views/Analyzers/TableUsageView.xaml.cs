using System.Windows.Controls;

namespace DataGenerator.Views.Analyzers
{
    /// <summary>
    /// Analyzer view; its DataContext is TableUsageViewModel.
    /// </summary>
    public partial class TableUsageView : UserControl
    {
        public TableUsageView()
        {
            // Builds the XAML content before any named element is used.
            InitializeComponent();
        }
    }
}
