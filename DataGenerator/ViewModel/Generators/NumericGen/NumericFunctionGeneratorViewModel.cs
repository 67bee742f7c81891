/*
 * Function-based generator for numeric columns. It adds precision and scale settings that default
 * from the column and are checked against the column's own limits. GenerateValues parses them and
 * caches the largest integer value before handing off to the base generation. The rounding
 * override reads those cached fields, so they hold meaningful values only after GenerateValues has
 * run. A warning is added when the generator order is random.
 */
using DataGenerator.ViewModel.Columns;
using System;
using System.Collections.Generic;
using DataGenerator.Entities;
using DataGenerator.Entities.Generators;
using DataGenerator.Helpers;
using SharedComponents.WpfEntities;
using DataGenerator.Resources.Messages;
using DataGenerator.Resources.Languages;
using DataGenerator.ViewModel.Generators.Base;
using SharedComponents.Common.Enums;
using SharedComponents.Common.Helpers;

namespace DataGenerator.ViewModel.Generators.NumericGen
{
    public class NumericFunctionGeneratorViewModel : FunctionGeneratorViewModel<NumericViewModel, NumericFunctionEntity>
    {

        public NumericFunctionGeneratorViewModel(NumericViewModel columnDetailVM)
            : base(columnDetailVM)
        {
            // Starting from the column's defaults keeps the initial values inside the ranges the
            // scale and precision checks enforce.
            Data.Precision = ParentVM.GetDefaultPrecision();
            Data.Scale = ParentVM.GetDefaultScale();
        }

        public override GeneratorTemplate TemplateDetails => GetTemplateDetails(Languages.genNumericFunctionDescription);

        #region ValidationManagement

        public override string this[string columnName] => columnName switch
        {
            nameof(Data.Scale) => ValidateScale(columnName),
            nameof(Data.Precision) => ValidatePrecision(columnName),

            _ => base[columnName]
        };

        /// <summary>
        /// Raising Precision makes its comparison against Scale run again whenever scale is
        /// revalidated.
        /// </summary>
        private string ValidateScale(string columnName)
        {
            OnPropertyChanged(nameof(Data.Precision));
            // Scale must be an integer from 0 up to the column's scale.
            return Check(columnName).Int(0, Column.Scale);
        }

        private string ValidatePrecision(string columnName)
        {
            // Precision must be an integer from 1 up to the column's precision and is compared
            // with Scale by BiggerNumber.
            return Check(columnName).Int(1, Column.Precision).BiggerNumber(Data.Scale, nameof(Data.Scale));
        }

       #endregion

        #region Count column char sum

        /// <summary>
        /// Uses the digit count of the precision number itself, e.g. precision 10 gives length 2.
        /// </summary>
        public override AverageRecordSizeWpfEntity GetAverageRecordSizeInBytes()
        {
            var precision = int.Parse(Data.Precision);
            var length = precision.ToString().Length;
            return CalculateAverageInsertSizeIncludingNullsAndDefaults(length);

        }

        #endregion

        /// <summary>
        /// Filled by GenerateValues and read by FormatValueByRounding during the same batch.
        /// </summary>
        private int _precision;
        private long _maxIntValue;

        /// <summary>
        /// Precision and scale are stored as text; int.Parse throws FormatException if they are not
        /// plain integers.
        /// </summary>
        public override List<string> GenerateValues(int numberOfRows)
        {
            _precision = int.Parse(Data.Precision);
            var scale = int.Parse(Data.Scale);
            _maxIntValue = CommonHelper.GetMaxIntValueForNumeric(_precision, scale);

            return base.GenerateValues(numberOfRows);
        }

        /// <summary>
        /// Rounds to Data.Scale decimals, then for the types in IsDecimalType caps at the cached
        /// integer maximum, then clamps to the column's min and max. Example: 3.14159 with scale 2
        /// becomes 3.14, and a column max of 3 turns it into 3.
        /// </summary>
        protected override double FormatValueByRounding(double newValue)
        {
            var minValue = ParentVM.GetMinValue();
            var maxValue = ParentVM.GetMaxValue();

            var roundedValue = Math.Round(newValue, int.Parse(Data.Scale));
            if (IsDecimalType() && roundedValue > _maxIntValue)
            {
                roundedValue = _maxIntValue;
            }

            if (roundedValue > maxValue)
            {
                return maxValue;
            }

            if (roundedValue < minValue)
            {
                return minValue;
            }

            return roundedValue;
        }

        /// <summary>
        /// True only for BigInt, Float, Int and Numeric; other types such as Decimal or Money skip
        /// the integer cap.
        /// </summary>
        private bool IsDecimalType()
        {
            return Column.Type == ColumnDataType.BigInt ||
                   Column.Type == ColumnDataType.Float ||
                   Column.Type == ColumnDataType.Int ||
                   Column.Type == ColumnDataType.Numeric;
        }

        #region Warnings

        /// <summary>
        /// Adds one warning when the manager's order is Random, on top of the base warnings.
        /// </summary>
        public override List<string> GetWarningMessages()
        {
            var warnings = base.GetWarningMessages();

            if (ParentVM.GeneratorManager.SelectedOrder == GeneratorOrder.Random)
            {
                warnings.Add(string.Format(Messages.WarningSequentialGeneratorInRandomOrder, Column.Name, GeneratorName));
            }

            return warnings;
        }
        #endregion
    }
}
