using System.Windows.Controls;

namespace DataGenerator.Views.Details
{
    public partial class ColumnDetailCheckConstraintsView : UserControl
    {
        public ColumnDetailCheckConstraintsView()
        {
            // Loads the XAML; named elements exist only after this call.
            InitializeComponent();
        }
    }
}
