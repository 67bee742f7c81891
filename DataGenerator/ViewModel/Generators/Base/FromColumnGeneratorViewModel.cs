/*
 * Generates column values by picking at random from a pool of source values (Duplicates), which a
 * data manager fills from a column of an existing table or from generated data. Data.Source
 * decides which manager is created, ExistingDataManager or GeneratedDataManager, and which
 * quantity limits apply. Changes to Data properties arrive in DataPropertyChanged, which reloads
 * the column list, replaces the manager or reloads the pool. Methods that read Duplicates first
 * wait on the manager's ReloadingDataTask so they see a finished load. ConfigureThenReload
 * suppresses reloads while several Data properties are set, then reloads once.
 */
using DataGenerator.Entities;
using DataGenerator.Entities.Generators;
using DataGenerator.Helpers;
using DataGenerator.Views.Generators.Base;
using SharedComponents.Common.Enums;
using SharedComponents.WpfEntities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using DataGenerator.Resources.Languages;
using DataGenerator.ViewModel.Details;
using DataGenerator.ViewModel.StartUp;

namespace DataGenerator.ViewModel.Generators.Base
{
    public abstract class FromColumnGeneratorViewModel<ParentVMType> : NullAndDefaultGeneratorViewModel<ParentVMType, FromColumnEntity>, IFromColumnGeneratorViewModel
            where ParentVMType : ColumnDetailViewModel
    {
        /// <summary>
        /// Limits per source, applied by SetQuantityRestrictions. A database source defaults to 100
        /// values and allows up to 1000. A generated source defaults to 1000 and allows up to
        /// 10000.
        /// </summary>
        private const int MAX_DUPLICATES_FROM_DATABASE = 1000;
        private const int MAX_DUPLICATES_FROM_GENERATOR = 10000;
        private const int DEFAULT_DUPLICATES_FROM_DATABASE = 100;
        private const int DEFAULT_DUPLICATES_FROM_GENERATOR = 1000;
        private int _MaxNumberOfDuplicates;
        private int _DefaultNumberOfDuplicates;
        private List<ColumnWpfEntity> _TableColumns;
        private string _CountLabel;

        public IFromColumnManager DataManager { get; private set; }

        public abstract List<ColumnDataType> ValidMatchingTypes { get; }

        public int MaxNumberOfDuplicates
        {
            get { return _MaxNumberOfDuplicates; }
            set
            {
                _MaxNumberOfDuplicates = value;
                OnPropertyChanged("MaxNumberOfDuplicates");
            }
        }

        public int DefaultNumberOfDuplicates
        {
            get { return _DefaultNumberOfDuplicates; }
            set
            {
                _DefaultNumberOfDuplicates = value;
                OnPropertyChanged("DefaultNumberOfDuplicates");
            }
        }

        public List<ColumnWpfEntity> TableColumns
        {
            get
            {
                return _TableColumns;
            }
            set
            {
                _TableColumns = value;
                OnPropertyChanged("TableColumns");
            }
        }

        /// <summary>
        /// Tables offered for selection, filled once in the constructor from the current database.
        /// </summary>
        public List<TableWpfEntity> TableItems { get; protected set; }
        public List<DataSource> SourceItems
        {
            // Only DATABASE is offered for selection, although DataSourceChanged also handles
            // GENERATED.
            get { return new List<DataSource> { DataSource.DATABASE }; }
        }

        public string CountLabel
        {
            get { return _CountLabel; }
            set
            {
                _CountLabel = value;
                OnPropertyChanged("CountLabel");
            }
        }

        public override string GeneratorName
        {
            get { return Languages.genFromColumn; }
        }

        public override GeneratorTemplate TemplateDetails
        {
            get { return GetTemplateDetails(Languages.genFromColumnDescription); }
        }

        /// <summary>
        /// Pool loaded by DataManager. Values may repeat, and since GenerateNewValue picks a
        /// uniform index, a repeated value is picked proportionally more often.
        /// </summary>
        public List<string> Duplicates { get; set; } 

        public FromColumnGeneratorViewModel(ParentVMType columnDetailContentVM)
            : base(columnDetailContentVM)
        {
            TableColumns = new List<ColumnWpfEntity>();
            Duplicates = new List<string>(DefaultNumberOfDuplicates);
            TableItems = LoadTableItems();
            // DISTINCT is the initial selector. A "Selector" change reaching DataPropertyChanged
            // here does nothing yet, because ReloadData returns early while DataManager is null.
            Data.Selector = SelectorType.DISTINCT;
        }

        /// <summary>
        /// Rebinds the deserialized table and column to the live instances of the current database,
        /// matched by full name and by column name. This matters because reference comparisons in
        /// IsColumnPointingToOldTable and GetValidColumns need the same objects. If no match is
        /// found, the deserialized objects are kept as they are.
        /// </summary>
        public override void SetConfiguration(BaseGeneratorEntity entity)
        {
            FromColumnEntity entityData = entity as FromColumnEntity;
            if (entityData != null)
            {
                var databaseObject = MainWindowViewModel.Instance.InsertVM.Database;
                if (entityData.Table != null && databaseObject.Tables.ContainsKey(entityData.Table.FullName))
                {
                    entityData.Table = databaseObject.Tables[entityData.Table.FullName];

                    if (entityData.Column != null && entityData.Table.Columns.ContainsKey(entityData.Column.Name))
                    {
                        entityData.Column = entityData.Table.Columns[entityData.Column.Name];
                    }
                }
            }
            base.SetConfiguration(entity);
        }

        public override void InitializeGenerator(TableWpfEntity table, DataGeneratorWpfEntity dataGeneratorData)
        {
            base.InitializeGenerator(table, dataGeneratorData);
            // A false InitializationParameter skips the default configuration, while null or true
            // applies it. A non-bool value makes the cast throw.
            if (dataGeneratorData.InitializationParameter != null &&
                !(bool)dataGeneratorData.InitializationParameter)
                return;

            SetDefaultConfiguration();
        }

        public override UserControl GetView()
        {
            return new FromColumnGeneratorView();
        }

        /// <summary>
        /// Counts distinct pool values without regard to case, after any pending reload finishes.
        /// For example, "a", "A", "b" gives 2.
        /// </summary>
        public override int GetNumberOfUniqueValues()
        {
            DataManager.ReloadingDataTask?.Wait();
            HashSet<string> uniqueSet = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var duplicatedValue in Duplicates)
            {
                if (!uniqueSet.Contains(duplicatedValue))
                {
                    uniqueSet.Add(duplicatedValue);
                }
            }

            return uniqueSet.Count;
        }

        public override AverageRecordSizeWpfEntity GetAverageRecordSizeInBytes()
        {
            DataManager.ReloadingDataTask?.Wait();
            // Integer division of the total character count by the number of values, with null
            // entries counting as length 0 and an empty pool giving 0. For example, "ab" and
            // "abcd" give 6 / 2 = 3.
            long averageValueLength = Duplicates.Count == 0 ? 0 : Duplicates.Sum(x => x?.Length ?? 0) / Duplicates.Count;

            return CalculateAverageInsertSizeIncludingNullsAndDefaults(averageValueLength);
        }

        public override List<string> GenerateValues(int numberOfRows)
        {
            DataManager.ReloadingDataTask?.Wait();
            // With an empty pool no rows are produced, whatever numberOfRows is.
            if (Duplicates.Count == 0)
            {
                return new List<string>();
            }

            List<string> values = new List<string>(numberOfRows);
            // ToList gives the lambda its own copy of the pool, so replacing or changing
            // Duplicates during AddValues does not affect the picks.
            List<string> duplicates = Duplicates.ToList();
            var generateFunc = new System.Func<int, ValueWithKey>(
                i => {
                    return new ValueWithKey(GenerateNewValue(duplicates));
                });
            
            AddValues(values, numberOfRows, generateFunc);
            return values;
        }

        /// <summary>
        /// Without a manager, the generator is configured to duplicate its own column's data.
        /// Setting Source to DATABASE inside that configuration is what creates the DataManager
        /// that the last call uses.
        /// </summary>
        public override void AddedToSelectedGenerators()
        {
            if (DataManager == null)
            {
                ConfigureForDataDuplication();
            }

            base.AddedToSelectedGenerators();
            DataManager.AddedToSelectedGenerators();
        }

        public override void RemoveSelectedGenerator()
        {
            base.RemoveSelectedGenerator();
            DataManager.RemoveSelectedGenerator();
        }

        public override List<string> GetErrorMessages()
        {
            List<string> result = base.GetErrorMessages();
            result.AddRange(DataManager.GetErrorMessages());

            return result;
        }

        public override List<string> GetWarningMessages()
        {
            List<string> result = base.GetWarningMessages();
            result.AddRange(DataManager.GetWarningMessages());

            return result;
        }

        public virtual void ConfigureForDataDuplication()
        {
            ConfigureThenReload(InternalConfigureForDataDuplication);
        }

        /// <summary>
        /// Points the generator at its own column and table with the database source and default
        /// count. The flag is set again after Source because that change can dispose the manager
        /// that ConfigureThenReload flagged and create a new one without the flag.
        /// </summary>
        protected void InternalConfigureForDataDuplication()
        {
            Data.Source = DataSource.DATABASE;
            DataManager.ChangeValueWithoutReload = true;
            Data.NumberOfDuplicates = DefaultNumberOfDuplicates;
            Data.Table = Column.Table;
            Data.Column = Column;
        }

        /// <summary>
        /// Order matters: suppress reloads, apply all settings, re-enable reloads, reload once with
        /// the final NumberOfDuplicates, then refresh the count label. Only the first step allows a
        /// null manager; the configuration must leave DataManager set.
        /// </summary>
        protected void ConfigureThenReload(System.Action configurationActions)
        {
            if (DataManager != null)
            {
                DataManager.ChangeValueWithoutReload = true;
            }

            configurationActions.Invoke();

            DataManager.ChangeValueWithoutReload = false;
            ReloadData();
            DataManager.UpdateCountLabel();
        }

        protected virtual List<TableWpfEntity> LoadTableItems()
        {
            return new List<TableWpfEntity>(
                   ParentVM.InsertVM.Database.Tables.Values);
        }

        /// <summary>
        /// Uniform pick over the whole list. An empty list would fail on indexing, which
        /// GenerateValues prevents by returning early.
        /// </summary>
        protected string GenerateNewValue(List<string> values)
        {
            var indexSelected = Rand.Next(0, values.Count);
            return values[indexSelected];
        }

        protected void ReloadData()
        {
            if (DataManager == null)
            {
                return;
            }

            DataManager.ReloadData(Data.NumberOfDuplicates);
        }

        /// <summary>
        /// Table is handled independently of the Column/Source pair. Selector triggers a full
        /// reload, while NumberOfDuplicates only notifies the manager.
        /// </summary>
        protected override void DataPropertyChanged(string propertyName)
        {
            if (propertyName == "Table")
            {
                ReloadTableColumns();
            }

            if (propertyName == "Column")
            {
                SelectedColumnChanged();
            }
            else if (propertyName == "Source")
            {
                DataSourceChanged();
            }

            if (propertyName == "Selector")
            {
                ReloadData();
            }
            else if (propertyName == "NumberOfDuplicates")
            {
                DataManager?.NumberOfDuplicatesChanged();
            }
        }

        protected virtual void SelectedColumnChanged()
        {
            ReloadData();
        }

        /// <summary>
        /// Reapplies the default count after configuring, which reaches the manager through
        /// DataPropertyChanged as a NumberOfDuplicates change rather than a full reload.
        /// </summary>
        protected virtual void SetDefaultConfiguration()
        {
            ConfigureForDataDuplication();
            Data.NumberOfDuplicates = DefaultNumberOfDuplicates;
        }

        /// <summary>
        /// Disposes the old manager, mirrors the source into the view model's Source, applies the
        /// limits, then creates the manager that matches the source.
        /// </summary>
        protected void DataSourceChanged()
        {
            DataManager?.Dispose();
            if (Data.Source != null)
            {
                Source = Data.Source;
                SetQuantityRestrictions();

                if (Data.Source == DataSource.DATABASE)
                {
                    DataManager = new ExistingDataManager<ParentVMType>(this);
                }
                else if (Data.Source == DataSource.GENERATED)
                {
                    DataManager = new GeneratedDataManager<ParentVMType>(this);
                }
            }
        }

        protected virtual void SetQuantityRestrictions()
        {
            if (Data.Source == DataSource.DATABASE)
            {
                DefaultNumberOfDuplicates = DEFAULT_DUPLICATES_FROM_DATABASE;
                MaxNumberOfDuplicates = MAX_DUPLICATES_FROM_DATABASE;
            }
            else if (Data.Source == DataSource.GENERATED)
            {
                DefaultNumberOfDuplicates = DEFAULT_DUPLICATES_FROM_GENERATOR;
                MaxNumberOfDuplicates = MAX_DUPLICATES_FROM_GENERATOR;
            }
        }

        /// <summary>
        /// Clearing Table also clears Column and empties the list. A Column that belongs to a
        /// different table is cleared so the selection stays consistent with the table.
        /// </summary>
        protected virtual void ReloadTableColumns()
        {
            if (Data.Table == null)
            {
                Data.Column = null;
                TableColumns = new List<ColumnWpfEntity>();
                return;
            }

            if (IsColumnPointingToOldTable())
            {
                Data.Column = null;
            }

            DataManager.UpdateCountLabel();
            TableColumns = GetValidColumns();
        }

        private bool IsColumnPointingToOldTable()
        {
            return Data.Column != null && Data.Table != Data.Column.Table;
        }

        private List<ColumnWpfEntity> GetValidColumns()
        {
            List<ColumnWpfEntity> validColumns = new List<ColumnWpfEntity>();
            foreach (var col in Data.Table.Columns.Values)
            {
                if (col == Column)
                {
                    validColumns.Add(col);
                }
                else if (!col.IsAutoGenerated && !col.IsNotSupported && 
                         ValidMatchingTypes.Contains(col.Type))
                {
                    validColumns.Add(col);
                }
            }

            return validColumns;
        }

        /// <summary>
        /// Validating Table also raises a change for Column, so Column's check, which applies only
        /// once a table is set, is re-evaluated.
        /// </summary>
        public override string this[string columnName]
        {
            get
            {
                if (columnName == "Table")
                {
                    base.OnPropertyChanged("Column");
                    return Check(columnName).Required();
                }
                else if (columnName == "Column")
                {
                    return Check(columnName, Data.Table != null).Required();
                }
                else if (columnName == "Source")
                {
                    return Check(columnName).Required();
                }
                else
                {
                    return base[columnName];
                }
            }
        }
    }
}
