using DataGenerator.Common.Helper;
using SharedComponents.Common.Enums;
using SharedComponents.WpfEntities.Base;
using SharedComponents.WpfEntities.Validations;
using System.Collections.Generic;

namespace DataGenerator.Validators
{
    /// <summary>
    /// Base of process validators: collects the errors found before a process runs
    /// </summary>
    public abstract class BaseProcessValidator
    {
        public MessageManager MessageManager { get; protected set; }

        protected BaseProcessValidator()
        {
            MessageManager = new MessageManager();
        }

        /// <summary>
        /// Validates the process data, true when there are no errors
        /// </summary>
        public abstract bool Validate();

        /// <summary>
        /// Validates and shows the errors (or asks to continue when there are warnings), true when the process can run
        /// </summary>
        public bool ValidateAndShow()
        {
            // Errors stop the process. With no errors, the user's answer to any warnings decides
            // the result.
            if (!Validate())
            {
                MessageManager.ShowErrors();
                return false;
            }

            return MessageManager.ShowConfirmationForWarnings();
        }

        /// <summary>
        /// Adds a formatted error, always returns false
        /// </summary>
        public bool AddError(object objectWithError, string message, params object[] parameters)
        {
            // Returns false so a check can end with return AddError(...).
            MessageManager.Add(objectWithError, message, MessageType.Error, parameters);
            return false;
        }

        /// <summary>
        /// Adds already formatted errors
        /// </summary>
        public void AddErrors(object objectWithError, List<string> errors)
        {
            foreach (string error in errors)
            {
                // Passed as the argument of "{0}", so braces in the text are not read as format
                // placeholders.
                AddError(objectWithError, "{0}", error);
            }
        }

        /// <summary>
        /// Adds the errors of the object's property validations
        /// </summary>
        public void GetValidationErrors(BaseNotifyObject objectToValidate)
        {
            // Every property validation of the object contributes its errors.
            foreach (ValidationInfo validation in objectToValidate.Validations.Values)
            {
                AddErrors(objectToValidate, validation.Errors);
            }
        }
    }
}
