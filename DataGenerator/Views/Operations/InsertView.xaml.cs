using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DataGenerator.ViewModel.Details;
using DataGenerator.ViewModel.Operations;
using SharedComponents.WpfEntities;

namespace DataGenerator.Views.Operations
{
    /// <summary>
    /// Tree of the database objects and the detail of the selected one
    /// </summary>
    public partial class InsertView : UserControl
    {
        public InsertViewModel ViewModel => DataContext as InsertViewModel;

        public InsertView()
        {
            InitializeComponent();
            // Subscribed in code so the PropertyChanged hook can follow each DataContext
            // replacement.
            DataContextChanged += InsertView_DataContextChanged;
        }

        private void InsertView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Unhook the old view model first so a replaced one no longer drives ShowDetail on
            // this view.
            if (e.OldValue is InsertViewModel oldVM)
            {
                oldVM.PropertyChanged -= ViewModel_PropertyChanged;
            }
            if (e.NewValue is InsertViewModel newVM)
            {
                newVM.PropertyChanged += ViewModel_PropertyChanged;
            }
            // Also runs when the new DataContext is not an InsertViewModel, which clears the
            // detail area.
            ShowDetail();
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a change of the selected detail needs a new view; all other property changes
            // are ignored.
            if (e.PropertyName == nameof(InsertViewModel.DetailsVM))
            {
                ShowDetail();
            }
        }

        /// <summary>
        /// Shows the view of the selected detail (created once per detail view model)
        /// </summary>
        private void ShowDetail()
        {
            BaseDetailViewModel detailVM = ViewModel?.DetailsVM;
            if (detailVM == null)
            {
                detail.Content = null;
                return;
            }

            // Uses the detail's existing View when set and asks GetView only otherwise;
            // DataContext is reassigned each time so the view shows this detail.
            UserControl view = detailVM.View ?? detailVM.GetView();
            view.DataContext = detailVM;
            detail.Content = view;
        }

        private void TreeSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            ViewModel?.SelectedTreeItemChanged(e.NewValue);
        }

        private void TreeNodeChecked(object sender, RoutedEventArgs e)
        {
            // The checkbox's DataContext is the tree node; a node of any type not listed below is
            // ignored.
            object node = (sender as FrameworkElement)?.DataContext;

            // The first matching case wins, so order matters only if any of these node types
            // derive from one another.
            switch (node)
            {
                case TableWpfEntity table:
                    ViewModel.CheckedTableChanged(table);
                    break;
                case ViewWpfEntity view:
                    ViewModel.CheckedViewChanged(view);
                    break;
                case ViewTableWpfEntity viewTable:
                    ViewModel.CheckedViewTableChanged(viewTable);
                    break;
                case ColumnWpfEntity column:
                    ViewModel.CheckedColumnChanged(column);
                    break;
                // View and profiling columns forward their underlying Column, so every column
                // check goes through one method.
                case ViewColumnWpfEntity viewColumn:
                    ViewModel.CheckedColumnChanged(viewColumn.Column);
                    break;
                case ProfilingColumnWpfEntity profilingColumn:
                    ViewModel.CheckedColumnChanged(profilingColumn.Column);
                    break;
                case TriggerWpfEntity trigger:
                    ViewModel.CheckedTriggerChanged(trigger);
                    break;
                case ProfilingTableWpfEntity profilingTable:
                    ViewModel.CheckedProfilingTableChanged(profilingTable);
                    break;
                // An action node passes each column of its table to the column handler; the
                // table's other tree nodes are skipped.
                case TableActionNodeWpfEntity actions:
                    foreach (ColumnWpfEntity column in actions.Table.TreeNodes.OfType<ColumnWpfEntity>())
                    {
                        ViewModel.CheckedColumnChanged(column);
                    }
                    break;
            }
        }

        private void AddAllMissingTables(object sender, RoutedEventArgs e)
        {
            ViewModel.AddAllMissingTables();
        }

        private void AddSelectedMissingTable(object sender, RoutedEventArgs e)
        {
            // The missing-table buttons act on SelectedMissingTable as it is at click time.
            ViewModel.AddSelectedMissingTables(ViewModel.SelectedMissingTable);
        }

        private void ReuseAllExistingFkData(object sender, RoutedEventArgs e)
        {
            ViewModel.ReuseAllExistingFkDataForMissingTables();
        }

        private void ReuseExistingFkDataForSelected(object sender, RoutedEventArgs e)
        {
            ViewModel.ReuseExistingFkDataForMissingTable(ViewModel.SelectedMissingTable);
        }

        private void GoToSelectedMissingTable(object sender, RoutedEventArgs e)
        {
            ViewModel.GoToSelectedMissingTable(ViewModel.SelectedMissingTable);
        }

        /// <summary>
        /// Scrolls the tree to the selected node
        /// </summary>
        public void GotoToSelectedTable()
        {
            (tree.ItemContainerGenerator.ContainerFromItem(ViewModel?.SelectedTreeItem) as TreeViewItem)?.BringIntoView();
        }
    }
}
