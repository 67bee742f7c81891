/*
 * Turns one worksheet of an .xlsx file into text lines for the shared loader. Each row's cells are
 * joined with a separator string, and GetValuesInLine splits them back apart when the base class
 * asks for a line's values. Reading a workbook also rebuilds the sheet list and the selected
 * sheet, under a flag so that setting the selection during a load does not start another load.
 * When the user picks a different sheet afterwards, the dictionary data is reloaded and the view
 * is asked to redraw its grid.
 */
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using DataGenerator.Views.DefinedValues;
using ExcelDataReader;
using SharedComponents.DataContainers.Common;

namespace DataGenerator.ViewModel.DefinedValues
{
    public class LoadDictionaryFromExcelFileViewModel : LoadDictionaryFromFileViewModel
    {
        /// <summary>
        /// A cell whose text contains this sequence is split into extra values by GetValuesInLine,
        /// which gives that row more columns than the sheet has.
        /// </summary>
        private const string CELL_SEPARATOR = "||:||";
        /// <summary>
        /// True only while GetSelectedSheetDuringLoadingLines rebuilds the sheet list, so
        /// SelectedSheetChanged ignores the selection set there.
        /// </summary>
        private bool _loadingData;
        private ComboEntity _SelectedSheet;
        private List<ComboEntity> _SheetItems;

        public ComboEntity SelectedSheet
        {
            get => _SelectedSheet;
            set
            {
                _SelectedSheet = value;
                // The reload runs before the change notification, so a sheet switch has already
                // replaced DictionaryData when bindings see the new sheet.
                SelectedSheetChanged();
                OnPropertyChanged(nameof(SelectedSheet));
            }
        }

        public List<ComboEntity> SheetItems
        {
            get => _SheetItems;
            set
            {
                _SheetItems = value;
                OnPropertyChanged(nameof(SheetItems));
            }
        }

        protected override string DialogFilter => "Excel Files | *.xlsx;";

        public override string Header =>
            DataGenerator.Resources.Languages.Languages.lblLoadDictionaryFromExcelFile;

        public LoadDictionaryFromExcelFileViewModel()
        {
        }

        protected override string[] LoadAllLinesFromFile()
        {
            var lines = new List<string>();
            using (var stream = File.Open(FilePath, FileMode.Open, FileAccess.Read))
            {
                using (var reader = GetExcelReader(stream))
                {
                    // AsDataSet reads the whole workbook into memory as one DataTable per
                    // worksheet.
                    var result = reader.AsDataSet();

                    foreach (DataRow row in GetSelectedSheetDuringLoadingLines(result).Rows)
                    {
                        var line = new StringBuilder();
                        var cells = row.ItemArray;
                        // Cells are joined in column order, and a null cell becomes an empty
                        // string. For example, cells "a", null, "c" give "a||:||||:||c", which
                        // splits back into "a", "", "c".
                        for (int i = 0; i < cells.Length; i++)
                        {
                            var cell = cells[i];
                            line.Append(cell?.ToString() ?? string.Empty);
                            if (i < cells.Length - 1)
                            {
                                line.Append(CELL_SEPARATOR);
                            }
                        }

                        lines.Add(line.ToString());
                    }
                }
            }

            return lines.ToArray();
        }

        private DataTable GetSelectedSheetDuringLoadingLines(DataSet result)
        {
            _loadingData = true;

            // The previous sheet index is kept only if the new workbook still has it. Otherwise,
            // or when nothing is selected, sheet 0 is used. For example, with index 2 selected, a
            // two-sheet file reads sheet 0.
            var selectedSheetIndex = SelectedSheet != null && SelectedSheet.Id < result.Tables.Count ? SelectedSheet.Id : 0;
            SheetItems = GetSheets(result);
            // This assignment calls SelectedSheetChanged, which returns at once because
            // _loadingData is true. Without the flag it would start another load of the file.
            SelectedSheet = SheetItems.FirstOrDefault(x => x.Id == selectedSheetIndex);
            var tableData = result.Tables[selectedSheetIndex];

            _loadingData = false;
            return tableData;
        }

        protected override string[] GetValuesInLine(string line)
        {
            // StringSplitOptions.None keeps empty cells, so the number of values matches the row's
            // cell count.
            return line.Split(new[] { CELL_SEPARATOR }, System.StringSplitOptions.None);
        }

        private void SelectedSheetChanged()
        {
            if (_loadingData)
            {
                return;
            }

            // As in Browse, ReloadGrid is set before DictionaryData is replaced.
            ReloadGrid = true;
            DictionaryData = LoadDictionaryDataFromFile();
            (View as LoadDictionaryFromExcelFileView).ReloadGrid();
        }

        /// <summary>
        /// Each sheet's Id is its position in the DataSet, which is the index that result.Tables is
        /// read with when loading.
        /// </summary>
        private List<ComboEntity> GetSheets(DataSet result)
        {
            var index = 0;
            var list = new List<ComboEntity>();
            foreach (DataTable dataTable in result.Tables)
            {
                list.Add(new ComboEntity(index, dataTable.TableName));
                index++;
            }

            return list;
        }

        private IExcelDataReader GetExcelReader(FileStream stream)
        {
            // This registers the code-page encodings that ExcelDataReader can need, and it runs on
            // every load.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            // Only the Open XML (.xlsx) format is read, which matches DialogFilter.
            return ExcelReaderFactory.CreateOpenXmlReader(stream);
        }
    }
}
