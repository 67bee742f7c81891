using System.Windows.Controls;

namespace DataGenerator.Views.Generators.DateTimeGen
{
    public partial class DateTimeRandomGeneratorView : UserControl
    {
        public DateTimeRandomGeneratorView()
        {
            InitializeComponent();
        }
    }
}
