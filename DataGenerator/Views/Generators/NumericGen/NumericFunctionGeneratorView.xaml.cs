using System.Windows.Controls;

namespace DataGenerator.Views.Generators.NumericGen
{
    public partial class NumericFunctionGeneratorView : UserControl
    {
        /// <summary>
        /// Only loads the XAML; this code-behind adds no behaviour of its own.
        /// </summary>
        public NumericFunctionGeneratorView()
        {
            InitializeComponent();
        }
    }
}
