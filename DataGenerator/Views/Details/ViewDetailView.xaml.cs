using System.Windows.Controls;
using DataGenerator.ViewModel.Details;

namespace DataGenerator.Views.Details
{
    /// <summary>
    /// View detail: its definition and the tables it uses
    /// </summary>
    public partial class ViewDetailView : UserControl
    {
        public ViewDetailViewModel ViewModel => DataContext as ViewDetailViewModel;

        public ViewDetailView()
        {
            InitializeComponent();
            // Re-checks the panel when a new view model arrives, because the definition tab may
            // already be selected.
            DataContextChanged += (s, e) => ShowSelectedPanel();
        }

        private void TabChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged also bubbles up from selectors inside the tabs, so only the tab
            // control's own change counts.
            if (e.OriginalSource == tabs)
            {
                ShowSelectedPanel();
            }
        }

        private void ShowSelectedPanel()
        {
            if (ViewModel == null || tabs.SelectedItem != definitionTab)
            {
                return;
            }

            // The panel is built only while the tab is empty, so it is created at most once per
            // view instance and later tab switches reuse it.
            if (definitionTab.Content == null)
            {
                ViewModel.DetailPanelVM = ViewModel.CreateDetailPanelVM<ViewDetailDefinitionViewModel>();
                definitionTab.Content = ViewModel.DetailPanelVM.View;
            }
        }
    }
}
