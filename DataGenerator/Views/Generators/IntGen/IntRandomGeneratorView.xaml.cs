using System.Windows.Controls;

namespace DataGenerator.Views.Generators.IntGen
{
    public partial class IntRandomGeneratorView : UserControl
    {
        /// <summary>
        /// Only loads the XAML; this code-behind adds no behaviour of its own.
        /// </summary>
        public IntRandomGeneratorView()
        {
            InitializeComponent();
        }
    }
}
