using System.Windows.Controls;

namespace DataGenerator.Views.Generators.TimeGen
{
    public partial class TimeRandomGeneratorView : UserControl
    {
        /// <summary>
        /// Only loads the XAML; this code-behind adds no behaviour of its own.
        /// </summary>
        public TimeRandomGeneratorView()
        {
            InitializeComponent();
        }
    }
}
