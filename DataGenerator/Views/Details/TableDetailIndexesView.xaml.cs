using System.Windows.Controls;

namespace DataGenerator.Views.Details
{
    public partial class TableDetailIndexesView : UserControl
    {
        public TableDetailIndexesView()
        {
            // Builds the XAML content before any named element is used.
            InitializeComponent();
        }
    }
}
