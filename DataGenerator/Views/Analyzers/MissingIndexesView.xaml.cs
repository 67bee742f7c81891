using System.Windows.Controls;

namespace DataGenerator.Views.Analyzers
{
    /// <summary>
    /// Analyzer view; its DataContext is MissingIndexesViewModel.
    /// </summary>
    public partial class MissingIndexesView : UserControl
    {
        public MissingIndexesView()
        {
            // Builds the XAML content; must run before named elements are used.
            InitializeComponent();
        }
    }
}
