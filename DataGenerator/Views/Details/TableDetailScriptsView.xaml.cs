using System.Windows.Controls;

namespace DataGenerator.Views.Details
{
    public partial class TableDetailScriptsView : UserControl
    {
        public TableDetailScriptsView()
        {
            // Builds the XAML content before any named element is used.
            InitializeComponent();
        }
    }
}
