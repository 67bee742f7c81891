using System.Windows.Controls;

namespace DataGenerator.Views.CustomGenerators
{
    public partial class DateRangeCustomGeneratorView : UserControl
    {
        public DateRangeCustomGeneratorView()
        {
            // Loads the XAML; named elements exist only after this call.
            InitializeComponent();
        }
    }
}
