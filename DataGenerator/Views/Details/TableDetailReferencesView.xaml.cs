using System.Windows.Controls;

namespace DataGenerator.Views.Details
{
    public partial class TableDetailReferencesView : UserControl
    {
        public TableDetailReferencesView()
        {
            // Loads the XAML; named elements exist only after this call.
            InitializeComponent();
        }
    }
}
