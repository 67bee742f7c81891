using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using DataGenerator.Common.Selectors;
using DataGenerator.Entities;
using DataGenerator.ViewModel.Details;
using DataLoaders.Helpers;

namespace DataGenerator.Views.Details
{
    /// <summary>
    /// Preview of generated (or existing) data, shared by the column, table and custom generator previews.
    /// The grid columns are created from the preview cells, each one with its PreviewCellTemplateSelector.
    /// </summary>
    public partial class DataPreviewView : UserControl
    {
        public BaseDataPreviewViewModel ViewModel => DataContext as BaseDataPreviewViewModel;

        public DataPreviewView()
        {
            InitializeComponent();
            // Subscribing here lets the view follow whichever preview view model it gets later.
            DataContextChanged += DataPreviewView_DataContextChanged;
        }

        private void DataPreviewView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue is BaseDataPreviewViewModel oldVM)
            {
                // Unhooked so a replaced view model no longer redraws this grid.
                oldVM.PropertyChanged -= ViewModel_PropertyChanged;
            }
            if (e.NewValue is BaseDataPreviewViewModel newVM)
            {
                newVM.PropertyChanged += ViewModel_PropertyChanged;
            }
            // Redraws for the new view model, or clears the grid when there is none.
            ShowPreviewData();
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // IsGeneratingData also redraws, so the grid updates when generation starts or ends.
            if (e.PropertyName == nameof(BaseDataPreviewViewModel.PreviewData) || e.PropertyName == nameof(BaseDataPreviewViewModel.IsGeneratingData))
            {
                ShowPreviewData();
            }
        }

        private void ShowPreviewData()
        {
            // ViewModel or PreviewData may be null; the grid is then cleared and no error is
            // shown.
            PreviewDataEntity data = ViewModel?.PreviewData;
            errorText.Text = data?.Error;
            // Columns are rebuilt on every call because the previewed columns can change between
            // calls.
            dataGrid.Columns.Clear();

            List<PreviewRowData> rows = data?.Rows;
            if (rows == null || rows.Count == 0)
            {
                dataGrid.ItemsSource = null;
                return;
            }

            // Columns come from the first row only, so every row must hold its cells in the same
            // order.
            for (int i = 0; i < rows[0].Cells.Count; i++)
            {
                dataGrid.Columns.Add(new DataGridTemplateColumn
                {
                    Header = rows[0].Cells[i].ColumnName,
                    CellTemplateSelector = new PreviewCellTemplateSelector(i)
                });
            }
            dataGrid.ItemsSource = rows;
        }

        private async void GeneratePreview(object sender, RoutedEventArgs e)
        {
            await ViewModel.GeneratePreviewDataAsync();
        }

        private async void LoadTableData(object sender, RoutedEventArgs e)
        {
            await ViewModel.LoadTableDataAsync();
        }

        private async void Refresh(object sender, RoutedEventArgs e)
        {
            // Only TableDataPreviewViewModel has RefreshDataAsync, and only TableDataPreviewView
            // shows the refresh button.
            await (ViewModel as TableDataPreviewViewModel).RefreshDataAsync();
        }
    }
}
