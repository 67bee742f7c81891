/*
 * Validates one property of a BaseNotifyObject through chained rule methods. The constructor reads
 * the property's value once by reflection, and each rule checks that snapshot. Error keeps only
 * the first message. Converting to string formats the messages and updates the owner's HasErrors,
 * so the rules must run before the conversion.
 */
using DataGenerator.Resources.Messages;
using SharedComponents.WpfEntities.Base;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace SharedComponents.WpfEntities.Validations
{
    public class ValidationInfo
    {
        #region Fields

        private string propName;
        private BaseNotifyObject notifyObject;
        private object propValue;
        private bool condition;

        #endregion Fields

        #region Properties

        public List<string> Errors { get; private set; }
        public bool HasErrors => Errors.Count > 0;

        #endregion Properties

        #region Constructors

        public ValidationInfo(string propName, BaseNotifyObject notifyObject, bool condition)
        {
            Errors = new List<string>();
            this.propName = propName;
            this.notifyObject = notifyObject;
            this.condition = condition;
            // GetProperty returns null for an unknown name, so a misspelled propName throws here.
            // Later edits to the property are not seen by this instance.
            propValue = notifyObject.GetType().GetProperty(propName).GetValue(notifyObject);
        }

        #endregion Constructors

        #region Operators

        /// <summary>
        /// A null instance converts to null instead of throwing, so it can be used wherever a
        /// string error message is expected.
        /// </summary>
        public static implicit operator string(ValidationInfo validationInfo)
        {
            if (validationInfo == null)
                return null;

            return validationInfo.ToString();
        }

        #endregion Operators

        #region Methods

        public override string ToString()
        {
            string errorsList = string.Empty;

            if (condition)
            {
                // Each error gets a "- " prefix, and newlines go only between entries. Because
                // Error adds at most one message, the usual output is a single line such as "- A".
                for (int i = 0; i < Errors.Count; i++)
                {
                    errorsList += $"- {Errors[i]}";

                    if (i < Errors.Count - 1)
                    {
                        errorsList += Environment.NewLine;
                    }
                }
            }
            else
            {
                //Disable validation for current property
                Errors = new List<string>();
            }

            // Other validations of the owner count through their HasErrors, and this one through
            // its formatted text. A false condition therefore removes this property's
            // contribution.
            notifyObject.HasErrors = notifyObject.Validations.Values.Any(x => x.HasErrors) || !string.IsNullOrEmpty(errorsList);
            return errorsList;
        }

        public ValidationInfo Required()
        {
            if (string.IsNullOrEmpty(propValue?.ToString()))
                Error(Messages.ErrorRequiredField, propName);

            return this;
        }

        /// <summary>
        /// Parses the lower bound from text. When it does not parse, the whole check is skipped,
        /// including the integer format check.
        /// </summary>
        public ValidationInfo Int(string from, int? to = null)
        {
            if (int.TryParse(from, out int res))
                return Int(res, to);

            return this;
        }

        public ValidationInfo GuidValue()
        {

            // A null value or text that is not a GUID fails. A Guid value passes because its
            // ToString parses back.
            if (!Guid.TryParse(propValue?.ToString(), out var res))
                Error(Messages.ErrorInvalidGuid, propName);

            return this;
        }

        /// <summary>
        /// The delegate returns a message for failure, or null or empty for success. It is invoked
        /// even when an earlier rule has already failed.
        /// </summary>
        public ValidationInfo Custom(Func<string> action)
        {
            var validationResult = action.Invoke();
            if (!string.IsNullOrEmpty(validationResult))
                Error(validationResult);

            return this;
        }

        /// <summary>
        /// Parses as long, so text such as "1.5" fails. Bounds are inclusive: from 1 to 10 accepts
        /// 1 and 10 and rejects 0 and 11.
        /// </summary>
        public ValidationInfo Int(long? from = null, long? to = null)
        {
            if (!long.TryParse(propValue?.ToString(), out long res))
            {
                Error(Messages.ErrorInvalidIntNumber, propName);
                return this;
            }

            if (from != null && res < from)
                Error(Messages.ErrorLowerThan, propName, from);

            if (to != null && res > to)
                Error(Messages.ErrorHigherThan, propName, to);

            return this;
        }

        public ValidationInfo ValueOthenThen(object exceptValue)
        {
            // Compares with Equals on the boxed value, so the types must match. A boxed int 0 does
            // not equal a long 0.
            if (propValue.Equals(exceptValue))
                Error(Messages.ErrorValueOtherThen, propName, exceptValue.ToString());

            return this;
        }

        public ValidationInfo Time(TimeSpan? from = null, TimeSpan? to = null)
        {
            // The property must already be a TimeSpan, not text. A null or string value fails as
            // an invalid date value.
            if (!(propValue is TimeSpan time))
            {
                Error(Messages.ErrorInvalidDateValue, propName);
                return this;
            }

            if (from != null && time < from)
                Error(Messages.ErrorLowerThan, propName, from);

            if (to != null && time > to)
                Error(Messages.ErrorHigherThan, propName, to);

            return this;
        }

        public ValidationInfo DateTime(DateTimeOffset? from = null, DateTimeOffset? to = null)
        {
            if (!(propValue is DateTimeOffset dateTime))
            {
                Error(Messages.ErrorInvalidDateValue, propName);
                return this;
            }

            if (from != null && dateTime < from)
                Error(Messages.ErrorLowerThan, propName, from);

            if (to != null && dateTime > to)
                Error(Messages.ErrorHigherThan, propName, to);

            return this;
        }

        public ValidationInfo Numeric(int precision, int scale, double? from, double? to)
        {
            var isParsed = decimal.TryParse(propValue?.ToString(), out decimal num);
            if (!isParsed)
            {
                Error(Messages.ErrorInvalidDoubleNumber, propName);
                return this;
            }
            var signedNum = num;
            num = Math.Abs(num);

            //999.99m 
            //precision = 5, scale = 2

            int precisionMinusScale = precision - scale;

            var integerPart = Math.Floor(num); //999.00m
            // With precision 5 and scale 2, 999.99 has integer part "999", 3 digits, and passes.
            // 1000.5 has "1000", 4 digits, and fails.
            if (integerPart.ToString().Length > precisionMinusScale)
                Error(Messages.ErrorInvalidNumericNumber, propName, precision, scale);

            var decimalPart = num - integerPart; //0.99m
            var decimalPartLen = scale + 2; //0.xx

            // The fraction prints as "0" plus a separator plus its digits, hence scale + 2. With
            // scale 2, 0.99 is 4 characters and passes, and 0.999 is 5 characters and fails.
            if (decimalPart.ToString().Length > decimalPartLen)
                Error(Messages.ErrorInvalidNumericNumber, propName, precision, scale);

            if (from != null && (double)signedNum < from)
                Error(Messages.ErrorLowerThan, propName, from);

            if (to != null && (double)signedNum > to)
                Error(Messages.ErrorHigherThan, propName, to);

            return this;
        }

        public ValidationInfo Double(double? from = null, double? to = null)
        {
            if (!double.TryParse(propValue?.ToString(), out double res))
            {
                Error(Messages.ErrorInvalidDoubleNumber, propName);
                return this;
            }

            if (from != null && res < from)
                Error(Messages.ErrorLowerThan, propName, from);

            if (to != null && res > to)
                Error(Messages.ErrorHigherThan, propName, to);

            return this;
        }

        public ValidationInfo Path()
        {
            var path = propValue?.ToString();
            // Only an existing file passes. File.Exists returns false for a directory, null or an
            // empty value.
            if (File.Exists(path) == false)
                Error(Messages.ErrorInvalidPath, propName, path);

            return this;
        }

        public ValidationInfo Binary()
        {
            var prop = propValue?.ToString();
            // Hex needs the 0x prefix and upper-case digits, so "0x1F" passes and "0x1f" fails.
            // Otherwise only 0 and 1 are allowed, as in "0101".
            var hex = new Regex("^0x[0-9A-F]+$");
            var bin = new Regex("^[0-1]+$");
            if (string.IsNullOrEmpty(prop) || !(bin.IsMatch(prop) || hex.IsMatch(prop)))
                Error(Messages.ErrorInvalidBinary, propName);

            return this;
        }

        /// <summary>
        /// Accepts exactly one character, '0' or '1'. A bool value prints as "True" or "False", so
        /// it fails.
        /// </summary>
        public object Bool()
        {
            var boolVal = propValue?.ToString();
            if (boolVal?.Length != 1 || (boolVal[0] != '0' && boolVal[0] != '1'))
                Error(Messages.ErrorInvalidBool, propName);

            return this;
        }

        public ValidationInfo Length(int minLength, int? maxLength = null)
        {
            // A null value skips both checks, because lifted comparisons with a null length are
            // false. So minLength 3 rejects "ab" but lets null pass.
            if (maxLength != null && propValue?.ToString().Length > maxLength)
                Error(Messages.ErrorInvalidStringLengthMax, propName, maxLength);

            if (propValue?.ToString().Length < minLength)
                Error(Messages.ErrorInvalidStringLengthMin, propName, minLength);

            return this;
        }

        private void Error(string message, params object[] parameters)
        {
            // Only the first failure is kept. In Required().Length(3) on an empty value, the
            // required message wins and later rules add nothing.
            if (Errors.Count > 0)
                return;

            Errors.Add(string.Format(message, parameters));
        }

        public ValidationInfo BiggerTime(TimeSpan? timeFrom, string fromPropertyName)
        {
            // A null bound skips the check. A current value that is null or not a TimeSpan also
            // passes, because comparing with null is false.
            if (timeFrom == null)
                return this;

            var current = propValue as TimeSpan?;
            if (current < timeFrom)
                Error(Messages.ErrorInvalidBiggerCompare, propName, fromPropertyName, current, timeFrom);

            return this;
        }

        public ValidationInfo BiggerDate(DateTimeOffset? dateFrom, string fromPropertyName)
        {
            if (dateFrom == null)
                return this;

            var current = propValue as DateTimeOffset?;
            if (current < dateFrom)
                Error(Messages.ErrorInvalidBiggerCompare, propName, fromPropertyName, current, dateFrom);

            return this;
        }

        public ValidationInfo BiggerDate(string from, string fromPropertyName)
        {
            // Both sides are parsed from text. A bound or value that does not parse skips the
            // check instead of failing.
            if (DateTimeOffset.TryParse(from, out DateTimeOffset dateFrom))
            {
                if (DateTimeOffset.TryParse(propValue?.ToString(), out DateTimeOffset current) && current < dateFrom)
                    Error(Messages.ErrorInvalidBiggerCompare, propName, fromPropertyName, current, dateFrom);
            }

            return this;
        }

        public ValidationInfo BiggerNumber(string from, string fromPropertyName)
        {
            if (double.TryParse(from, out double dFrom))
                BiggerNumber(dFrom, fromPropertyName);

            return this;
        }

        public ValidationInfo BiggerNumber(double from, string fromPropertyName)
        {
            // An equal value passes, and only a value strictly below the bound fails. Text that is
            // not a number passes.
            if (double.TryParse(propValue?.ToString(), out double current) && current < from)
                Error(Messages.ErrorInvalidBiggerCompare, propName, fromPropertyName, current, from);

            return this;
        }

        #endregion Methods
    }
}
