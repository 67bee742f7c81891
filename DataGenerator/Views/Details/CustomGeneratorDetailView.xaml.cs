using System.Windows;
using System.Windows.Controls;
using DataGenerator.ViewModel.Details;

namespace DataGenerator.Views.Details
{
    /// <summary>
    /// Custom generator: quantity, order, seed, its own settings view and the preview
    /// </summary>
    public partial class CustomGeneratorDetailView : UserControl
    {
        public CustomGeneratorDetailViewModel ViewModel => DataContext as CustomGeneratorDetailViewModel;

        public CustomGeneratorDetailView()
        {
            InitializeComponent();
        }

        private void DeleteCustomGenerator(object sender, RoutedEventArgs e)
        {
            // Deletion is handled by InsertVM, given this generator's CgInfo.
            ViewModel.InsertVM.DeleteCustomGenerator(ViewModel.CgInfo);
        }

        private void TabChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only this tab control's own switch to the preview tab counts; nested selectors also
            // raise SelectionChanged.
            if (e.OriginalSource != tabs || ViewModel == null || tabs.SelectedItem != previewTab)
            {
                return;
            }

            // The preview panel and its view model are created once, on first show, and then kept
            // with the tab.
            if (previewTab.Content == null)
            {
                ViewModel.CustomGeneratorDetailPanelVM = ViewModel.CreateDetailPanelVM<CustomGeneratorDataPreviewViewModel>();
                previewTab.Content = ViewModel.CustomGeneratorDetailPanelVM.View;
            }
        }
    }
}
