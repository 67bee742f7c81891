using System.Windows;
using System.Windows.Controls;
using DataGenerator.ViewModel.Generators.BinaryGen;

namespace DataGenerator.Views.Generators.BinaryGen
{
    public partial class BinaryFixedPathGeneratorView : UserControl
    {
        public BinaryFixedPathGeneratorViewModel ViewModel => DataContext as BinaryFixedPathGeneratorViewModel;

        public BinaryFixedPathGeneratorView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The DataContext must be a BinaryFixedPathGeneratorViewModel, which does the browsing.
        /// </summary>
        private void Browse(object sender, RoutedEventArgs e)
        {
            ViewModel.Browse();
        }
    }
}
