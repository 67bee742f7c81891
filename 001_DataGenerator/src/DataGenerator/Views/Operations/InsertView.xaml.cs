using System.Windows;
using System.Windows.Controls;
using DataGenerator.ViewModel.Operations;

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
        }

        private void TreeSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            ViewModel?.SelectedTreeItemChanged(e.NewValue);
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
