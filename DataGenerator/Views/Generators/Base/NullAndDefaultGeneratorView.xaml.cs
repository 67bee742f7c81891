using System.Windows.Controls;

namespace DataGenerator.Views.Generators.Base
{
    public partial class NullAndDefaultGeneratorView : UserControl
    {
        /// <summary>
        /// Only loads the XAML; this code-behind adds no behaviour of its own.
        /// </summary>
        public NullAndDefaultGeneratorView()
        {
            InitializeComponent();
        }
    }
}
