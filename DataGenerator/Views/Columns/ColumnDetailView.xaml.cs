using System.Windows;
using System.Windows.Controls;
using DataGenerator.ViewModel.Details;
using DataGenerator.ViewModel.Generators.Base;
using DataGenerator.ViewModel.StartUp;

namespace DataGenerator.Views.Columns
{
    /// <summary>
    /// Column detail shared by all column detail view models: selected generators with the view of the selected one,
    /// column settings and the tabs with all generators, check constraints and the preview
    /// </summary>
    public partial class ColumnDetailView : UserControl
    {
        public ColumnDetailViewModel ViewModel => DataContext as ColumnDetailViewModel;

        public ColumnDetailView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Null when nothing is selected in the generator list.
        /// </summary>
        private BaseColumnGeneratorViewModel SelectedGenerator => generatorsList.SelectedItem as BaseColumnGeneratorViewModel;

        private void SelectedGeneratorChanged(object sender, SelectionChangedEventArgs e)
        {
            BaseColumnGeneratorViewModel generator = SelectedGenerator;
            if (generator == null)
            {
                // Clearing the host keeps the view of a no longer selected generator from showing.
                generatorHost.Content = null;
                return;
            }

            // Reuses the generator's own view when it has one, otherwise asks the generator to
            // build one.
            UserControl view = generator.View ?? generator.GetView();
            // Set on every selection so the shown view is bound to this generator.
            view.DataContext = generator;
            generatorHost.Content = view;
        }

        private void MoveGeneratorUp(object sender, RoutedEventArgs e)
        {
            MoveGenerator(-1);
        }

        private void MoveGeneratorDown(object sender, RoutedEventArgs e)
        {
            MoveGenerator(1);
        }

        private void MoveGenerator(int moveBy)
        {
            BaseColumnGeneratorViewModel generator = SelectedGenerator;
            // Nothing moves past either end: the first generator cannot go up, the last cannot go
            // down.
            if (generator == null || (moveBy < 0 && generator.IsFirstGenerator) || (moveBy > 0 && generator.IsLastGenerator))
            {
                return;
            }

            ViewModel.MoveGenerator(generator, moveBy);
            // Reselected after the move so the same generator stays selected and shown.
            generatorsList.SelectedItem = generator;
        }

        private void RemoveGenerator(object sender, RoutedEventArgs e)
        {
            if (SelectedGenerator != null)
            {
                ViewModel.RemoveSelectedGenerator(SelectedGenerator);
            }
        }

        private void TabChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged also bubbles up from lists and grids inside the tabs; only this tab
            // control's own change is handled. ViewModel is null until the DataContext is set.
            if (e.OriginalSource != tabs || ViewModel == null)
            {
                return;
            }

            if (tabs.SelectedItem == allGeneratorsTab)
            {
                ShowPanel<ColumnDetailAllGeneratorsViewModel>(allGeneratorsTab);
            }
            else if (tabs.SelectedItem == checkConstraintsTab)
            {
                ShowPanel<ColumnDetailCheckConstraintsViewModel>(checkConstraintsTab);
            }
            else if (tabs.SelectedItem == previewTab)
            {
                ShowPanel<ColumnDataPreviewViewModel>(previewTab);
            }
        }

        /// <summary>
        /// T is the view model type of the panel shown in the tab.
        /// </summary>
        private void ShowPanel<T>(TabItem tab) where T : BaseViewModel
        {
            // Tab content is created on first selection and then kept.
            if (tab.Content == null)
            {
                tab.Content = ViewModel.CreateDetailPanelVM<T>().View;
            }

            // Taken from the view's DataContext, so a kept panel reports the view model it was
            // created with.
            ViewModel.ColumnDetailPanelVM = (tab.Content as FrameworkElement).DataContext as BaseViewModel;
        }
    }
}
