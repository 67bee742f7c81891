/*
 * Backs a modal dialog that lists stored dictionaries filtered by name, group and data type. It
 * edits dictionaries and their values through DictionaryDal and DictionaryValueDal, and lets the
 * caller pick one dictionary. Selecting a dictionary loads its values from the store into a master
 * collection, and the displayed DictionaryValues is rebuilt from it whenever the hide-empty or
 * distinct switches change. Value edits update the store, the master collection and the
 * dictionary's Min, Max and Count together. Before GetSelectedDictionary closes the dialog, it
 * checks distributions, the caller's min/max limits and, for a numeric target column, precision
 * and scale.
 */
using DataGenerator.Common.Helper;
using DataGenerator.DataAccess;
using DataGenerator.DataAccess.DefinedValues;
using DataGenerator.DataAccess.Helpers;
using DataGenerator.DataAccess.Models;
using DataGenerator.Helpers;
using DataGenerator.Resources.Messages;
using DataGenerator.ViewModel.StartUp;
using SharedComponents.Common.Enums;
using SharedComponents.Common.Logging;
using SharedComponents.DataContainers.Common;
using SharedComponents.WpfEntities;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using static DataGenerator.Resources.Messages.Messages;

namespace DataGenerator.ViewModel.DefinedValues
{
    public class DictionariesViewModel : BaseViewModel
    {
        /// <summary>
        /// Types requested by the caller; when it holds any entries, FillDataTypes offers only
        /// those that dictionaries support.
        /// </summary>
        private List<ColumnDataType> _dataTypeFilter;
        /// <summary>
        /// Unfiltered values of the selected dictionary as last loaded. LoadDictionaryValues points
        /// it at the same collection as DictionaryValues, and ReloadDictionaryValues then builds
        /// new displayed collections from it without changing it. Add, edit and delete keep it in
        /// step with the store.
        /// </summary>
        private ObservableCollection<DictionaryValue> _allDictionaryValues;
        /// <summary>
        /// Set only while LoadDictionaryValues resets UseDistinctValues, so the setter's
        /// ReloadDictionaryValues call returns at once instead of rebuilding from the previous
        /// dictionary's values, or from a null collection on the first load.
        /// </summary>
        private bool _internalUseDistinctChange = false;

        #region Properties

        /// <summary>
        /// Column the chosen dictionary is meant for; when null, or not Decimal, Money, Float or
        /// Real, the precision and scale check passes.
        /// </summary>
        public ColumnWpfEntity TargetColumn { get; set; }
        /// <summary>
        /// Limits the caller sets for the chosen dictionary, checked by ValidateMinMaxValues.
        /// </summary>
        public string ReturnDictionaryMinValue { get; set; }
        public string ReturnDictionaryMaxValue { get; set; }

        /// <summary>
        /// Selection to restore when the dialog opens; InitializeModalWindow reselects it by Id,
        /// copies its distributions and then sets this to null.
        /// </summary>
        public DictionaryInfoWpfEntity PreviouslySelectedDictionary { get; set; }

        private bool _UseDistinctValues;
        /// <summary>
        /// Changing this rebuilds DictionaryValues, either collapsing entries with equal Value text
        /// or showing them all.
        /// </summary>
        public bool UseDistinctValues
        {
            get { return _UseDistinctValues; }
            set
            {
                _UseDistinctValues = value;
                ReloadDictionaryValues();
                OnPropertyChanged("UseDistinctValues");
            }
        }

        private bool _HideEmptyValues;
        /// <summary>
        /// When true, ReloadDictionaryValues leaves out values that are null, empty or whitespace.
        /// </summary>
        public bool HideEmptyValues
        {
            get { return _HideEmptyValues; }
            set
            {
                _HideEmptyValues = value;
                ReloadDictionaryValues();
                OnPropertyChanged("HideEmptyValues");
            }
        }

        private bool _IsRandomDictionary;
        public bool IsRandomDictionary
        {
            get { return _IsRandomDictionary; }
            set
            {
                _IsRandomDictionary = value;
                OnPropertyChanged("IsRandomDictionary");
            }
        }

        public List<ColumnDataType> DataTypeItems { get; set; }

        public DictionaryDal DictionaryDal { get; set; }
        public DictionaryValueDal DictionaryValueDal { get; set; }

        private string _DescriptionDictionary;
        public string DescriptionDictionary
        {
            get { return _DescriptionDictionary; }
            set
            {
                _DescriptionDictionary = value;
                OnPropertyChanged("DescriptionDictionary");
            }
        }

        private string _DescriptionValue;
        public string DescriptionValue
        {
            get { return _DescriptionValue; }
            set
            {
                _DescriptionValue = value;
                OnPropertyChanged("DescriptionValue");
            }
        }

        private ColumnDataType _SelectedDataType;
        public ColumnDataType SelectedDataType
        {
            get { return _SelectedDataType; }
            set
            {
                _SelectedDataType = value;
                OnPropertyChanged("SelectedDataType");
            }
        }

        private ObservableCollection<DictionaryValue> _DictionaryValues;
        public ObservableCollection<DictionaryValue> DictionaryValues
        {
            get { return _DictionaryValues; }
            set
            {
                _DictionaryValues = value;
                OnPropertyChanged("DictionaryValues");
            }
        }

        private List<DictionaryInfoWpfEntity> _Dictionaries;
        public List<DictionaryInfoWpfEntity> Dictionaries
        {
            get { return _Dictionaries; }
            set
            {
                _Dictionaries = value;
                OnPropertyChanged("Dictionaries");
            }
        }

        private string _DictionaryName;
        public string DictionaryName
        {
            get { return _DictionaryName; }
            set
            {
                _DictionaryName = value;
                OnPropertyChanged("DictionaryName");
            }
        }

        private string _DictionaryValue;
        public string DictionaryValue
        {
            get { return _DictionaryValue; }
            set
            {
                _DictionaryValue = value;
                OnPropertyChanged("DictionaryValue");
            }
        }

        private string _DictionaryGroup;
        public string DictionaryGroup
        {
            get { return _DictionaryGroup; }
            set
            {
                _DictionaryGroup = value;
                OnPropertyChanged("DictionaryGroup");
            }
        }

        private DictionaryValue _SelectedDictionaryValue;
        public DictionaryValue SelectedDictionaryValue
        {
            get { return _SelectedDictionaryValue; }
            set
            {
                _SelectedDictionaryValue = value;
                OnSelectedDictionaryValueChanged();
                OnPropertyChanged("SelectedDictionaryValue");
            }
        }

        private int? _ValueDistribution;
        /// <summary>
        /// Distribution typed into the value editor as a whole number; it is stored on the value as
        /// a double percentage.
        /// </summary>
        public int? ValueDistribution
        {
            get { return _ValueDistribution; }
            set
            {
                _ValueDistribution = value;
                OnPropertyChanged("ValueDistribution");
            }
        }

        private DictionaryInfoWpfEntity _SelectedDictionary;
        /// <summary>
        /// Setting this reloads the values from the store and copies name, group, description and
        /// data type into the editor fields.
        /// </summary>
        public DictionaryInfoWpfEntity SelectedDictionary
        {
            get { return _SelectedDictionary; }
            set
            {
                _SelectedDictionary = value;
                OnSelectedDictionaryChanged();
                OnPropertyChanged("SelectedDictionary");
            }
        }

        private string _FilterGroup;
        /// <summary>
        /// Each of the three filter setters requeries the dictionary list at once.
        /// </summary>
        public string FilterGroup
        {
            get { return _FilterGroup; }
            set
            {
                _FilterGroup = value;
                OnFilterChanged();
                OnPropertyChanged("FilterGroup");
            }
        }

        private string _FilterName;
        public string FilterName
        {
            get { return _FilterName; }
            set
            {
                _FilterName = value;
                OnFilterChanged();
                OnPropertyChanged("FilterName");
            }
        }

        private string _FilterType;
        public string FilterType
        {
            get { return _FilterType; }
            set
            {
                _FilterType = value;
                OnFilterChanged();
                OnPropertyChanged("FilterType");
            }
        }

        #endregion Properties

        public DictionariesViewModel() : this(null) { }
        /// <summary>
        /// The parameterless overload passes null, which offers every supported dictionary type.
        /// Data types are filled before the DAL objects are created, since FillDataTypes uses only
        /// DictionaryHelper.
        /// </summary>
        public DictionariesViewModel(List<ColumnDataType> dataTypeFilter)
        {
            _dataTypeFilter = dataTypeFilter;
            FillDataTypes();
            DictionaryValueDal = new DictionaryValueDal();
            DictionaryDal = new DictionaryDal();
        }

        /// <summary>
        /// Queries dictionaries matching the current filters; when the type text matches none of
        /// DataTypeItems, the list is set empty and the store is not queried.
        /// </summary>
        public void ReloadDictionaries()
        {
            var filter = GetFilters();
            if (filter.InvalidType)
            {
                Dictionaries = new List<DictionaryInfoWpfEntity>();
                return;
            }

            Dictionaries = DictionaryDal.GetAll(filter);
        }

        #region Modify dictionary methods
        /// <summary>
        /// Validates the editor fields, stores the new value and adds it to the master collection.
        /// If DictionaryHelper.ChangeMinMaxOnAdd reports a change, the dictionary is persisted
        /// again. GetDictionary(false) is built after that call, so it carries SelectedDictionary's
        /// Min and Max as they stand then.
        /// </summary>
        public void AddDictionaryValue()
        {
            if (!IsDictionaryValueValid())
            {
                return;
            }

            var newDictionaryValue = GetDictionaryValue(true);
            DictionaryValueDal.Create(newDictionaryValue);
            _allDictionaryValues.Add(newDictionaryValue);

            if (DictionaryHelper.ChangeMinMaxOnAdd(newDictionaryValue, SelectedDictionary))
            {
                var updatedDictionary = GetDictionary(false);
                DictionaryDal.Update(updatedDictionary);
            }

            // Clearing the selection also clears DictionaryValue, DescriptionValue and
            // ValueDistribution through OnSelectedDictionaryValueChanged, leaving the editor ready
            // for the next entry.
            SelectedDictionaryValue = null;
            ReloadDictionaryValues();
            // Count is kept in memory here rather than reread from the store.
            SelectedDictionary.Count++;
        }

        /// <summary>
        /// Requires a selected dictionary and value. The copy without the value is built first,
        /// while the value is still present, so ChangeMinMaxOnDelete can judge the new Min and Max
        /// from the remaining values. Only then are the store and the master collection changed.
        /// </summary>
        public void DeleteDictionaryValue()
        {
            var dictionaryNewValues = GetDictionaryWithRemovedSelectedValue();

            if (DictionaryHelper.ChangeMinMaxOnDelete(SelectedDictionaryValue.Value, dictionaryNewValues))
            {
                SelectedDictionary.Min = dictionaryNewValues.Min;
                SelectedDictionary.Max = dictionaryNewValues.Max;
                DictionaryDal.Update(dictionaryNewValues);
            }

            DictionaryValueDal.Delete(SelectedDictionaryValue);
            _allDictionaryValues.Remove(SelectedDictionaryValue);
            ReloadDictionaryValues();

            SelectedDictionary.Count--;
        }

        /// <summary>
        /// Validates the editor fields, excluding the selected value's own distribution from the
        /// sum check, then builds a replacement carrying the selected value's Id. The index comes
        /// from _allDictionaryValues and is reused on a copy of SelectedDictionary.Values, so both
        /// lists must hold the values in the same order.
        /// </summary>
        public void EditDictionaryValue()
        {
            if (!IsDictionaryValueValid(SelectedDictionaryValue))
            {
                return;
            }

            var newDictionaryValue = GetDictionaryValue(false);
            var index = _allDictionaryValues.IndexOf(SelectedDictionaryValue);
            var dictionaryNewValues = GetDictionaryWithUpdatedValues(newDictionaryValue, index);

            if (DictionaryHelper.ChangeMinMaxOnUpdate(SelectedDictionaryValue.Value, newDictionaryValue.Value, dictionaryNewValues))
            {
                SelectedDictionary.Min = dictionaryNewValues.Min;
                SelectedDictionary.Max = dictionaryNewValues.Max;
                DictionaryDal.Update(dictionaryNewValues);
            }

            // Replacing by index swaps the object in the master collection before the displayed
            // list is rebuilt; the store is updated last.
            _allDictionaryValues[index] = newDictionaryValue;
            ReloadDictionaryValues();

            DictionaryValueDal.Update(newDictionaryValue);
        }

        /// <summary>
        /// Returns a record with the current editor fields and the selected dictionary's Id, Min
        /// and Max. Its value list is a copy of SelectedDictionary.Values with the new value at
        /// position index, and the selected dictionary's own list is left as is.
        /// </summary>
        private Dictionary GetDictionaryWithUpdatedValues(DictionaryValue value, int index)
        {
            Dictionary dictionaryNewValues = GetDictionary(false);
            dictionaryNewValues.Values = SelectedDictionary.Values.ToList();
            dictionaryNewValues.Values[index] = value;
            return dictionaryNewValues;
        }

        /// <summary>
        /// A new dictionary needs a name and a data type other than Unknown. After creating it, the
        /// list is reloaded and the entry with the same Id is selected; if the current filters hide
        /// it, FirstOrDefault gives null and the selection is cleared.
        /// </summary>
        public void AddDictionary()
        {
            if (string.IsNullOrEmpty(DictionaryName))
            {
                ShowError(Messages.ValidationRequiredField, "DictionaryName");
                return;
            }

            if (SelectedDataType == ColumnDataType.Unknown)
            {
                ShowError(ValidationColumnTypeOtherThanUnknown);
                return;
            }

            var dict = GetDictionary(true);
            DictionaryDal.Create(dict);
            ReloadDictionaries();
            SelectedDictionary = Dictionaries.FirstOrDefault(x => x.Id == dict.Id);

            Telemetry.Feature("AddDict", TelemetryGroup.DataType);
        }

        /// <summary>
        /// The data type of an existing dictionary cannot be changed; with no dictionary selected,
        /// GetDictionary(false) gives Id 0.
        /// </summary>
        public void EditDictionary()
        {
            if (string.IsNullOrEmpty(DictionaryName))
            {
                ShowError(ValidationRequiredField, "DictionaryName");
                return;
            }

            if (SelectedDictionary != null && SelectedDictionary.DataType != SelectedDataType)
            {
                ShowError(ValidationCannotChangeDictionaryDataType);
                return;
            }

            var dict = GetDictionary(false);
            DictionaryDal.Update(dict);
            ReloadDictionaries();
        }

        public void DeleteDictionary()
        {
            // Only the Id is needed to delete.
            DictionaryDal.Delete(new Dictionary { Id = SelectedDictionary.Id });
            ReloadDictionaries();
        }

        /// <summary>
        /// Clears distributions in the store and reloads the values, which also turns
        /// UseDistinctValues off.
        /// </summary>
        public void ClearDistribution()
        {
            DictionaryValueDal.ClearDistribution(SelectedDictionary.Id);
            LoadDictionaryValues();
        }

        #endregion Modify dictionary methods

        /// <summary>
        /// Runs the checks in order and stops at the first failure, leaving the dialog open. With
        /// UseDistinctValues on, the dictionary's values are replaced by the displayed distinct
        /// list before the window closes.
        /// </summary>
        public void GetSelectedDictionary()
        {
            if (!ValidateDistribution())
            {
                return;
            }

            if (!ValidateMinMaxValues())
            {
                return;
            }

            if (!ValidateNumericPrecisionAndScale())
            {
                return;
            }

            if (UseDistinctValues)
            {
                SelectedDictionary.Values = this.DictionaryValues;
            }

            CloseModalWindow();
        }

        /// <summary>
        /// The dictionary list must be loaded before the previous selection can be found by Id.
        /// Setting SelectedDictionary loads fresh values from the store, so the stored
        /// distributions are copied onto them afterwards. PreviouslySelectedDictionary is cleared
        /// last because FillPreviouslySelectedDistributions reads it.
        /// </summary>
        protected override void InitializeModalWindow()
        {
            base.InitializeModalWindow();
            ReloadDictionaries();

            if (PreviouslySelectedDictionary != null)
            {
                SelectedDictionary = Dictionaries.Find(x => x.Id == PreviouslySelectedDictionary.Id);
                FillPreviouslySelectedDistributions();
                PreviouslySelectedDictionary = null;
            }

            ModalWidth = 1400;
        }

        /// <summary>
        /// Name and group are passed through as typed. An empty type filter keeps every offered
        /// type. Otherwise a type is kept when its enum name contains the text, ignoring case, so
        /// "dec" keeps Decimal; if nothing matches, InvalidType is set.
        /// </summary>
        private DictionaryFilters GetFilters()
        {
            var filter = new DictionaryFilters();
            filter.Name = FilterName;
            filter.Group = FilterGroup;

            if (string.IsNullOrEmpty(FilterType))
            {
                filter.Types = this.DataTypeItems;
            }
            else
            {
                foreach (var type in this.DataTypeItems)
                {
                    if (type.ToString().ToUpper().Contains(FilterType.ToUpper()))
                    {
                        filter.Types.Add(type);
                    }
                }

                if (filter.Types.Count == 0)
                {
                    filter.InvalidType = true;
                }
            }

            return filter;
        }

        /// <summary>
        /// Passes when there is no target column or its type has no precision and scale; otherwise
        /// every displayed value must fit. On failure the result is ShowError's return value.
        /// </summary>
        private bool ValidateNumericPrecisionAndScale()
        {
            if (TargetColumn == null)
            {
                return true;
            }

            if (!IsPrecisionAndScaleType(TargetColumn.Type))
            {
                return true;
            }

            if (AllDictionaryValuesMatchingPrecisionAndScale(TargetColumn.Precision, TargetColumn.Scale))
            {
                return true;
            }

            return ShowError(ErrorDictionaryPrecisionScaleMismatch, TargetColumn.Precision, TargetColumn.Scale);
        }

        /// <summary>
        /// Checks integer digits against precision minus scale and fractional digits against scale.
        /// For precision 5 and scale 2, -123.45 gives 123 (3 digits, limit 3) and 0.45, whose text
        /// "0.45" minus the leading "0." leaves 2 digits; 1234.5 fails on 4 integer digits. A zero
        /// integer part is not counted. A value written without decimals gives "0" and -1
        /// fractional digits. Each value must parse as a decimal, or decimal.Parse throws.
        /// </summary>
        private bool AllDictionaryValuesMatchingPrecisionAndScale(int precision, int scale)
        {
            int precOnLeft = precision - scale;

            foreach (var value in this.DictionaryValues)
            {
                var numValue = Math.Abs(decimal.Parse(value.Value));
                decimal truncatedValue = decimal.Truncate(numValue);
                if (truncatedValue != 0 && truncatedValue.ToString().Length > precOnLeft)
                {
                    return false;
                }

                decimal justDecimals = numValue - truncatedValue;
                int numDigitsOfDecimals = justDecimals.ToString().Length - 2;
                if (numDigitsOfDecimals > scale)
                {
                    return false;
                }
            }

            return true;
        }

        private bool IsPrecisionAndScaleType(ColumnDataType type)
        {
            return type == ColumnDataType.Decimal
                || type == ColumnDataType.Money
                || type == ColumnDataType.Float
                || type == ColumnDataType.Real;
        }

        /// <summary>
        /// Passes when DictionaryHelper.IsDictionaryWithinMinMaxRange accepts the selected
        /// dictionary against the caller's limits. Otherwise it returns ShowError's result, with
        /// null limits shown as empty text.
        /// </summary>
        private bool ValidateMinMaxValues()
        {
            if (DictionaryHelper.IsDictionaryWithinMinMaxRange(ReturnDictionaryMinValue, ReturnDictionaryMaxValue, SelectedDictionary))
            {
                return true;
            }

            return ShowError(ErrorDictionaryMinMaxRestrictions, ReturnDictionaryMinValue ?? string.Empty, ReturnDictionaryMaxValue ?? string.Empty);
        }

        /// <summary>
        /// Copies each non-null distribution from the earlier selection onto the reloaded value
        /// with the same Id. Values no longer present are skipped, and nothing happens when the
        /// earlier dictionary was not found.
        /// </summary>
        private void FillPreviouslySelectedDistributions()
        {
            if (SelectedDictionary == null)
            {
                return;
            }

            foreach (var oldValue in PreviouslySelectedDictionary.Values)
            {
                if (oldValue.Distribution != null)
                {
                    var newValue = SelectedDictionary.Values.FirstOrDefault(x => x.Id == oldValue.Id);
                    if (newValue != null)
                    {
                        newValue.Distribution = oldValue.Distribution;
                    }
                }
            }
        }

        /// <summary>
        /// Copies SelectedDictionary.Values and removes the selected value from the copy by its
        /// position; if the value is not in the list, IndexOf gives -1 and RemoveAt throws.
        /// </summary>
        private Dictionary GetDictionaryWithRemovedSelectedValue()
        {
            Dictionary dictionaryNewValues = GetDictionary(false);
            dictionaryNewValues.Values = SelectedDictionary.Values.ToList();
            var index = SelectedDictionary.Values.IndexOf(SelectedDictionaryValue);
            dictionaryNewValues.Values.RemoveAt(index);
            return dictionaryNewValues;
        }

        /// <summary>
        /// Null distributions are skipped, each set one must lie in 0 to 100, and the set ones may
        /// total at most 100. When no value is null the total must be exactly 100: 30 and 70 pass,
        /// 30 and 50 fail, and 30, 50 and null pass. An empty list has no null and a total of 0, so
        /// it fails.
        /// </summary>
        private bool ValidateDistribution()
        {
            bool isAtLeastOneNullDistribution = false;
            double distributionSum = 0;

            foreach (var value in DictionaryValues)
            {
                if (value.Distribution == null)
                {
                    isAtLeastOneNullDistribution = true;
                    continue;
                }

                if (value.Distribution < 0 || value.Distribution > 100)
                {
                    ShowError(Messages.ErrorDictionaryDistributionRange);
                    return false;
                }

                distributionSum += (double)value.Distribution;
            }

            if (distributionSum > 100)
            {
                ShowError(Messages.ErrorDictionaryDistributionSum);
                return false;
            }

            if (!isAtLeastOneNullDistribution && distributionSum != 100)
            {
                ShowError(Messages.ErrorDictionaryDistributionSumWithoutNulls);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Rebuilds the displayed list from the master collection. Blanks are dropped when
        /// HideEmptyValues is set; then, with UseDistinctValues, values with equal Value text
        /// collapse to the first one, so "a", "b", "a" shows "a", "b". A new collection is built
        /// each time, so the master collection is not altered here.
        /// </summary>
        private void ReloadDictionaryValues()
        {
            if (_internalUseDistinctChange)
            {
                return;
            }

            if (SelectedDictionary == null)
            {
                return;
            }

            List<DictionaryValue> values = _allDictionaryValues.ToList();

            if (this.HideEmptyValues)
            {
                values = _allDictionaryValues.Where(x => !string.IsNullOrWhiteSpace(x.Value)).ToList();
            }

            if (this.UseDistinctValues)
            {
                DictionaryValues = new ObservableCollection<DictionaryValue>(values.Distinct(new GenericCompare<DictionaryValue>(x => x.Value)));
            }
            else
            {
                DictionaryValues = new ObservableCollection<DictionaryValue>(values);
            }
        }

        private void OnFilterChanged()
        {
            ReloadDictionaries();
        }

        /// <summary>
        /// Builds a record from the editor fields; for an existing dictionary it adds the selected
        /// Id, Min and Max, with Id 0 when nothing is selected.
        /// </summary>
        private Dictionary GetDictionary(bool newDict)
        {
            var dictionary = new Dictionary
            {
                Name = this.DictionaryName,
                DataType = this.SelectedDataType,
                Description = this.DescriptionDictionary,
                Group = this.DictionaryGroup
            };

            if (!newDict)
            {
                dictionary.Id = (SelectedDictionary?.Id) ?? 0;
                dictionary.Min = SelectedDictionary?.Min;
                dictionary.Max = SelectedDictionary?.Max;
            }

            return dictionary;
        }

        /// <summary>
        /// Builds a value from the editor fields for the selected dictionary; when editing, it
        /// takes the selected value's Id, or 0.
        /// </summary>
        private DictionaryValue GetDictionaryValue(bool creatingNew)
        {
            var dictionaryValue = new DictionaryValue
            {
                Value = this.DictionaryValue,
                DictionaryId = this.SelectedDictionary.Id,
                Distribution = this.ValueDistribution != null ? (double)this.ValueDistribution : (double?)null
            };

            if (!creatingNew)
            {
                dictionaryValue.Id = (SelectedDictionaryValue)?.Id ?? 0;
            }

            dictionaryValue.Description = DescriptionValue;

            return dictionaryValue;
        }

        /// <summary>
        /// Checks that the editor's value text is present and valid for the selected dictionary's
        /// type, with a file-specific message for FileContent. The distribution check adds the new
        /// percentage to those of all other values, skipping editedValue by reference so an edited
        /// value is not counted twice. For example, existing 40 and 50 plus a new 20 gives 110 and
        /// fails.
        /// </summary>
        private bool IsDictionaryValueValid(DictionaryValue editedValue = null)
        {
            if (string.IsNullOrEmpty(DictionaryValue))
            {
                ShowError(Messages.ValidationRequiredField, "DictionaryValue");
                return false;
            }

            if (!DataTypeValidationHelper.Validate(SelectedDictionary.DataType, DictionaryValue))
            {
                if (SelectedDictionary.DataType == ColumnDataType.FileContent)
                {
                    ShowError(Messages.ValidationDictValueFileNotExist);
                }
                else
                {
                    ShowError(Messages.ValidationDictValueTypeMismatch, SelectedDictionary.DataType);
                }

                return false;
            }

            double sumDist = SelectedDictionary.Values.Where(x => x != editedValue).Sum(x => x.Distribution ?? 0) + (this.ValueDistribution ?? 0);
            if (sumDist > 100)
            {
                ShowError(Messages.ValidationDictValueDistributionOver100, sumDist);
                return false;
            }

            return true;
        }

        /// <summary>
        /// With a non-empty filter, offers the supported types from it in the filter's order and
        /// puts Unknown first unless the filter contains it. So Decimal and Money, if supported,
        /// become Unknown, Decimal, Money, and Unknown starts selected; AddDictionary then requires
        /// a real type to be picked. Without a filter every supported type is offered.
        /// </summary>
        private void FillDataTypes()
        {
            if (_dataTypeFilter?.Count > 0)
            {
                this.DataTypeItems = GetSupportedDataTypes(_dataTypeFilter);
                if (!_dataTypeFilter.Contains(ColumnDataType.Unknown))
                {
                    this.DataTypeItems.Insert(0, ColumnDataType.Unknown);
                }
            }
            else
            {
                this.DataTypeItems = DictionaryHelper.GetSupportedDictionaryTypes();
            }

            this.SelectedDataType = this.DataTypeItems.First();
        }

        private List<ColumnDataType> GetSupportedDataTypes(List<ColumnDataType> dataTypeFilter)
        {
            var supportedDataTypes = new List<ColumnDataType>();
            var availableDataTypes = DictionaryHelper.GetSupportedDictionaryTypes();

            foreach (var dataType in dataTypeFilter)
            {
                if (availableDataTypes.Contains(dataType))
                {
                    supportedDataTypes.Add(dataType);
                }
            }

            return supportedDataTypes;
        }

        /// <summary>
        /// Copies the selected value into the editor fields, or clears them for null; the cast to
        /// int? drops the fraction, so 12.7 shows as 12.
        /// </summary>
        private void OnSelectedDictionaryValueChanged()
        {
            this.DictionaryValue = SelectedDictionaryValue?.Value;
            this.DescriptionValue = SelectedDictionaryValue?.Description;
            this.ValueDistribution = (int?)SelectedDictionaryValue?.Distribution;
        }

        /// <summary>
        /// The values are loaded first. The data type is taken from DataTypeItems, and when no item
        /// matches, including a null selection, FirstOrDefault yields the enum's default value.
        /// </summary>
        private void OnSelectedDictionaryChanged()
        {
            LoadDictionaryValues();
            SelectedDataType = DataTypeItems.Where(x => x == SelectedDictionary?.DataType).FirstOrDefault();
            DictionaryName = SelectedDictionary?.Name;
            DictionaryGroup = SelectedDictionary?.Group;
            DescriptionDictionary = SelectedDictionary?.Description;
        }

        /// <summary>
        /// UseDistinctValues is reset with reloads suppressed. Values are then fetched from the
        /// store for the selected dictionary, or emptied when none is selected. The displayed list,
        /// the master collection and the dictionary's Values are all set from the same fetched
        /// collection.
        /// </summary>
        private void LoadDictionaryValues()
        {
            _internalUseDistinctChange = true;
            UseDistinctValues = false;
            _internalUseDistinctChange = false;

            if (SelectedDictionary == null)
            {
                DictionaryValues = new ObservableCollection<DictionaryValue>();
            }
            else
            {
                var values = DictionaryValueDal.GetValuesFor(new Dictionary { Id = SelectedDictionary.Id });
                DictionaryValues = new ObservableCollection<DictionaryValue>(values);
                SelectedDictionary.Values = DictionaryValues;
            }

            _allDictionaryValues = DictionaryValues;
        }
    }
}
