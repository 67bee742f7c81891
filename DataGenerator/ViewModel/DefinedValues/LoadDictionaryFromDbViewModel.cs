/*
 * Builds a dictionary from the rows of a table or view in the database open in the insert screen.
 * At construction the model's tables, with their columns, and its views, without columns, become
 * combo items, and the ShowTables switch picks which list is offered. Picking a view fetches its
 * columns from the database once. After the user ticks columns, LoadDataForTableAsync validates,
 * can name the group after the element, and on a worker thread creates one dictionary column per
 * ticked column and one row per returned record.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DataGenerator.Entities;
using DataGenerator.Helpers;
using DataGenerator.Resources.Languages;
using DataGenerator.Resources.Messages;
using DataGenerator.ViewModel.StartUp;
using DataLoaders.Entities.Db;
using DataLoaders.Helpers;
using DataLoaders.Sql;
using SharedComponents.Common.Logging;
using SharedComponents.WpfEntities;
using ColumnWpfEntity = SharedComponents.WpfEntities.ColumnWpfEntity;

namespace DataGenerator.ViewModel.DefinedValues
{
    public class LoadDictionaryFromDbViewModel : LoadDictionaryViewModel
    {
        #region Variables

        /// <summary>
        /// Both lists are built once in the constructor and swapped into Elements, so state held on
        /// the items, such as ticked columns or loaded view columns, survives switching between
        /// tables and views.
        /// </summary>
        private List<ElementWithColumnsCombo> _tablesSource;
        private List<ElementWithColumnsCombo> _viewsSource;


        /// <summary>
        /// Row limit handed to the query; it starts at the preview size from settings.
        /// </summary>
        private int? _SelectTop;
        private bool _UseSelectedElementNameAsGroupName;

        private bool _ShowTables;
        private bool _ShowViews;

        private string _SelectElementWaterMark;
        private List<ElementWithColumnsCombo> _Elements;
        private ElementWithColumnsCombo _SelectedElement;
        #endregion

        #region Properties

        /// <summary>
        /// Read through the main window each time it is used; the constructor reads it, so the main
        /// window and its insert view model must exist before this view model is created.
        /// </summary>
        protected DatabaseWpfEntity DatabaseModel => MainWindow.Instance.ViewModel.InsertVM.Database;

        public int? SelectTop
        {
            get => _SelectTop;
            set
            {
                _SelectTop = value;
                OnPropertyChanged();
            }
        }

        public bool UseSelectedElementNameAsGroupName
        {
            get => _UseSelectedElementNameAsGroupName;
            set
            {
                _UseSelectedElementNameAsGroupName = value;
                OnPropertyChanged();
            }
        }

        public bool ShowTables
        {
            get => _ShowTables;
            set
            {
                _ShowTables = value;
                // Whichever flag changes, ShowSourceChanged looks only at ShowTables to pick the
                // list, and it also clears SelectedElement.
                ShowSourceChanged();
                OnPropertyChanged();
            }
        }
        public bool ShowViews
        {
            get => _ShowViews;
            set
            {
                _ShowViews = value;
                ShowSourceChanged();
                OnPropertyChanged();
            }
        }

        public string SelectElementWaterMark
        {
            get => _SelectElementWaterMark;
            set
            {
                _SelectElementWaterMark = value;
                OnPropertyChanged();
            }
        }

        public List<ElementWithColumnsCombo> Elements
        {
            get => _Elements;
            set
            {
                _Elements = value;
                OnPropertyChanged();
            }
        }

        public ElementWithColumnsCombo SelectedElement
        {
            get => _SelectedElement;
            set
            {
                _SelectedElement = value;
                // Runs before the change notification, so a view's columns are already loaded when
                // bindings read the new selection.
                OnSelectedElementChanged();
                OnPropertyChanged();
            }
        }

        #endregion

        #region Constructor

        public LoadDictionaryFromDbViewModel() : base()
        {
            UseSelectedElementNameAsGroupName = true;
            SelectTop = Settings.PreviewSize;
            // Order matters: the sources must exist before ShowTables is set, because its setter
            // assigns _tablesSource to Elements; if it were set earlier, Elements would stay null.
            InitializeElementSources();
            ShowTables = true;
        }
        #endregion

        #region Methods

        /// <summary>
        /// Loads the data from dictionary for selected table
        /// </summary>
        /// <returns></returns>
        public async Task LoadDataForTableAsync()
        {
            // IsWorking is cleared in finally, so it also resets after a validation failure or an
            // exception.
            IsWorking = true;
            try
            {
                if (!ValidateLoadData())
                {
                    return;
                }
                if(UseSelectedElementNameAsGroupName)
                {
                    // Replaces any group name typed by the user with the element's full name.
                    DictionaryGroup = SelectedElement.FullName;
                }
                ReloadGrid = true;
                // The database read runs on a thread-pool thread. On failure the inner method
                // reports the error and returns null, and that null is what DictionaryData
                // receives.
                DictionaryData = await  Task.Run(() => LoadDictionaryDataFromDb());
            }
            catch (Exception e)
            {
                ShowError(e, SharedComponents.Common.Enums.TelemetryGroup.ImportData);
            }
            finally
            {
                IsWorking = false;
            }
        }


        protected DictionaryDataEntity LoadDictionaryDataFromDb()
        {
            try
            {
                List<ColumnWpfEntity> columns = GetSelectedColumns();
                // Headers are built first, and FillRows only adds rows whose cells line up with
                // these headers by position.
                DictionaryDataEntity data = GetDictionaryDataWithColumnHeaders(columns);
                FillRows(columns, data);
                // Reached only when both steps succeed, so the grid visibility stays as it was on
                // failure.
                DataGridVisibility = System.Windows.Visibility.Visible;
                return data;
            }
            catch(Exception ex)
            {
                ShowError(ex, SharedComponents.Common.Enums.TelemetryGroup.ImportData);
                return null;
            }


        }

        private void FillRows(List<ColumnWpfEntity> columns, DictionaryDataEntity data)
        {
            // Only the names go to the query; column types come from the header step.
            List<ColumnEntity> cols = columns.ConvertAll(x => new ColumnEntity{ Name = x.Name});
            var executionDal = new ExecutionDal(Settings.Connection.ConnectionString);
            // SelectTop may be null; it is passed to GetQueryValues unchanged.
            List<PreviewRowData> rows = executionDal.GetQueryValues(SelectedElement.FullName ,cols, SelectTop);

            foreach(PreviewRowData row in rows)
            {
                DictionaryRowData rowEntity = new DictionaryRowData();
                foreach(PreviewCellData cell in row.Cells)
                {
                    DictionaryCellData cellEntity = new DictionaryCellData();
                    cellEntity.Value = cell.Value;
                    // Cell values are appended in the order the query returns them.
                    rowEntity.Cells.Add(cellEntity);
                }
                data.Rows.Add(rowEntity);

            }

         
        }


        private List<ColumnWpfEntity> GetSelectedColumns()
        {
            // Unticked columns are dropped here, so the indexes assigned later count ticked
            // columns only.
            return SelectedElement.Columns.Where(c => c.IsChecked).Select(c => c.Column).ToList();
        }

        protected DictionaryDataEntity GetDictionaryDataWithColumnHeaders(List<ColumnWpfEntity> columns)
        {
            DictionaryDataEntity data = new DictionaryDataEntity();
            for (int i = 0; i < columns.Count; i++)
            {
                DictionaryColumnEntity column = new DictionaryColumnEntity();
                column.Included = true;
                // Indexes run from zero in selection order: ticking Id and Name gives Id index 0
                // and Name index 1.
                column.Index = i;
                column.Name = columns[i].Name;
                // The source column's type becomes the dictionary column's selected type.
                column.SelectedType = columns[i].Type;
                data.Columns.Add(column);
            }
            return data;
        }

        private bool ValidateLoadData()
        {
            // Any one ticked column is enough to pass.
            if (SelectedElement.Columns.Any(c => c.IsChecked))
            {
                return true;
            }
            ShowError(Messages.ErroLoadDataAtLeastOneColumnHasToBeSelected);
            return false;
        }


        private void InitializeElementSources()
        {
            _viewsSource = LoadViewSource();
            _tablesSource = LoadTableSource();
        }

        private List<ElementWithColumnsCombo> LoadTableSource()
        {
            List<ElementWithColumnsCombo> tables = new List<ElementWithColumnsCombo>();
            foreach (var table in DatabaseModel.Tables.Values)
            {
                ElementWithColumnsCombo t = new ElementWithColumnsCombo();
                // An unknown row count is stored as 0 here, while the header gets the raw nullable
                // value and so shows no count.
                t.NumberOfExistingRows = table.NumberOfExistingRows.GetValueOrDefault();
                t.Header = FormatElementName(table.FullName, table.NumberOfExistingRows);
                t.FullName = table.FullName;
                t.Name = table.Name;
                t.Schema = table.Schema;
                foreach (var column in table.Columns.Values)
                {
                    // Each table column is wrapped with only Column set; the ticked state lives on
                    // the wrapper.
                    var col = CreateCopyOfColumnEntity(column);
                   
                    t.Columns.Add(col);
                }
                tables.Add(t);
            }
            return tables;
        }

        private ColumnShortInfoEntity CreateCopyOfColumnEntity(ColumnWpfEntity column)
        {
            return new ColumnShortInfoEntity()
            {

                Column = column,
            };
        }

        private List<ElementWithColumnsCombo> LoadViewSource()
        {
            List<ElementWithColumnsCombo> views = new List<ElementWithColumnsCombo>();
            // Views get no columns here; OnSelectedElementChanged fetches them when a view is
            // first selected.
            foreach (var view in DatabaseModel.Views.Values)
            {
                ElementWithColumnsCombo v = new ElementWithColumnsCombo();
                v.NumberOfExistingRows = view.NumberOfExistingRows.GetValueOrDefault();
                v.Header = FormatElementName(view.FullName, view.NumberOfExistingRows);
                v.FullName = view.FullName;
                v.Name = view.Name;
                v.Schema = view.Schema;
                views.Add(v);
            }
            return views;
        }

        private string FormatElementName(string fullName, long? numberOfExistingRows)
        {
            string result = fullName;
            if (numberOfExistingRows.HasValue)
            {
                // For example "Sales.Orders" with 42 rows becomes "Sales.Orders    (42)"; a null
                // count leaves the name unchanged.
                result += string.Format("    ({0})", numberOfExistingRows);
            }
            return result;
        }


        private void ShowSourceChanged()
        {
            if (ShowTables)
            {
                SelectElementWaterMark = Languages.wmLoadDictionarySelectTable;
                Elements = _tablesSource;
            }
            else
            {
                SelectElementWaterMark = Languages.wmLoadDictionarySelectView;
                Elements = _viewsSource;
            }
            // Clearing keeps an item of the other list from staying selected, and runs
            // OnSelectedElementChanged with null, which returns at once.
            SelectedElement = null;
        }

        private void OnSelectedElementChanged()
        {

            // Table items already carry their columns from LoadTableSource.
            if (ShowTables)
            {
                return;
            }
            if(SelectedElement == null)
            {
                return;
            }

            // Loaded columns act as a cache; a null list compares as false and so also triggers
            // the load.
            if(SelectedElement.Columns?.Count > 0)
            {
                return;
            }
            var dal = new DbInformationDal(Settings.Connection.ConnectionString);
            // The query runs on the thread that set SelectedElement.
            List<ColumnEntity> columns = dal.GetColumnsForView(SelectedElement.FullName);
            List<ColumnShortInfoEntity> newColumns = new List<ColumnShortInfoEntity>();
            foreach(var column in columns)
            {
                var c = new ColumnShortInfoEntity();
                c.FullName = column.Name;
                c.ColumnHeaderAdditionalInfo = column.Name;
                c.Name = column.Name;
                // Each column takes the view's schema, and its full name and header info are just
                // the column name.
                c.Schema = SelectedElement.Schema;
                c.Column = new ColumnWpfEntity();
                c.Column.Name = column.Name;
                c.Column.Type = column.Type;
                newColumns.Add(c);
            }
            // Because later selections of the same view return early on the non-empty list, ticks
            // made on these columns are kept.
            SelectedElement.Columns = newColumns;
        }

        #endregion
    }
}
