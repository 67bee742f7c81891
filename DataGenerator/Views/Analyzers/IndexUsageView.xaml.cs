using System.Windows.Controls;

namespace DataGenerator.Views.Analyzers
{
    /// <summary>
    /// Analyzer view; its DataContext is IndexUsageViewModel.
    /// </summary>
    public partial class IndexUsageView : UserControl
    {
        public IndexUsageView()
        {
            // Loads the XAML; named elements exist only after this call.
            InitializeComponent();
        }
    }
}
