using System.Windows.Controls;

namespace DataGenerator.Views.CustomGenerators
{
    public partial class NumericRangeCustomGeneratorView : UserControl
    {
        public NumericRangeCustomGeneratorView()
        {
            // Builds the XAML content before any named element is used.
            InitializeComponent();
        }
    }
}
