using System.Windows.Controls;

namespace DataGenerator.Views.Details
{
    public partial class ViewDetailDefinitionView : UserControl
    {
        /// <summary>
        /// Only loads the XAML; this code-behind adds no behaviour of its own.
        /// </summary>
        public ViewDetailDefinitionView()
        {
            InitializeComponent();
        }
    }
}
