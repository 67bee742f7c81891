using System.Windows;
using DataGenerator.ViewModel.DefinedValues;

namespace DataGenerator.Views.DefinedValues
{
    public partial class CharacterSetsView
    {
        /// <summary>
        /// Null when the DataContext is another type; each handler below only forwards to it, and
        /// the view keeps no state.
        /// </summary>
        public CharacterSetsViewModel ViewModel => DataContext as CharacterSetsViewModel;

        public CharacterSetsView()
        {
            InitializeComponent();
        }

        private void Add(object sender, RoutedEventArgs e)
        {
            ViewModel.Add();
        }

        private void Edit(object sender, RoutedEventArgs e)
        {
            ViewModel.Edit();
        }

        private void Delete(object sender, RoutedEventArgs e)
        {
            ViewModel.Delete();
        }

        private void GetSelectedElement(object sender, RoutedEventArgs e)
        {
            ViewModel.GetSelectedElement();
        }
    }
}
