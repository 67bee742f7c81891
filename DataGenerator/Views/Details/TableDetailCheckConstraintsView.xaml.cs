using System.Windows.Controls;

namespace DataGenerator.Views.Details
{
    public partial class TableDetailCheckConstraintsView : UserControl
    {
        public TableDetailCheckConstraintsView()
        {
            // Loads the XAML; named elements exist only after this call.
            InitializeComponent();
        }
    }
}
