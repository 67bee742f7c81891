using System.Windows;
using System.Windows.Controls;
using DataGenerator.ViewModel.Details;
using DataGenerator.ViewModel.StartUp;

namespace DataGenerator.Views.Details
{
    /// <summary>
    /// Table options and its tabs (scripts, indexes, check constraints, references, data preview)
    /// </summary>
    public partial class TableDetailView : UserControl
    {
        public TableDetailViewModel ViewModel => DataContext as TableDetailViewModel;

        public TableDetailView()
        {
            InitializeComponent();
            // The panel of the selected tab is set again on each DataContext change, because
            // TabChanged does not fire when only the table changes.
            DataContextChanged += (s, e) => ShowSelectedPanel();
        }

        private void TableChecked(object sender, RoutedEventArgs e)
        {
            ViewModel.InsertVM.CheckedTableChanged(ViewModel.Table);
        }

        private void ReuseExistingData(object sender, RoutedEventArgs e)
        {
            ViewModel.InsertVM.ConfigureTableToReuseExistingData(ViewModel.Table);
        }

        private void TabChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only this tab control's own selection; SelectionChanged from lists and grids inside
            // the tabs bubbles up too.
            if (e.OriginalSource == tabs)
            {
                ShowSelectedPanel();
            }
        }

        private void ShowSelectedPanel()
        {
            // Also reached on DataContext changes, including a change to null.
            if (ViewModel == null)
            {
                return;
            }

            if (tabs.SelectedItem == scriptsTab)
            {
                ShowPanel<TableDetailScriptsViewModel>(scriptsTab);
            }
            else if (tabs.SelectedItem == indexesTab)
            {
                ShowPanel<TableDetailIndexesViewModel>(indexesTab);
            }
            else if (tabs.SelectedItem == checkConstraintsTab)
            {
                ShowPanel<TableDetailCheckConstraintsViewModel>(checkConstraintsTab);
            }
            else if (tabs.SelectedItem == referencesTab)
            {
                ShowPanel<TableDetailReferencesViewModel>(referencesTab);
            }
            else if (tabs.SelectedItem == previewTab)
            {
                ShowPanel<TableDataPreviewViewModel>(previewTab);
            }
        }

        private void ShowPanel<T>(TabItem tab) where T : BaseViewModel
        {
            // Each tab's panel is created on first show and then kept.
            if (tab.Content == null)
            {
                tab.Content = ViewModel.CreateDetailPanelVM<T>().View;
            }

            // Read from the view's DataContext, so a kept panel reports the view model it was
            // created with.
            ViewModel.TableDetailPanelVM = (tab.Content as FrameworkElement).DataContext as BaseViewModel;
        }
    }
}
