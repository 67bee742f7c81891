using System.Windows;
using System.Windows.Controls;
using DataGenerator.Helpers;
using DataGenerator.ViewModel.Details;

namespace DataGenerator.Views.Details
{
    /// <summary>
    /// All generators of the column; the selected one is added to the column's generators
    /// </summary>
    public partial class ColumnDetailAllGeneratorsView : UserControl
    {
        public ColumnDetailAllGeneratorsViewModel ViewModel => DataContext as ColumnDetailAllGeneratorsViewModel;

        public ColumnDetailAllGeneratorsView()
        {
            InitializeComponent();
        }

        private void AddGenerator(object sender, RoutedEventArgs e)
        {
            // Does nothing when no row is selected or the selected item is not a
            // GeneratorTemplate.
            if (templatesGrid.SelectedItem is GeneratorTemplate template)
            {
                // Only the template's type is passed on.
                ViewModel.SelectNewGenerator(template.Type);
            }
        }
    }
}
