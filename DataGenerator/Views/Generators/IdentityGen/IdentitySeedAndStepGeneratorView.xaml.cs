using System.Windows;
using System.Windows.Controls;
using DataGenerator.ViewModel.Generators.IdentityGen;

namespace DataGenerator.Views.Generators.IdentityGen
{
    public partial class IdentitySeedAndStepGeneratorView : UserControl
    {
        public IdentitySeedAndStepGeneratorViewModel ViewModel => DataContext as IdentitySeedAndStepGeneratorViewModel;

        public IdentitySeedAndStepGeneratorView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The DataContext must be an IdentitySeedAndStepGeneratorViewModel, which does the work.
        /// </summary>
        private void CurrentSeedAndStep(object sender, RoutedEventArgs e)
        {
            ViewModel.CurrentSeedAndStep();
        }
    }
}
