using System.Windows.Controls;

namespace DataGenerator.Views.Generators.BoolGen
{
    public partial class BoolFixedValueGeneratorView : UserControl
    {
        /// <summary>
        /// Only loads the XAML; this code-behind adds no behaviour of its own.
        /// </summary>
        public BoolFixedValueGeneratorView()
        {
            InitializeComponent();
        }
    }
}
