/*
 * Abstract base view model for column value generators. It holds the shared row quantity (an
 * absolute count or a percent), the data source, the first/last position flags and a random
 * source, and it validates the quantity fields through the indexer. Subclasses supply the name,
 * template, column, value generation, unique-value count, record size and configuration
 * round-trip, while the default hooks here return empty message lists or do nothing. Setting
 * NumberOfRows or PercentOfRows to a different value calls RecalculateNumberOfRows unless that
 * field's read-only flag is set. Assigning Source asks the main window's insert view model to
 * recompute missing tables.
 */
using DataGenerator.Entities.Generators;
using DataGenerator.Helpers;
using DataGenerator.ViewModel.Details;
using DataGenerator.ViewModel.StartUp;
using SharedComponents.Common.Enums;
using SharedComponents.Interfaces;
using SharedComponents.WpfEntities;
using SharedComponents.WpfEntities.Validations;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace DataGenerator.ViewModel.Generators.Base
{
    public abstract class BaseColumnGeneratorViewModel : BaseViewModel, IBaseGenerator
    {
        #region Private fields
        private UserControl _cachedView = null;
        /// <summary>
        /// Multiplier applied to an average record size when zipping is on, so a size of 100 bytes
        /// becomes 72.
        /// </summary>
        private const double DEFAULT_ZIP_COMPRESSION_RATIO = 0.72;
        #endregion
        #region Public fields/properties
        public abstract string GeneratorName { get; }
        public abstract GeneratorTemplate TemplateDetails { get; }
        public DataSource? Source
        {
            get => _Source;
            // Every assignment calls SourceChanged, even when the value is unchanged.
            protected set
            {
                _Source = value;
                SourceChanged();
            }
        }

        private DataSource? _Source = DataSource.SqlServer;

        public bool IsQuantityNumberReadOnly
        {
            get => _IsQuantityNumberReadOnly;
            set
            {
                _IsQuantityNumberReadOnly = value;
                OnPropertyChanged("IsQuantityNumberReadOnly");
            }
        }

        public bool IsQuantityPercentReadOnly
        {
            get => _IsQuantityPercentReadOnly;
            set
            {
                _IsQuantityPercentReadOnly = value;
                OnPropertyChanged("IsQuantityPercentReadOnly");
            }
        }
        public int? NumberOfRows
        {
            get => _NumberOfRows;
            set
            {
                // The old value is kept so that recalculation runs only on a real change and only
                // while the number field is editable. The notification below is raised on every
                // assignment.
                var old = _NumberOfRows;
                _NumberOfRows = value;
                if (old != value)
                {
                    if (!IsQuantityNumberReadOnly)
                    {
                        RecalculateNumberOfRows();
                    }
                }
                OnPropertyChanged("NumberOfRows");
            }
        }
        public int? PercentOfRows
        {
            get => _PercentOfRows;
            set
            {
                // Same rule as NumberOfRows: recalculate only on a real change while the percent
                // field is editable.
                var old = _PercentOfRows;
                _PercentOfRows = value;
                if (old != value)
                {
                    if (!IsQuantityPercentReadOnly)
                    {
                        RecalculateNumberOfRows();
                    }
                }
                OnPropertyChanged("PercentOfRows");
            }
        }

        public bool IsSelectedGenerator { get; protected set; }
        public bool IsPreviewing { get; set; }
        public abstract SharedComponents.WpfEntities.ColumnWpfEntity Column { get; }
        public abstract int GetNumberOfUniqueValues();
        public abstract List<string> GenerateValues(int numberOfRows);
        public abstract SharedComponents.WpfEntities.AverageRecordSizeWpfEntity GetAverageRecordSizeInBytes();
        public virtual string Description => string.Empty;
        public bool IsLastGenerator
        {
            get => _IsLastGenerator;
            set
            {
                _IsLastGenerator = value;
                // Also raises a NumberOfRows change so that bindings and validation on the row
                // count are re-evaluated when the last-generator status changes.
                OnPropertyChanged("NumberOfRows");
                OnPropertyChanged("IsLastGenerator");
            }
        }
        public bool IsFirstGenerator
        {
            get => _IsFirstGenerator;
            set
            {
                _IsFirstGenerator = value;
                OnPropertyChanged("IsFirstGenerator");
            }
        }

        /// <summary>
        /// Nothing in this class assigns it, so it stays null until a caller sets it.
        /// </summary>
        public Random Rand { get; set; }
        #endregion
        #region Private fields/properties

        private bool _IsLastGenerator = false;
        private bool _IsFirstGenerator = false;
        private bool _IsQuantityNumberReadOnly = false;
        private bool _IsQuantityPercentReadOnly = false;
        private int? _NumberOfRows = null;  // Cannot use '= 0;' which would be the default value because for the Validation of the control we need to know when the value was set or not.
        private int? _PercentOfRows = null;
        #endregion

        #region Constructor
        public BaseColumnGeneratorViewModel()
        {
        }
        #endregion

        public virtual List<string> GetErrorMessages()
        {
            return new List<string>();
        }

        public virtual List<string> GetWarningMessages()
        {
            return new List<string>();
        }

        public virtual void RemoveSelectedGenerator()
        {
            IsSelectedGenerator = false;
        }

        public virtual void AddedToSelectedGenerators()
        {
            IsSelectedGenerator = true;
        }

        public virtual void ManageRegionsVisibility()
        {
        }

        /// <summary>
        /// The base initialization only refreshes region visibility, so overrides should call base
        /// to keep that step.
        /// </summary>
        public virtual void InitializeGenerator(TableWpfEntity table, DataGeneratorWpfEntity dataGeneratorData)
        {
            ManageRegionsVisibility();
        }

        public virtual void ClearGeneratedData()
        {
        }

        public abstract void SetConfiguration(BaseGeneratorEntity entity);

        public abstract BaseGeneratorEntity GetConfiguration();

        /// <summary>
        /// Raising both notifications makes bound controls query the indexer again, so quantity
        /// errors refresh, for example after a read-only flag changes.
        /// </summary>
        public void ValidateQuantityPropertyChange()
        {
            OnPropertyChanged(nameof(NumberOfRows));
            OnPropertyChanged(nameof(PercentOfRows));
        }

        protected GeneratorTemplate GetTemplateDetails(string description)
        {
            return new GeneratorTemplate(this, GeneratorName, description);
        }

        /// <summary>
        /// Returns the size unchanged when Settings.ZipScript is off; otherwise scales it by the
        /// compression ratio, so 200 becomes 144.
        /// </summary>
        protected virtual double CalculateAverageRecordSizeIncludingZipOption(double size)
        {
            if (!Settings.ZipScript)
            {
                return size;
            }
            size *= DEFAULT_ZIP_COMPRESSION_RATIO;
            return size;
        }

        protected void SourceChanged()
        {
            // Goes through the main window's singleton instance, so a source change updates the
            // insert view's missing-table list.
            MainWindowViewModel.Instance.InsertVM.GetMissingTables();
        }

        /// <summary>
        /// Empty here; the generic subclass forwards this to the parent's generator manager.
        /// </summary>
        protected virtual void RecalculateNumberOfRows()
        {
        }

        #region Validations

        public override string this[string columnName]
        {
            get
            {
                #region Quantity Validations
                // The editable flag is passed as Check's condition. NumberOfRows must be an
                // integer of at least 1 with no upper bound, and PercentOfRows an integer from 1
                // to 100.
                if (columnName == "NumberOfRows")
                    return Check(columnName, IsQuantityNumberReadOnly == false).Int(1, null);

                if (columnName == "PercentOfRows")
                    return Check(columnName, IsQuantityPercentReadOnly == false).Int(1, 100);
                #endregion

                // Any other property falls through to the base view model's validation.
                return base[columnName];
            }
        }
        #endregion
    }
}
