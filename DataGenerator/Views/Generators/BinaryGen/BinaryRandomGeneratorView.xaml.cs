using System.Windows.Controls;

namespace DataGenerator.Views.Generators.BinaryGen
{
    public partial class BinaryRandomGeneratorView : UserControl
    {
        /// <summary>
        /// Only loads the XAML; this code-behind adds no behaviour of its own.
        /// </summary>
        public BinaryRandomGeneratorView()
        {
            InitializeComponent();
        }
    }
}
