/*
 * Builds DataGrid columns at run time for a dictionary entity whose column count is only known
 * then. CreateDataGridWithIncludeHeaders adds one star-sized text column per dictionary column. It
 * binds each column's cells to Cells[i].Value of every row and gives it a header template parsed
 * from XAML with the index baked in. AddingNewRow gives new grid rows exactly as many empty cells,
 * so those indexed bindings resolve. The header bindings reach the grid's DataContext through
 * DictionaryData, which must expose Columns, ShowIncludedFlag and DataTypeItems.
 */
using DataGenerator.Entities;
using DataGenerator.Resources.Languages;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Xml;

namespace DataGenerator.Common.Helper
{
    public static class DynamicGridHelper
    {
        public static void CreateDataGridWithIncludeHeaders(DataGrid dataGrid, DictionaryDataEntity dictionaryData)
        {
            // Returns without touching the grid when there is no data or no rows, so columns from
            // an earlier call stay in place.
            if (dictionaryData == null || dictionaryData.Rows == null)
            {
                return;
            }

            // Clearing first makes repeated calls rebuild the column set instead of appending to
            // it.
            dataGrid.Columns.Clear();

            for (int i = 0; i < dictionaryData.Columns.Count; i++)
            {
                DataGridTextColumn column = new DataGridTextColumn();
                column.HeaderTemplate = CreateIncludeHeaderTemplate(i);
                // The index in the path must match the cell position inside each row, so column i
                // always shows cell i.
                column.Binding = new System.Windows.Data.Binding(string.Format("Cells[{0}].Value", i));
                // Star width shares the spare space equally among all columns, while the 250
                // minimum keeps room for the header's text box and combo box.
                column.Width = new DataGridLength(1.0, DataGridLengthUnitType.Star);
                column.MinWidth = 250;

                dataGrid.Columns.Add(column);
            }
        }

        /// <summary>
        /// Meant for the DataGrid's AddingNewItem event. The new row gets one empty cell per
        /// dictionary column, so Cells[i] exists for every grid column created above.
        /// </summary>
        public static void AddingNewRow(AddingNewItemEventArgs e, DictionaryDataEntity dictionaryData)
        {
            var row = new DictionaryRowData();
            for (int i = 0; i < dictionaryData.Columns.Count; i++)
            {
                row.Cells.Add(new DictionaryCellData());
            }
            e.NewItem = row;
        }

        /// <summary>
        /// Produces the header for column i as XAML text. In the interpolated string, doubled
        /// braces emit literal braces for markup extensions, while {i} inserts the index. For i =
        /// 2, the check box binds DataContext.DictionaryData.Columns[2].Included.
        /// </summary>
        private static DataTemplate CreateIncludeHeaderTemplate(int i)
        {
            // The header grid's width follows the column's ActualWidth so the editors stretch with
            // it. The include label and check box show only when ShowIncludedFlag is true. The
            // name and type editors write back on every change and show validation errors.
            // StaticResource BoolToVisibilityConverter must be reachable where the header loads.
            string template =
            $@"<DataTemplate xmlns=""http://schemas.microsoft.com/winfx/2006/xaml/presentation""
                             xmlns:x=""http://schemas.microsoft.com/winfx/2006/xaml""
                             xmlns:MahControls=""clr-namespace:MahApps.Metro.Controls;assembly=MahApps.Metro""
                             xmlns:l=""clr-namespace:DataGenerator.Resources.Languages;assembly=DataGenerator.Resources"">
                 <Grid Width=""{{Binding Columns[{i}].ActualWidth, RelativeSource={{RelativeSource AncestorType=DataGrid}}}}"">
                    <Grid.RowDefinitions>
                        <RowDefinition Height=""auto"" />
                        <RowDefinition Height=""auto"" />
                        <RowDefinition Height=""auto"" />
                    </Grid.RowDefinitions>
                    <Grid.ColumnDefinitions>
                        <ColumnDefinition Width=""*"" />
                        <ColumnDefinition Width=""*"" />
                    </Grid.ColumnDefinitions>

                    <TextBlock
                        Grid.Row=""0""
                        Grid.Column=""0""
                        Style=""{{DynamicResource StandardTextBlockStyle}}"" 
                        Visibility=""{{Binding DataContext.DictionaryData.ShowIncludedFlag, 
                             Converter={{StaticResource BoolToVisibilityConverter}},
                             RelativeSource={{RelativeSource AncestorType=DataGrid}}}}""
                        HorizontalAlignment=""Right""
                        Text=""{{x:Static l:Languages.lblIncludeColumn}}"" />
                    <CheckBox
                        Grid.Row=""0""
                        Grid.Column=""1""
                        HorizontalAlignment=""Left""
                        Visibility=""{{Binding DataContext.DictionaryData.ShowIncludedFlag, 
                             Converter={{StaticResource BoolToVisibilityConverter}},
                             RelativeSource={{RelativeSource AncestorType=DataGrid}}}}""
                        IsChecked=""{{Binding DataContext.DictionaryData.Columns[{i}].Included, RelativeSource={{RelativeSource AncestorType=DataGrid}}}}""
                        Style=""{{DynamicResource MainCheckBoxStyle}}"" />

                    <TextBox
                        Grid.Row = ""1""
                        Grid.ColumnSpan = ""2""
                        HorizontalAlignment = ""Stretch""
                        Margin = ""0,0,35,0""
                        MahControls:TextBoxHelper.Watermark = ""{{x:Static l:Languages.wmName}}""
                        Text = ""{{Binding DataContext.DictionaryData.Columns[{i}].Name, 
                            UpdateSourceTrigger=PropertyChanged, ValidatesOnDataErrors=True,
                            RelativeSource={{RelativeSource AncestorType=DataGrid}}}}"" />

                    <ComboBox
                        HorizontalAlignment = ""Stretch""
                        Margin = ""0,0,35,0""
                        Grid.Row = ""2""
                        SelectedItem=""{{Binding DataContext.DictionaryData.Columns[{i}].SelectedType,
                            UpdateSourceTrigger=PropertyChanged, ValidatesOnDataErrors=True,
                            RelativeSource={{RelativeSource AncestorType=DataGrid}}}}""
                        ItemsSource=""{{Binding DataContext.DictionaryData.DataTypeItems, RelativeSource={{RelativeSource AncestorType=DataGrid}}}}""
                        Grid.ColumnSpan = ""2"" />
                </Grid>
            </DataTemplate>";

            // XamlReader turns the text into live objects at run time, so malformed markup or an
            // unresolvable namespace mapping throws here rather than at build time.
            return XamlReader.Load(XmlReader.Create(new StringReader(template))) as DataTemplate;
        }
    }
}
