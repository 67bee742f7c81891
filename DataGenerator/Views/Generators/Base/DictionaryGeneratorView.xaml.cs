using System.Windows;
using System.Windows.Controls;
using DataGenerator.ViewModel.Generators.Base;

namespace DataGenerator.Views.Generators.Base
{
    public partial class DictionaryGeneratorView : UserControl
    {
        public IDictionaryGeneratorViewModel ViewModel => DataContext as IDictionaryGeneratorViewModel;

        public DictionaryGeneratorView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The DataContext must implement IDictionaryGeneratorViewModel, which does the actual
        /// selection.
        /// </summary>
        private void SelectDictionary(object sender, RoutedEventArgs e)
        {
            ViewModel.SelectDictionary();
        }
    }
}
