using System.Windows;

namespace DataGenerator.Views.DefinedValues
{
    // Views of the file import view models (found by name from the view model); all share LoadDictionaryFromFileView

    public class LoadDictionaryFromTxtFileView : LoadDictionaryFromFileView { }

    public class LoadDictionaryFromCsvFileView : LoadDictionaryFromFileView
    {
        public LoadDictionaryFromCsvFileView()
        {
            // Only the csv import shows the separator settings.
            separatorPanel.Visibility = Visibility.Visible;
        }
    }

    public class LoadDictionaryFromExcelFileView : LoadDictionaryFromFileView
    {
        public LoadDictionaryFromExcelFileView()
        {
            // Only the Excel import shows the sheet choice.
            sheetPanel.Visibility = Visibility.Visible;
        }
    }
}
