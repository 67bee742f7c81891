using System.Windows.Controls;

namespace DataGenerator.Views.Generators.ForeignKeyGen
{
    public partial class ForeignKeyRandomHierarchyGeneratorView : UserControl
    {
        /// <summary>
        /// Only loads the XAML; this code-behind adds no behaviour of its own.
        /// </summary>
        public ForeignKeyRandomHierarchyGeneratorView()
        {
            InitializeComponent();
        }
    }
}
