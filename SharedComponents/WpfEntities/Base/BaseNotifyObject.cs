using Newtonsoft.Json;
using SharedComponents.WpfEntities.Validations;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace SharedComponents.WpfEntities.Base
{
    /// <summary>
    /// Base of entities and view models: property change notification and validation (IDataErrorInfo)
    /// </summary>
    public class BaseNotifyObject : INotifyPropertyChanged, IDataErrorInfo
    {
        #region Properties

        /// <summary>
        /// Raised by OnPropertyChanged.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Last validation of each checked property (key = property name)
        /// </summary>
        [JsonIgnore]
        public Dictionary<string, ValidationInfo> Validations { get; } = new Dictionary<string, ValidationInfo>();

        /// <summary>
        /// Set by <see cref="ValidationInfo"/> when a validation shows errors
        /// </summary>
        [JsonIgnore]
        public bool HasErrors { get; set; }

        /// <summary>
        /// Validation of this object's properties done by another object (generator validates its Data)
        /// </summary>
        [JsonIgnore]
        public Func<string, string> ValidationFunctionHandler { get; set; }

        /// <summary>
        /// True while <see cref="ValidationFunctionHandler"/> validates this object
        /// </summary>
        [JsonIgnore]
        public bool IsValidating { get; set; }

        /// <summary>
        /// Always null: errors are reported per property only, through the indexer.
        /// </summary>
        string IDataErrorInfo.Error => null;

        /// <summary>
        /// Validation error of the property (IDataErrorInfo), null or empty when valid
        /// </summary>
        public virtual string this[string columnName]
        {
            get
            {
                // Without a handler every property counts as valid.
                if (ValidationFunctionHandler == null)
                {
                    return null;
                }

                // IsValidating stays true while the handler runs and goes back to false in
                // finally, even when the handler throws.
                IsValidating = true;
                try
                {
                    return ValidationFunctionHandler(columnName);
                }
                finally
                {
                    IsValidating = false;
                }
            }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Starts validation of the property; condition false turns it off
        /// </summary>
        public virtual ValidationInfo Check(string propName, bool condition = true)
        {
            return Check(propName, condition, this);
        }

        /// <summary>
        /// Starts validation of the property of objectToValidate and keeps it in <see cref="Validations"/>
        /// </summary>
        public ValidationInfo Check(string propName, bool condition, BaseNotifyObject objectToValidate)
        {
            // Reads the property value now and replaces any earlier validation of the same
            // property.
            var validation = new ValidationInfo(propName, objectToValidate, condition);
            Validations[propName] = validation;
            return validation;
        }

        public void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // Without an argument the caller's member name is used, so a setter of Name reports
            // "Name".
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion Methods
    }
}
