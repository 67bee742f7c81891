/*
 * Provides the base for custom generators. The non-generic class implements ICustomGenerator with
 * defaults: it listens for no tables, takes its outputs from the selected output columns, allows
 * unlimited unique values, gives no warnings, and gathers validation errors from itself and from
 * each output-column view model. Subclasses must supply FillRowData, the name, the description and
 * the configuration round-trip. The generic subclass holds a typed Data object created with new
 * T() and persists it as JSON: GetConfiguration serializes whatever GetConfigurationEntity
 * returns, and SetConfiguration replaces Data with the deserialized object.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using SharedComponents.Common.Helpers;
using SharedComponents.DataContainers.Common;
using SharedComponents.Interfaces;
using SharedComponents.WpfEntities;
using SharedComponents.WpfEntities.Base;
using DataGenerator.ViewModel.Common;
using DataGenerator.ViewModel.StartUp;

namespace DataGenerator.ViewModel.Generators.Base
{
    /// <summary>
    /// The class and new() constraints let the constructor build an empty Data and let JsonConvert
    /// create instances of T when reading a configuration back.
    /// </summary>
    public abstract class BaseCustomGeneratorViewModel<T> : BaseCustomGeneratorViewModel
            where T : class, new()
    {
        public T Data { get; private set; }

        public BaseCustomGeneratorViewModel()
            : base()
        {
            Data = new T();
        }

        /// <summary>
        /// Overrides may return an object other than Data for saving. SetConfiguration still
        /// deserializes into T, so whatever is returned must produce JSON that T can read.
        /// </summary>
        protected virtual T GetConfigurationEntity()
        {
            return Data;
        }

        public override string GetConfiguration()
        {
            return JsonConvert.SerializeObject(GetConfigurationEntity());
        }
        
        public override void SetConfiguration(string data)
        {
            // Data is replaced, not filled in place, so references to the previous Data instance
            // held elsewhere keep the old values. JSON text of "null" leaves Data null.
            Data = JsonConvert.DeserializeObject<T>(data);
        }
    }

    public abstract class BaseCustomGeneratorViewModel : BaseViewModel, ICustomGenerator
    {
        /// <summary>
        /// Each entry's SelectedColumn becomes an output in GetOutputsFromSelectColumnVM, and each
        /// entry is validated in GetErrorMessages.
        /// </summary>
        public List<SelectColumnViewModel> SelectOutputColumnsVMs { get; set; }
            = new List<SelectColumnViewModel>();

        public abstract string GeneratorName { get; }
        public abstract string Description { get; }

        public TableWpfEntity Table { get; set; }

        /// <summary>
        /// Returning null means this generator depends on no other table.
        /// </summary>
        public virtual List<TableWpfEntity> ListenFor
        {
            get
            {
                return null;
            }
        }

        public virtual List<ColumnWpfEntity> Outputs
        {
            get
            {
                return GetOutputsFromSelectColumnVM();
            }
        }

        public bool IsPreviewing { get; set; }

        /// <summary>
        /// Random of the generated values, seeded by the generator's detail (CustomGeneratorDetailViewModel.InitializeSeeds)
        /// </summary>
        public Random Rand { get; set; } = CommonHelper.SharedRandom;

        protected BaseCustomGeneratorViewModel() { }

        public abstract void FillRowData(RowEntity row);

        public virtual void ClearGeneratedData() { }

        public List<ValueEntity> GenerateUpdateDataDependantOnOtherTables(List<ValueEntity> primaryKeysValues)
        {
            throw new NotImplementedException();
        }

        public abstract void SetConfiguration(string data);

        public abstract string GetConfiguration();

        public virtual AverageRecordSizeWpfEntity GetAverageRecordSizeInBytes()
        {
            return null;
        }

        /// <summary>
        /// Errors from this view model come first, followed by those of each output-column view
        /// model in list order. A null list skips the second part.
        /// </summary>
        public virtual List<string> GetErrorMessages()
        {
            List<string> validations = GetValidationsFromObject(this);
            if (SelectOutputColumnsVMs != null)
            {
                foreach (var selectColVM in SelectOutputColumnsVMs)
                {
                    var selColValidations = GetValidationsFromObject(selectColVM);
                    validations.AddRange(selColValidations);
                }
            }

            return validations;
        }

        /// <summary>
        /// int.MaxValue means no limit on distinct values unless a subclass overrides it.
        /// </summary>
        public virtual int GetNumberOfUniqueValues()
        {
            return int.MaxValue;
        }

        public virtual List<string> GetWarningMessages()
        {
            return new List<string>();
        }

        /// <summary>
        /// Only the table is stored here; dataGeneratorData is left for overrides to use.
        /// </summary>
        public virtual void InitializeGenerator(TableWpfEntity table, DataGeneratorWpfEntity dataGeneratorData)
        {
            Table = table;
        }

        /// <summary>
        /// Entries with no selected column are skipped, so the result can be shorter than
        /// SelectOutputColumnsVMs. A null list yields an empty list, not null.
        /// </summary>
        protected List<ColumnWpfEntity> GetOutputsFromSelectColumnVM()
        {
            List<ColumnWpfEntity> outputs = new List<ColumnWpfEntity>();
            if (SelectOutputColumnsVMs == null)
                return outputs;

            foreach (var outputVM in SelectOutputColumnsVMs)
            {
                if (outputVM.SelectedColumn != null)
                {
                    outputs.Add(outputVM.SelectedColumn);
                }
            }

            return outputs;
        }

        /// <summary>
        /// Flattens the object's Validations dictionary: every non-empty error string of every
        /// entry is kept, while null and empty strings are dropped.
        /// </summary>
        private List<string> GetValidationsFromObject(BaseNotifyObject toValidate)
        {
            List<string> validations = new List<string>();
            foreach (var item in toValidate.Validations)
            {
                foreach (var error in item.Value.Errors)
                {
                    if (!string.IsNullOrEmpty(error))
                    {
                        validations.Add(error);
                    }
                }
            }

            return validations;
        }

        public void ListenForTableAddedNewRow(RowEntity row)
        {
            throw new NotImplementedException();
        }
        
        public void ListenForTableGeneratedPrimaryKeys(Dictionary<string, List<string>> pkColumnsWithValues)
        {
            throw new NotImplementedException();
        }

        public void ListenForTableUpdatedValues(List<ValueEntity> primaryKeysValues, List<ValueEntity> updatedValues)
        {
            throw new NotImplementedException();
        }
    }
}
