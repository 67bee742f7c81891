/*
 * Base for loading a dictionary from a file. Browse picks the path, LoadAllLinesFromFile returns
 * the raw lines, GetValuesInLine splits each line into cell values, and LoadDictionaryDataFromFile
 * builds a DictionaryDataEntity from them. FillColumnHeaders creates columns from the first line
 * that is not skipped and returns where data starts. FillRows then adds the rows: it pads short
 * rows with empty cells, and for longer rows it adds columns and pads every earlier row. Trimming
 * and empty-line removal apply the same way to header lines and data lines.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using DataGenerator.Entities;
using DataGenerator.Helpers;
using DataGenerator.Resources.Messages;
using Microsoft.Win32;
using SharedComponents.Common.Logging;

namespace DataGenerator.ViewModel.DefinedValues
{
    public abstract class LoadDictionaryFromFileViewModel : LoadDictionaryViewModel
    {
        private bool _RemoveEmptyLines;
        private bool _UseFileNameAsGroupName;
        private bool _UseFirstRowAsHeader;
        private bool _TrimValues;
        private string _FilePath;

        public bool RemoveEmptyLines
        {
            get => _RemoveEmptyLines;
            set
            {
                _RemoveEmptyLines = value;
                OnPropertyChanged(nameof(RemoveEmptyLines));
            }
        }

        public bool UseFileNameAsGroupName
        {
            get => _UseFileNameAsGroupName;
            set
            {
                _UseFileNameAsGroupName = value;
                OnPropertyChanged(nameof(UseFileNameAsGroupName));
            }
        }

        public bool UseFirstRowAsHeader
        {
            get => _UseFirstRowAsHeader;
            set
            {
                _UseFirstRowAsHeader = value;
                OnPropertyChanged(nameof(UseFirstRowAsHeader));
            }
        }

        public bool TrimValues
        {
            get => _TrimValues;
            set
            {
                _TrimValues = value;
                OnPropertyChanged(nameof(TrimValues));
            }
        }

        public string FilePath
        {
            get => _FilePath;
            set
            {
                _FilePath = value;
                OnPropertyChanged(nameof(FilePath));
            }
        }

        public abstract string Header { get; }
        protected abstract string DialogFilter { get; }

        /// <summary>
        /// Defaults: empty lines are skipped, values are trimmed and the group is named after the
        /// file. The first row is a header only if the user turns that on.
        /// </summary>
        public LoadDictionaryFromFileViewModel()
        {
            RemoveEmptyLines = true;
            TrimValues = true;
            UseFileNameAsGroupName = true;
        }

        public void Browse()
        {
            var openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = DialogFilter;
            var browse = openFileDialog.ShowDialog();
            // ShowDialog returns bool?, and only an explicit false (cancel) stops here.
            if (browse == false)
            {
                return;
            }

            // The group is set before loading, so it changes even if reading then fails. For
            // example, C:\data\cities.txt gives the group "cities".
            if (UseFileNameAsGroupName)
            {
                DictionaryGroup = Path.GetFileNameWithoutExtension(openFileDialog.FileName);
            }

            ReloadGrid = true;
            // FilePath must be set before LoadDictionaryDataFromFile, because LoadAllLinesFromFile
            // reads it.
            FilePath = openFileDialog.FileName;
            DictionaryData = LoadDictionaryDataFromFile();
        }

        protected override void CleanDataAfterSave()
        {
            base.CleanDataAfterSave();
            FilePath = string.Empty;
        }

        /// <summary>
        /// Returns null for a file with no lines, or on any exception after showing the error. The
        /// grid is made visible only when data was built.
        /// </summary>
        protected DictionaryDataEntity LoadDictionaryDataFromFile()
        {
            try
            {
                var lines = LoadAllLinesFromFile();
                if (lines == null || lines.Length == 0)
                {
                    return null;
                }

                var data = new DictionaryDataEntity();
                // FillRows starts at the index returned here, so a header line is not added again
                // as data.
                var firstRowWithData = FillColumnHeaders(lines, data);
                FillRows(firstRowWithData, lines, data);
                DataGridVisibility = Visibility.Visible;
                return data;
            }
            catch (Exception e)
            {
                ShowError(e, SharedComponents.Common.Enums.TelemetryGroup.ImportData);
                return null;
            }
        }

        protected virtual string[] LoadAllLinesFromFile()
        {
            // Each text line becomes a single value, because the default GetValuesInLine does not
            // split it.
            return File.ReadAllLines(FilePath);
        }

        /// <summary>
        /// Each line that is kept becomes a row, which is then padded or widened so that all rows
        /// and columns stay the same width.
        /// </summary>
        protected void FillRows(int firstRowIndex, string[] lines, DictionaryDataEntity data)
        {
            for (int i = firstRowIndex; i < lines.Length; i++)
            {
                var valuesInLine = GetValuesInLine(lines[i]).ToList();
                TrimValuesIfNeeded(valuesInLine);
                if (SkipEmptyLine(valuesInLine))
                {
                    continue;
                }

                var row = new DictionaryRowData();
                foreach (var value in valuesInLine)
                {
                    var cellData = new DictionaryCellData();
                    cellData.Value = value;
                    row.Cells.Add(cellData);
                }

                // The row is resized before it is added to data.Rows, so
                // FillPreviousRowsWithMissingEmptyColumnValues pads only earlier rows. After this
                // step every row has exactly data.Columns.Count cells.
                ManageLineColumnsLength(row, data);
                data.Rows.Add(row);
            }
        }

        protected virtual string[] GetValuesInLine(string line)
        {
            return new[] { line };
        }

        protected int FillColumnHeaders(string[] lines, DictionaryDataEntity data)
        {
            var firstDataRowIndex = 0;
            for (int k = 0; k < lines.Length; k++)
            {
                var valuesInLine = GetValuesInLine(lines[k]).ToList();
                TrimValuesIfNeeded(valuesInLine);

                if (SkipEmptyLine(valuesInLine))
                {
                    continue;
                }

                for (int j = 0; j < valuesInLine.Count; j++)
                {
                    var column = CreateNewColumn(j);
                    if (UseFirstRowAsHeader)
                    {
                        column.Name = valuesInLine[j];
                        firstDataRowIndex = k + 1; //moving first row for filling data
                    }
                    else
                    {
                        firstDataRowIndex = k; //still using first row for data filling, because first row is not used as header
                    }

                    data.Columns.Add(column);
                }

                // Only the first qualifying line sets up the starting columns; longer rows add
                // more later.
                break;
            }

            return firstDataRowIndex;
        }

        /// <summary>
        /// A row with matching width is left alone. A shorter row gets empty cells, and a longer
        /// row adds columns for all rows.
        /// </summary>
        private void ManageLineColumnsLength(DictionaryRowData row, DictionaryDataEntity data)
        {
            if (row.Cells.Count == data.Columns.Count)
            {
                return;
            }

            if (row.Cells.Count < data.Columns.Count)
            {
                AddEmptyValuesIfLineWasTooShort(row, data);
                return;
            }

            AddColumnIfLineHasMoreColumnsThenPreviousLines(row, data);
        }

        private void AddEmptyValuesIfLineWasTooShort(DictionaryRowData row, DictionaryDataEntity data)
        {
            for (int j = row.Cells.Count; j < data.Columns.Count; j++)
            {
                // Padding cells hold null, not an empty string.
                var emptyCell = new DictionaryCellData(null);
                row.Cells.Add(emptyCell);
            }
        }

        /// <summary>
        /// For example, with 2 columns and a 4-cell row, columns with index 2 and 3 are added and
        /// each earlier row is padded to 4 cells.
        /// </summary>
        private void AddColumnIfLineHasMoreColumnsThenPreviousLines(DictionaryRowData row, DictionaryDataEntity data)
        {
            for (int j = data.Columns.Count; j < row.Cells.Count; j++)
            {
                var column = CreateNewColumn(j);
                data.Columns.Add(column);
            }

            FillPreviousRowsWithMissingEmptyColumnValues(row, data);
        }

        private void FillPreviousRowsWithMissingEmptyColumnValues(DictionaryRowData currentRow,
            DictionaryDataEntity data)
        {
            foreach (var row in data.Rows)
            {
                for (int j = row.Cells.Count; j < currentRow.Cells.Count; j++)
                {
                    var emptyCell = new DictionaryCellData(null);
                    row.Cells.Add(emptyCell);
                }
            }
        }

        /// <summary>
        /// Index is the cell position that GetDictionaryValues later reads. New columns start
        /// included.
        /// </summary>
        private DictionaryColumnEntity CreateNewColumn(int index)
        {
            return new DictionaryColumnEntity
            {
                Included = true,
                Index = index
            };
        }

        private void TrimValuesIfNeeded(List<string> valuesInLine)
        {
            if (!TrimValues)
            {
                return;
            }

            for (int i = 0; i < valuesInLine.Count; i++)
            {
                valuesInLine[i] = valuesInLine[i].Trim();
            }
        }

        private bool SkipEmptyLine(List<string> valuesInLine)
        {
            if (!RemoveEmptyLines)
            {
                return false;
            }

            // IsNullOrEmpty does not treat whitespace as empty, so a line of spaces is skipped
            // only when TrimValues has already emptied it.
            return valuesInLine.All(x => string.IsNullOrEmpty(x));
        }
    }
}
