/*
 * Shows a preview cell's value in two places: a shortened text in the cell and the full text in a
 * popup. Both are refreshed whenever the control's data context changes.
 */
using DataLoaders.Helpers;
using System.Windows;
using System.Windows.Controls;
using DataGenerator.Common.Selectors;

namespace DataGenerator.CustomControls
{
    /// <summary>
    /// Interaction logic for PreviewDataGridCell.xaml
    /// </summary>
    public partial class PreviewDataGridCell : UserControl
    {
        public PreviewDataGridCell()
        {
            InitializeComponent();
            this.DataContextChanged += PreviewDataGridCell_DataContextChanged;
        }

        private void PreviewDataGridCell_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            PreviewCellData cellTemplateData = e.NewValue as PreviewCellData;
            // A context that is not PreviewCellData clears both texts, so no earlier value stays
            // on screen.
            if (cellTemplateData == null)
            {
                txtPopupFullText.Text = null;
                lblCell.Text = null;
                return;
            }
            // The cell text is cut to the selector's short length, while the popup keeps the whole
            // value.
            lblCell.Text = cellTemplateData.Value.Substring(0, PreviewCellTemplateSelector.SHORT_VALUE_LENGTH);
            txtPopupFullText.Text = cellTemplateData.Value;
        }
    }
}
