using System.Windows;
using System.Windows.Controls;
using DataGenerator.ViewModel.Generators.GuidGen;

namespace DataGenerator.Views.Generators.GuidGen
{
    public partial class GuidFixedValueGeneratorView : UserControl
    {
        public GuidFixedValueGeneratorViewModel ViewModel => DataContext as GuidFixedValueGeneratorViewModel;

        public GuidFixedValueGeneratorView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The DataContext must be a GuidFixedValueGeneratorViewModel, which produces the new
        /// value.
        /// </summary>
        private void GenerateNew(object sender, RoutedEventArgs e)
        {
            ViewModel.GenerateNew();
        }
    }
}
