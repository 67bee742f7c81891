/*
 * Generic generator base that ties a generator to its parent column-detail view model and to a
 * typed entity, TEntity, holding its settings. The Data setter wires the entity's validation
 * callback and PropertyChanged handler, so entity validation is answered by this view model's
 * indexer and entity edits reach DataPropertyChanged. GetConfiguration and SetConfiguration copy
 * the row quantities between the view model and the entity for saving and loading.
 */
using DataGenerator.Entities.Generators;
using DataGenerator.ViewModel.Details;
using DataGenerator.ViewModel.StartUp;
using SharedComponents.WpfEntities;
using SharedComponents.WpfEntities.Validations;
using System.ComponentModel;

namespace DataGenerator.ViewModel.Generators.Base
{
    public abstract class BaseColumnGeneratorViewModel<ParentVMType, TEntity> :
        BaseColumnGeneratorViewModel
        where ParentVMType : ColumnDetailViewModel
        where TEntity : BaseGeneratorEntity, new()
    {
        #region Private fields
        private TEntity _Data;
        #endregion

        #region Public fields/properties

        /// <summary>
        /// The data and properties of the currently selected generator.
        /// </summary>
        public TEntity Data
        {
            get => _Data;
            private set
            {
                // When Data is cleared to null, the previous entity's callback and handler are
                // removed so it no longer calls into this view model.
                if (value == null && Data != null)
                {
                    Data.ValidationFunctionHandler = null;
                    Data.PropertyChanged -= Data_PropertyChanged;
                }
                _Data = value;
                if (value != null)
                {
                    // Register the validation callback function in the Entity.
                    Data.ValidationFunctionHandler = ValidateDataProperty;
                    // Routes every property change on the entity to the DataPropertyChanged hook.
                    Data.PropertyChanged += Data_PropertyChanged;
                }
                OnPropertyChanged("Data");
            }
        }

        /// <summary>
        /// The column always comes from the parent view model.
        /// </summary>
        public override ColumnWpfEntity Column => ParentVM.Column;

        public ParentVMType ParentVM { get; private set; }
        #endregion

        #region Constructor
        public BaseColumnGeneratorViewModel(ParentVMType columnDetailContentVM)
        {
            // A fresh entity is created first so that Data is never null once construction
            // finishes.
            Data = new TEntity();
            ParentVM = columnDetailContentVM;
        }
        #endregion

        public override BaseGeneratorEntity GetConfiguration()
        {
            // Records the runtime type's full name so the saved configuration identifies which
            // generator class produced it.
            Data.GeneratorType = this.GetType().FullName;
            Data.NumberOfRows = NumberOfRows;
            Data.PercentOfRows = PercentOfRows;
            return Data;
        }

        public override void SetConfiguration(BaseGeneratorEntity entity)
        {
            // Assigning through Data rewires the handlers. The quantities are then copied through
            // their setters, which can trigger RecalculateNumberOfRows.
            Data = entity as TEntity;
            NumberOfRows = Data.NumberOfRows;
            PercentOfRows = Data.PercentOfRows;
        }

        public override ValidationInfo Check(string propName, bool condition = true)
        {
            // While the entity is validating, the entity is passed to the base Check as the object
            // under validation; otherwise this view model is passed.
            if (Data?.IsValidating == true)
            {
                return base.Check(propName, condition, Data);
            }
            else
            {
                return base.Check(propName, condition, this);
            }
        }


        /// <summary>
        /// Returns the value to validate for the given property.
        /// </summary>
        /// <param name="propertyName">The property name to determine what data to return for validation.</param>
        /// <returns>The value of the requested property.</returns>
        protected virtual string ValidateDataProperty(string propertyName) => this[propertyName];

        protected override void RecalculateNumberOfRows()
        {
            // Recalculation is delegated to the parent's generator manager and is skipped when
            // that manager is null.
            ParentVM.GeneratorManager?.RecalculateNumberOfRows();
        }

        /// <summary>
        /// Empty hook that subclasses override to react to entity property changes.
        /// </summary>
        protected virtual void DataPropertyChanged(string propertyName)
        {
        }

        private void Data_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            DataPropertyChanged(e.PropertyName);
        }
    }
}
