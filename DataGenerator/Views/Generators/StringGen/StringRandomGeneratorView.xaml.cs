using System.Windows;
using System.Windows.Controls;
using DataGenerator.ViewModel.Generators.StringGen;

namespace DataGenerator.Views.Generators.StringGen
{
    public partial class StringRandomGeneratorView : UserControl
    {
        public StringRandomGeneratorViewModel ViewModel => DataContext as StringRandomGeneratorViewModel;

        public StringRandomGeneratorView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The DataContext must be a StringRandomGeneratorViewModel, which does the browsing.
        /// </summary>
        private void Browse(object sender, RoutedEventArgs e)
        {
            ViewModel.Browse();
        }
    }
}
