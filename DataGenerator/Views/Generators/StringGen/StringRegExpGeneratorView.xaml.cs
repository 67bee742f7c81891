using System.Windows;
using System.Windows.Controls;
using DataGenerator.ViewModel.Generators.StringGen;

namespace DataGenerator.Views.Generators.StringGen
{
    public partial class StringRegExpGeneratorView : UserControl
    {
        public StringRegExpGeneratorViewModel ViewModel => DataContext as StringRegExpGeneratorViewModel;

        public StringRegExpGeneratorView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The DataContext must be a StringRegExpGeneratorViewModel, which does the browsing.
        /// </summary>
        private void Browse(object sender, RoutedEventArgs e)
        {
            ViewModel.Browse();
        }
    }
}
