using System.Windows;

namespace DataGenerator.Views.Details
{
    // Views of the preview view models (found by name from the view model); all share DataPreviewView

    public class ColumnDataPreviewView : DataPreviewView { }

    public class CustomGeneratorDataPreviewView : DataPreviewView { }

    public class TableDataPreviewView : DataPreviewView
    {
        public TableDataPreviewView()
        {
            // Only the table preview can refresh and show all columns.
            refreshButton.Visibility = Visibility.Visible;
            showAllColumnsCheckBox.Visibility = Visibility.Visible;
        }
    }
}
