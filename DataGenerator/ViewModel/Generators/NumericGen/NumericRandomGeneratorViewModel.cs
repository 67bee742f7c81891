/*
 * Random generator for numeric columns, with min, max, precision and scale kept as text on the
 * data entity. The constructor sets precision and scale from the column and derives min and max
 * from them. Later precision or scale changes recompute min and max only when both pass
 * validation, which overwrites any bounds entered before. GenerateValues parses the settings once
 * per batch and builds each value with GenerateNewDouble through the base AddValues. Errors and
 * warnings compare the bounds with the limits that precision and scale imply.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using DataGenerator.ViewModel.Columns;
using DataGenerator.ViewModel.Generators.Base;
using SharedComponents.Common.Helpers;
using DataGenerator.Entities.Generators;
using DataGenerator.Entities;
using DataGenerator.Helpers;
using SharedComponents.Common.Extensions;
using SharedComponents.WpfEntities;
using DataGenerator.Resources.Messages;
using DataGenerator.Resources.Languages;

namespace DataGenerator.ViewModel.Generators.NumericGen
{
    public class NumericRandomGeneratorViewModel : RandomGeneratorViewModel<NumericViewModel, NumericRandomEntity>
    {
        public NumericRandomGeneratorViewModel(NumericViewModel columnDetailContentVM)
            : base(columnDetailContentVM)
        {
            // Defaults come from the column. Min and max are then derived through the unvalidated
            // path, because the validated one returns early while Validations lacks entries for
            // Precision and Scale.
            Data.Precision = ParentVM.GetDefaultPrecision();
            Data.Scale = ParentVM.GetDefaultScale();
            ChangedPrecisionOrScaleWithoutValidation();
        }

        public override GeneratorTemplate TemplateDetails => GetTemplateDetails(Languages.genNumericRandomDescription);

        /// <summary>
        /// Same size estimate as the function generator: the digit count of the precision number.
        /// </summary>
        public override AverageRecordSizeWpfEntity GetAverageRecordSizeInBytes()
        {
            var precision = int.Parse(Data.Precision);
            var length = precision.ToString().Length;
            return CalculateAverageInsertSizeIncludingNullsAndDefaults(length);
        }

        #region Generating values

        /// <summary>
        /// Bounds and settings are parsed once with the current culture; each index then gets its
        /// own value from AddFunc.
        /// </summary>
        public override List<string> GenerateValues(int numberOfRows)
        {
            var result = new List<string>(numberOfRows);

            var min = double.Parse(Data.MinValue);
            var max = double.Parse(Data.MaxValue);
            var scale = int.Parse(Data.Scale);
            var precision = int.Parse(Data.Precision);

            Func<int, ValueWithKey> AddFunc = i =>
            {
                var returnValue = GenerateNewDouble(min, max, precision, scale);
                return new ValueWithKey(returnValue);
            };

            AddValues(result, numberOfRows, AddFunc);

            return result;
        }

        /// <summary>
        /// Counts steps of size 10^-scale between min and max, floored and capped at int.MaxValue.
        /// Example: min 1, max 2, scale 2 gives step 0.01 and 100. A range no wider than one step
        /// returns 0.
        /// </summary>
        public override int GetNumberOfUniqueValues()
        {
            var min = double.Parse(Data.MinValue);
            var max = double.Parse(Data.MaxValue);
            var scale = int.Parse(Data.Scale);

            var minRandDiff = 1 / Math.Pow(10, scale);

            var generatorMinMaxDifference = max - min;
            if (generatorMinMaxDifference <= minRandDiff)
            {
                return 0;
            }

            var result = Math.Floor(generatorMinMaxDifference / minRandDiff);

            return (result > int.MaxValue) ? int.MaxValue : (int)result;
        }
        #endregion

        #region Errors and warnings
        /// <summary>
        /// Adds an error when min or max lies beyond 10^(precision - scale).
        /// </summary>
        public override List<string> GetErrorMessages()
        {
            var errors = base.GetErrorMessages();

            if (IsMinMaxOutsideOfPrecisionScaleBounds())
            {
                errors.Add(string.Format(Messages.ErrorMinMaxOutsidePrecisionScaleBounds, Column.Name));
            }

            return errors;
        }

        /// <summary>
        /// Warns when the min or max text has more decimal places than Data.Scale allows.
        /// </summary>
        public override List<string> GetWarningMessages()
        {
            var warnings = base.GetWarningMessages();

            if (IsScaleNotSufficient())
            {
                warnings.Add(string.Format(Messages.WarningScaleNotSufficient, Column.Name));
            }

            return warnings;
        }

        #endregion

        #region Precision and scale

        /// <summary>
        /// Only Precision and Scale trigger a recompute; edits to MinValue or MaxValue do not.
        /// </summary>
        protected override void DataPropertyChanged(string propertyName)
        {
            if (propertyName == nameof(Data.Precision) || propertyName == nameof(Data.Scale))
            {
                ChangedPrecisionOrScale();
            }
        }

        /// <summary>
        /// Skips the recompute while either value has errors, since the recompute parses both with
        /// int.Parse.
        /// </summary>
        private void ChangedPrecisionOrScale()
        {
            if (!IsPrecisionAndScaleValid())
            {
                return;
            }

            ChangedPrecisionOrScaleWithoutValidation();
        }

        private string GenerateNewDouble(double min, double max, int precision, int scale)
        {
            //var double inRange0To0_99...9(scale times)
            var doubleGeneratedValue = Rand.NextDouble();

            //create if exist number before coma
            var numberOfNumericCharsBeforeComa = Rand.Next(scale);
            // With before in [0, scale-1], after lies in [before+1, precision-1] when precision
            // exceeds before+1; when the two are equal, Random.Next returns before+1.
            var numberOfNumericCharsAfterComa = Rand.Next(numberOfNumericCharsBeforeComa + 1, precision);
            // The divisor is a power of ten of at least 1, so min + (max-min)*draw/divisor stays
            // within [min, max) before rounding. Example: min 0, max 100, precision 5, after 3
            // gives divisor 100; a draw of 0.5 yields 0.5.
            var maxValueForComa = Math.Pow(10, precision - numberOfNumericCharsAfterComa);

            var DiffBetweenMinMax = max - min;

            var newValue = DiffBetweenMinMax * doubleGeneratedValue;
            newValue /= maxValueForComa;

            // Rounds to the requested scale only after adding min, so the offset is included.
            newValue = Math.Round(newValue + min, scale);

            return newValue.ToString();
        }

        /// <summary>
        /// Max is the smaller of the precision/scale limit and the column's max. When the column
        /// has a scale, min is the smallest positive step for Data.Scale using the culture's
        /// separator: scale 3 gives "0.001", and scale 0 gives "0.1". Otherwise min is "1".
        /// </summary>
        private void ChangedPrecisionOrScaleWithoutValidation()
        {
            var precision = int.Parse(Data.Precision);
            var scale = int.Parse(Data.Scale);

            var maxValueStr = GetNumericMaxValue(precision, scale);
            Data.MaxValue = maxValueStr;

            if (Column.Scale > 0)
            {
                var minValueStr = "0" + CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
                for (int i = 1; i < scale; i++)
                {
                    minValueStr += "0";
                }

                minValueStr += "1";
                Data.MinValue = minValueStr;
            }
            else
            {
                Data.MinValue = 1.ToString();
            }
        }

        /// <summary>
        /// Picks the lower limit, e.g. a precision/scale maximum of 999 against a column maximum of
        /// 255.7 gives "255".
        /// </summary>
        private string GetNumericMaxValue(int precision, int scale)
        {
            var maxValueForPrecisionAndScale = CommonHelper.GetMaxIntValueForNumeric(precision, scale);
            var maxValueForLoadedData = Math.Floor(ParentVM.GetMaxValue());

            if (maxValueForPrecisionAndScale > maxValueForLoadedData)
            {
                return maxValueForLoadedData.ToString();
            }

            return maxValueForPrecisionAndScale.ToString();
        }

        /// <summary>
        /// Valid only when Validations has entries for both Precision and Scale and neither has
        /// errors; a missing entry counts as invalid.
        /// </summary>
        private bool IsPrecisionAndScaleValid()
        {
            if (Validations.ContainsKey(nameof(Data.Precision)) && Validations.ContainsKey(nameof(Data.Scale)))
            {
                if (Validations[nameof(Data.Precision)].HasErrors || Validations[nameof(Data.Scale)].HasErrors)
                {
                    return false;
                }

                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Takes the larger decimal count of the min and max text. Example: "0.001" and "5" give 3,
        /// so a scale of 2 produces the warning.
        /// </summary>
        private bool IsScaleNotSufficient()
        {
            var minScale = GetNumberOfDecimalSpaces(Data.MinValue);
            var maxScale = GetNumberOfDecimalSpaces(Data.MaxValue);

            if (maxScale > minScale)
            {
                minScale = maxScale;
            }

            return int.Parse(Data.Scale) < minScale;
        }

        /// <summary>
        /// Treats a comma like a dot and counts the characters after the first separator; a
        /// separator at index 0, as in ".5", counts as no decimals.
        /// </summary>
        private int GetNumberOfDecimalSpaces(string value)
        {
            var indexOfComma = value.Replace(",", ".").IndexOf('.');
            return (indexOfComma > 0) ? value.Length - (indexOfComma + 1) : 0;
        }

        /// <summary>
        /// The limit is symmetric around zero, e.g. precision 5 and scale 2 allow -1000 to 1000, so
        /// a max of 1500 is an error.
        /// </summary>
        private bool IsMinMaxOutsideOfPrecisionScaleBounds()
        {
            var minValueDouble = double.Parse(Data.MinValue);
            var maxValueDouble = double.Parse(Data.MaxValue);

            var scale = int.Parse(Data.Scale);
            var precision = int.Parse(Data.Precision);
            var requestedPrecision = Math.Pow(10, precision - scale);

            if (minValueDouble < -requestedPrecision || maxValueDouble > requestedPrecision)
            {
                return true;
            }

            return false;
        }

        #endregion

        #region ValidationManagement
        /// <summary>
        /// Routes the four numeric settings to checks that depend on each other; other names use
        /// base rules.
        /// </summary>
        public override string this[string columnName] => columnName switch
        {
            nameof(Data.MinValue) => ValidateMinValue(columnName),
            nameof(Data.MaxValue) => ValidateMaxValue(columnName),
            nameof(Data.Scale) => ValidateScale(columnName),
            nameof(Data.Precision) => ValidatePrecision(columnName),

            _ => base[columnName]
        };

        /// <summary>
        /// Raising MaxValue reruns its must-exceed-min check whenever min is revalidated. Both
        /// bounds must be doubles within the column's min and max.
        /// </summary>
        private string ValidateMinValue(string columnName)
        {
            OnPropertyChanged(nameof(Data.MaxValue));
            return Check(columnName).Double(ParentVM.GetMinValue(), ParentVM.GetMaxValue());
        }

        /// <summary>
        /// Max must be a double within the column's range and is compared with MinValue by
        /// BiggerNumber.
        /// </summary>
        private string ValidateMaxValue(string columnName)
        {
            return Check(columnName).Double(ParentVM.GetMinValue(), ParentVM.GetMaxValue()).BiggerNumber(Data.MinValue, nameof(Data.MinValue));
        }

        /// <summary>
        /// Raising Precision reruns its comparison against Scale. Scale must be an integer from 0
        /// to the column's scale.
        /// </summary>
        private string ValidateScale(string columnName)
        {
            OnPropertyChanged(nameof(Data.Precision));
            return Check(columnName).Int(0, Column.Scale);
        }

        /// <summary>
        /// Precision must be an integer from 1 to the column's precision and is compared with Scale
        /// by BiggerNumber.
        /// </summary>
        private string ValidatePrecision(string columnName)
        {
            return Check(columnName).Int(1, Column.Precision).BiggerNumber(Data.Scale, nameof(Data.Scale));
        }
        #endregion
    }
}
