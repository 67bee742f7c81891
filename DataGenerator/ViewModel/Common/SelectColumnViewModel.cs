using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using DataGenerator.ViewModel.Generators.Base;
using DataGenerator.ViewModel.StartUp;
using DataGenerator.Views.Common;
using SharedComponents.Common.Enums;
using SharedComponents.WpfEntities;

namespace DataGenerator.ViewModel.Common
{
    [DebuggerDisplay("{SelectedColumn.Name}")]
    public class SelectColumnViewModel : BaseViewModel
    {
        /// <summary>
        /// Pickers whose selections this one must not offer. The list is filled only by
        /// AddAlreadySelectedColumns and is never cleared.
        /// </summary>
        private readonly List<SelectColumnViewModel> _alreadySelectedColumnVMs = new List<SelectColumnViewModel>();
        private BaseCustomGeneratorViewModel _cgVM;
        /// <summary>
        /// The non-null selections of the watched pickers. It is rebuilt on each relevant change
        /// and used as an exclusion list by ReloadAllowedColumns. It starts empty, so the list
        /// built in the constructor excludes no selections.
        /// </summary>
        private List<ColumnWpfEntity> _alreadySelectedColumns = new List<ColumnWpfEntity>();
        public bool IsRequired { get; set; }
        /// <summary>
        /// Both exclusion flags are set to true by the constructor. Changing them later only
        /// affects ColumnItems at the next reload, and a reload happens only when a watched picker
        /// changes its selection.
        /// </summary>
        public bool ExcludeFkColumns { get; set; }
        public bool ExcludeNotSupportedColumns { get; set; }
        /// <summary>
        /// Set while this picker reloads after a watched change, so this handler does not run again
        /// during that reload, for example when two pickers watch each other.
        /// </summary>
        private bool _isReloadingOtherSelectVMs=false;
        /// <summary>
        /// Fixed at construction; GetListOfAllowedTypesWithSubTypes expands it into the set of
        /// column types offered.
        /// </summary>
        private readonly ColumnDataType _allowedType;
        private readonly TableWpfEntity _table;

        #region Model

        private ColumnWpfEntity _SelectedColumn;

        public ColumnWpfEntity SelectedColumn
        {
            get => _SelectedColumn;
            set
            {
                _SelectedColumn = value;
                // Runs before the notification, so watching pickers reload only after the new
                // column has been marked as checked.
                SelectedColumnChanged();
                OnPropertyChanged(nameof(SelectedColumn));
            }
        }

        private List<ColumnWpfEntity> _ColumnItems;
        public List<ColumnWpfEntity> ColumnItems
        {
            get => _ColumnItems;
            set
            {
                _ColumnItems = value;
                OnPropertyChanged(nameof(ColumnItems));
            }
        }
        #endregion

        public SelectColumnViewModel(BaseCustomGeneratorViewModel cgVM, ColumnDataType allowedType, bool isRequired)
        {
            _cgVM = cgVM;
            // _table must be set before ReloadAllowedColumns reads its columns.
            _table = cgVM.Table;
            _allowedType = allowedType;
            IsRequired = isRequired;
            ExcludeFkColumns = true;
            ExcludeNotSupportedColumns = true;
            // Registration comes before the first list is built.
            RegisterAsPossibleCustomGeneratorOutput();
            ReloadAllowedColumns();
        }

        public void SelectColumnByName(string columnName)
        {
            if (String.IsNullOrEmpty(columnName))
                return;

            // Skips reassigning an identical selection, which would otherwise send a change
            // notification to watching pickers.
            if (SelectedColumn?.Name == columnName)
                return;

            // A name that is unknown or filtered out gives null, which clears the selection and
            // still notifies watchers.
            SelectedColumn = ColumnItems.FirstOrDefault(x => x.Name == columnName);
        }

        public void AddAlreadySelectedColumns(params SelectColumnViewModel[] selectColumnVMs)
        {
            // A params call with no arguments passes an empty array, which simply adds nothing.
            if (selectColumnVMs == null)
                return;

            foreach (SelectColumnViewModel selectColumnVm in selectColumnVMs)
            {
                _alreadySelectedColumnVMs.Add(selectColumnVm);
                // This picker then reacts to every property change on the other picker; the
                // handler ignores everything except SelectedColumn. Adding the same picker twice
                // lists it twice and subscribes twice.
                selectColumnVm.PropertyChanged += AlreadySelectedColumnVMsChanged;
            }
        }

        private void RegisterAsPossibleCustomGeneratorOutput()
        {
            _cgVM.SelectOutputColumnsVMs.Add(this);
        }

        private void AlreadySelectedColumnVMsChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(SelectedColumn))
                return;
            if (_isReloadingOtherSelectVMs)
                return;

            // Rebuilt rather than patched, so a watched picker that has cleared its selection
            // drops out of the exclusion list.
            _alreadySelectedColumns = new List<ColumnWpfEntity>();
            foreach (SelectColumnViewModel alreadySelectedColumnsVM in _alreadySelectedColumnVMs)
            {
                if (alreadySelectedColumnsVM.SelectedColumn != null)
                {
                    _alreadySelectedColumns.Add(alreadySelectedColumnsVM.SelectedColumn);
                }
            }

            _isReloadingOtherSelectVMs = true;
            ReloadAllowedColumns();
            // Runs after the reload so the count it checks reflects the newly excluded columns.
            // For example, if a required picker's table has Int columns A and B and a watched
            // picker selects A, the list becomes [blank, B] and B is selected.
            SelectColumnIfOnlyOneMatching();
            _isReloadingOtherSelectVMs = false;
        }

        private void SelectColumnIfOnlyOneMatching()
        {
            //to safe time only if column is required and no column is selected and there is precisely one column available it will be auto selected
            if(!IsRequired)
                return;
            if (SelectedColumn != null)
                return;
            if(IsMoreThenOneColumnAvailable())
                return;

            // Index 1 is the only real option, because index 0 is always the blank entry inserted
            // by ReloadAllowedColumns.
            SelectedColumn = ColumnItems[1];
        }

        private bool IsMoreThenOneColumnAvailable()
        {
            // Returns false only when the list has exactly two entries and the second has a
            // non-empty name. Every other shape, including a list holding only the blank entry,
            // returns true and so blocks auto-selection.
            if (ColumnItems.Count != 2) //1 empty, 1 actual, so 2
                return true;
            if (!String.IsNullOrEmpty(ColumnItems[1].Name))//1 empty, 1 empty check, so 2
                return false;
            return true;
        }

        private void SelectedColumnChanged()
        {
            if (SelectedColumn != null)
            {
                // Only sets the flag; a column that was selected earlier keeps IsChecked true
                // after the selection moves or is cleared.
                SelectedColumn.IsChecked = true;
            }
        }

        private void ReloadAllowedColumns()
        {
            List<ColumnDataType> _allowedTypes = GetListOfAllowedTypesWithSubTypes();
            
            // A column stays only if it passes every test. For example, with allowed type Int and
            // ExcludeFkColumns true, a non-key TinyInt column is kept, while an Int foreign key or
            // a BigInt column is dropped.
            List<ColumnWpfEntity> allowedColumns = _table.Columns.Values.Where(c => !c.IsPrimaryKey && !c.IsAutoGenerated
                                                && (!ExcludeFkColumns ||!c.IsForeignKey)
                                                && (!ExcludeNotSupportedColumns || !c.IsNotSupported)
                                                && _allowedTypes.Contains(c.Type)
                                                && !_alreadySelectedColumns.Contains(c)).ToList();

            // The blank entry at index 0 lets the user choose nothing, and
            // SelectColumnIfOnlyOneMatching and IsMoreThenOneColumnAvailable both depend on it
            // being first.
            allowedColumns.Insert(0, new ColumnWpfEntity());
            // Only the list is replaced here; SelectedColumn is left as it was, so it can still
            // hold a column that is no longer in the list.
            ColumnItems = allowedColumns;
        }

        private List<ColumnDataType> GetListOfAllowedTypesWithSubTypes()
        {
            // Each case widens the requested type into the set of column types offered. For
            // example, requesting BigInt offers TinyInt, Int and BigInt columns but not SmallInt,
            // and requesting Int offers only TinyInt and Int.
            switch (_allowedType)
            {
                case ColumnDataType.Int:
                    return new List<ColumnDataType>
                    {
                        ColumnDataType.TinyInt,
                        ColumnDataType.Int
                    };
                case ColumnDataType.BigInt:
                    return new List<ColumnDataType>
                    {
                        ColumnDataType.TinyInt,
                        ColumnDataType.Int,
                        ColumnDataType.BigInt
                    };
                case ColumnDataType.Decimal:
                    return new List<ColumnDataType>
                    {
                        ColumnDataType.TinyInt,
                        ColumnDataType.Int,
                        ColumnDataType.BigInt,
                        ColumnDataType.Decimal
                    };
                case ColumnDataType.Integer:
                    return new List<ColumnDataType>
                    {
                        ColumnDataType.TinyInt,
                        ColumnDataType.SmallInt,
                        ColumnDataType.Int,
                        ColumnDataType.BigInt
                    };
                case ColumnDataType.Number:
                    return new List<ColumnDataType>
                    {
                        ColumnDataType.TinyInt,
                        ColumnDataType.SmallInt,
                        ColumnDataType.Int,
                        ColumnDataType.BigInt,
                        ColumnDataType.Decimal,
                        ColumnDataType.Numeric,
                        ColumnDataType.Float,
                        ColumnDataType.Real,
                        ColumnDataType.Money,
                        ColumnDataType.SmallMoney
                    };
                case ColumnDataType.Date:
                    return new List<ColumnDataType>
                    {
                        ColumnDataType.Date,
                        ColumnDataType.DateTime,
                        ColumnDataType.DateTime2,
                        ColumnDataType.SmallDateTime,
                        ColumnDataType.DateTimeOffset
                    };
                case ColumnDataType.VarBinary:
                // Binary and VarBinary share one list, so either request offers both; Char/NChar
                // and Text/NText are paired the same way below.
                case ColumnDataType.Binary:
                    return new List<ColumnDataType>
                    {
                        ColumnDataType.Binary,
                        ColumnDataType.VarBinary
                    };
                case ColumnDataType.Time:
                    return new List<ColumnDataType>
                    {
                        ColumnDataType.Time,
                    };
                // Requesting DateTime offers Time and DateTime columns but not Date or DateTime2,
                // unlike the Date case above.
                case ColumnDataType.DateTime:
                    return new List<ColumnDataType>
                    {
                        ColumnDataType.Time,
                        ColumnDataType.DateTime
                    };
                case ColumnDataType.VarChar:
                    return new List<ColumnDataType>
                    {
                        ColumnDataType.TinyInt,
                        ColumnDataType.Int,
                        ColumnDataType.BigInt,
                        ColumnDataType.Decimal,
                        ColumnDataType.Binary,
                        ColumnDataType.VarBinary,
                        ColumnDataType.VarChar
                    };
                case ColumnDataType.NVarChar:
                    return new List<ColumnDataType>
                    {
                        ColumnDataType.TinyInt,
                        ColumnDataType.Int,
                        ColumnDataType.BigInt,
                        ColumnDataType.Decimal,
                        ColumnDataType.Binary,
                        ColumnDataType.VarBinary,
                        ColumnDataType.VarChar,
                        ColumnDataType.NVarChar
                    };
                case ColumnDataType.Char:
                case ColumnDataType.NChar:
                    return new List<ColumnDataType>
                    {
                        ColumnDataType.Char,
                        ColumnDataType.NChar
                    };
                case ColumnDataType.Text:
                case ColumnDataType.NText:
                    return new List<ColumnDataType>
                    {
                        ColumnDataType.Char,
                        ColumnDataType.NChar,
                        ColumnDataType.Text,
                        ColumnDataType.NText
                    };
                case ColumnDataType.FilestreamGeography:
                    return new List<ColumnDataType>
                    {
                        ColumnDataType.Geography,
                        ColumnDataType.Geometry,
                        ColumnDataType.FilestreamGeography
                    };
                case ColumnDataType.FilestreamGeometry:
                    return new List<ColumnDataType>
                    {
                        ColumnDataType.Geography,
                        ColumnDataType.Geometry,
                        ColumnDataType.FilestreamGeography,
                        ColumnDataType.FilestreamGeometry
                    };
                case ColumnDataType.Json:
                    return new List<ColumnDataType>
                    {
                        ColumnDataType.Geography,
                        ColumnDataType.Geometry,
                        ColumnDataType.FilestreamGeography,
                        ColumnDataType.FilestreamGeometry,
                        ColumnDataType.Json
                    };
                // Any type without its own case offers only columns of exactly that type.
                default:
                    return new List<ColumnDataType> { _allowedType };
            }
        }

        private string ValidateRequiredColumn()
        {
            // A null selection and any column whose Name is null or empty both count as missing.
            if (String.IsNullOrEmpty(SelectedColumn?.Name))
            {
                // The message uses the view's Header, so View must be a SelectColumnView whenever
                // this validation runs.
                SelectColumnView view = View as SelectColumnView;
                return String.Format(Resources.Messages.Messages.ErrorRequiredSelectedColumnInCg, view.Header);
            }
            return String.Empty;
        }

        public override string this[string columnName]
        {
            get
            {
                if (columnName == nameof(SelectedColumn))
                {
                    // Passes the property name and IsRequired to Check and adds
                    // ValidateRequiredColumn as a custom rule; every other property uses the base
                    // indexer.
                    return (string)Check(columnName, IsRequired).Custom(ValidateRequiredColumn);
                }
                return base[columnName];
            }
        }
    }
}
