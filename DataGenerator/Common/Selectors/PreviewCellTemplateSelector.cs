/*
 * Chooses a template for one column of the preview grid based on each row's cell value. Values
 * longer than SHORT_VALUE_LENGTH are shown through a PreviewDataGridCell control bound to the
 * whole cell. Shorter values get a TextBlock bound to the cell's Value. Each template is built by
 * parsing XAML text with the column index written into the binding path, and a new template is
 * parsed on every call.
 */
using DataLoaders.Helpers;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Xml;

namespace DataGenerator.Common.Selectors
{
    public class PreviewCellTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// A public static mutable field, so changing it affects every instance. With 70, a value
        /// of 70 characters counts as short and one of 71 as long.
        /// </summary>
        public static int SHORT_VALUE_LENGTH = 70;

        public int ColumnIndex { get; set; }

        public PreviewCellTemplateSelector(int columnIndex)
        {
            ColumnIndex = columnIndex;
        }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (!(item is PreviewRowData rowData))
            {
                return base.SelectTemplate(item, container);
            }

            // Requires Cells to have an entry at ColumnIndex and that entry's Value to be
            // non-null. Otherwise this line throws.
            bool isLongValue = rowData.Cells[ColumnIndex].Value.Length > SHORT_VALUE_LENGTH;

            return CreateColumnDataTemplate(ColumnIndex, isLongValue);
        }

        public DataTemplate CreateColumnDataTemplate(int columnIndex, bool isLongValue)
        {
            StringReader sr;

            if (isLongValue)
            {
                // For columnIndex 3 the binding becomes {Binding Cells[3]}, so the control's
                // DataContext is the cell object rather than its text.
                sr = new StringReader(@"<DataTemplate xmlns=""http://schemas.microsoft.com/winfx/2006/xaml/presentation""
                            xmlns:customcontrols=""clr-namespace:DataGenerator.CustomControls;assembly=DataGenerator""> 
                <customcontrols:PreviewDataGridCell DataContext=""{Binding Cells[" + columnIndex.ToString() + @"]}"" />" +
                        @"
              </DataTemplate>");
            }
            else
            {
                // The short form binds straight to Cells[n].Value and adds a 4-unit left margin.
                sr = new StringReader(@"<DataTemplate xmlns=""http://schemas.microsoft.com/winfx/2006/xaml/presentation""> 
                <TextBlock Margin=""4,0,0,0"" Text=""{Binding Cells[" + columnIndex.ToString() + @"].Value}"" />"
                        + @"
              </DataTemplate>");
            }

            return XamlReader.Load(XmlReader.Create(sr)) as DataTemplate;
        }
    }
}
