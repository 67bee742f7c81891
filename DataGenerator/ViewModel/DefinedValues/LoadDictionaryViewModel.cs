/*
 * Shared save logic for dictionary imports. It holds the loaded table, the group name and the grid
 * visibility. SaveAsync validates the form, turns each included column into a Dictionary with its
 * values, stores each one through DictionaryDal on a background task, then clears the form.
 * Finally it records a telemetry feature named after the concrete class. Errors are shown to the
 * user, and IsWorking is reset however the save ends.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using DataGenerator.DataAccess.DefinedValues;
using DataGenerator.DataAccess.Models;
using DataGenerator.Entities;
using DataGenerator.Helpers;
using DataGenerator.Validators;
using SharedComponents.Common.Logging;
using DataGenerator.ViewModel.StartUp;

namespace DataGenerator.ViewModel.DefinedValues
{
    public abstract class LoadDictionaryViewModel : BaseViewModel
    {
        private readonly DictionaryDal _dictionaryDal;
        private Visibility _DataGridVisibility;
        private DictionaryDataEntity _DictionaryData;
        private string _DictionaryGroup;

        public Visibility DataGridVisibility
        {
            get => _DataGridVisibility;
            set
            {
                _DataGridVisibility = value;
                OnPropertyChanged(nameof(DataGridVisibility));
            }
        }

        /// <summary>
        /// A plain flag with no change notification. Loaders set it to true before replacing
        /// DictionaryData.
        /// </summary>
        public bool ReloadGrid { get; set; }

        public DictionaryDataEntity DictionaryData
        {
            get => _DictionaryData;
            set
            {
                _DictionaryData = value;
                OnPropertyChanged(nameof(DictionaryData));
            }
        }

        public string DictionaryGroup
        {
            get => _DictionaryGroup;
            set
            {
                _DictionaryGroup = value;
                OnPropertyChanged(nameof(DictionaryGroup));
            }
        }

        public LoadDictionaryViewModel()
        {
            DataGridVisibility = Visibility.Collapsed;
            _dictionaryDal = new DictionaryDal();
        }

        public async Task SaveAsync()
        {
            // IsWorking is set before validation, and the finally block resets it even when
            // validation fails and the method returns early.
            IsWorking = true;
            try
            {
                var validator = new LoadDictionaryValidator(this);
                if (!validator.ValidateAndShow())
                {
                    return;
                }

                // Storage runs on the thread pool. The cleanup and telemetry that follow run after
                // the await, on the calling context, where the change notifications are raised.
                await Task.Run(() => { CreateNewDictionaries(); });
                CleanDataAfterSave();
                LogTelemetry();
            }
            catch (System.Exception e)
            {
                ShowError(e, SharedComponents.Common.Enums.TelemetryGroup.DefinedValue);
            }
            finally
            {
                IsWorking = false;
            }
        }

        /// <summary>
        /// Builds one dictionary per included column. Blank or whitespace values are dropped unless
        /// IsString returns true for the column's type. For example, a numeric column with "5", "",
        /// "7" keeps "5" and "7", while a string column keeps all three. Min and max are filled
        /// after this filtering.
        /// </summary>
        protected virtual List<Dictionary> GetDictionaries()
        {
            var list = new List<Dictionary>();
            foreach (var column in DictionaryData.Columns)
            {
                if (!column.Included)
                {
                    continue;
                }

                var dictionary = new Dictionary();
                dictionary.Group = DictionaryGroup;
                dictionary.DataType = column.SelectedType;
                dictionary.Name = column.Name;
                dictionary.Values = GetDictionaryValues(column).Where(x => !string.IsNullOrWhiteSpace(x.Value) || DictionaryHelper.IsString(column.SelectedType)).ToList();
                DictionaryHelper.FillDictionaryWithMinAndMax(dictionary);
                list.Add(dictionary);
            }

            return list;
        }

        protected virtual List<DictionaryValue> GetDictionaryValues(DictionaryColumnEntity column)
        {
            // Reads the cell at column.Index from each row. This relies on the loader having
            // padded every row to the column count.
            return DictionaryData.Rows.Select(x => x.Cells[column.Index]).ToList().ConvertAll(x =>
                new DictionaryValue
                {
                    Value = x.Value
                });
        }

        protected void CreateNewDictionaries()
        {
            foreach (var dictionaryModel in GetDictionaries())
            {
                _dictionaryDal.Create(dictionaryModel);
            }
        }

        protected virtual void CleanDataAfterSave()
        {
            DataGridVisibility = Visibility.Collapsed;
            DictionaryGroup = string.Empty;
            DictionaryData = null;
        }

        private void LogTelemetry()
        {
            // For example, LoadDictionaryFromExcelFileViewModel gives the feature name
            // "FromExcelFile".
            var featureName = this.GetType().Name.Replace("LoadDictionary", string.Empty)
                .Replace("ViewModel", string.Empty);
            Telemetry.Feature(featureName, SharedComponents.Common.Enums.TelemetryGroup.DefinedValue);
        }
    }
}
