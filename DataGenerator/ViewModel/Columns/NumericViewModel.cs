/*
 * Provides the column-detail view model for the numeric column types SmallMoney, Money, Decimal,
 * Numeric, Real and Float. It offers five generator templates and uses the random generator as the
 * default. It also exposes the precision, scale and value bounds that depend on the bound column's
 * type. Each template is taken from a generator view model built with this instance as its owner.
 */
using DataGenerator.Helpers;
using DataGenerator.ViewModel.Generators.Base;
using DataGenerator.ViewModel.Generators.NumericGen;
using SharedComponents.Common.Enums;
using SharedComponents.WpfEntities;
using System.Collections.Generic;

namespace DataGenerator.ViewModel.Columns
{
    public class NumericViewModel : Details.ColumnDetailViewModel
    {
        /// <summary>
        /// Expression-bodied, so each read builds new generator view models and a new list. Only
        /// their TemplateDetails are kept.
        /// </summary>
        protected override List<GeneratorTemplate> AllGeneratorTemplatesInternal => new List<GeneratorTemplate>
        {
            new NumericFromColumnGeneratorViewModel(this).TemplateDetails,
            new NumericDictionaryGeneratorViewModel(this).TemplateDetails,
            new NumericFixedValueGeneratorViewModel(this).TemplateDetails,
            new NumericRandomGeneratorViewModel(this).TemplateDetails,
            new NumericFunctionGeneratorViewModel(this).TemplateDetails
        };

        public override GeneratorTemplate DefaultGeneratorTemplate => GetDefaultGeneratorTemplate<NumericRandomGeneratorViewModel>();

        // methods

        public NumericViewModel(ColumnWpfEntity column) : base(column)
        {
        }

        /// <summary>
        /// Returns the smaller of the column's precision and DefaultValues.NumericPrecision, as
        /// text. For example, a column precision of 5 below the default yields "5". When the two
        /// are equal, the default is used, which is the same number.
        /// </summary>
        public string GetDefaultPrecision()
        {
            return Column.Precision < DefaultValues.NumericPrecision ? Column.Precision.ToString() : DefaultValues.NumericPrecision.ToString();
        }

        /// <summary>
        /// Same rule as GetDefaultPrecision, capping the column's scale at
        /// DefaultValues.NumericScale.
        /// </summary>
        public string GetDefaultScale()
        {
            return Column.Scale < DefaultValues.NumericScale ? Column.Scale.ToString() : DefaultValues.NumericScale.ToString();
        }

        /// <summary>
        /// Upper bound for the column type, as a double. Any other type throws
        /// NotSupportedException, so call this only for the six types listed.
        /// </summary>
        public double GetMaxValue()
        {
            switch (Column.Type)
            {
                case ColumnDataType.SmallMoney: return 214748.3647;
                case ColumnDataType.Money: return 922337203685477.5807;
                case ColumnDataType.Decimal:
                // Decimal and Numeric share one range, about ±7.92e28, which matches the range of
                // .NET decimal.
                case ColumnDataType.Numeric: return 7.922816251426434E+28;
                case ColumnDataType.Real: return 3.4028234663852886E+38;
                case ColumnDataType.Float: return double.MaxValue;
                default: throw new System.NotSupportedException();
            }
        }

        /// <summary>
        /// Lower bounds mirror GetMaxValue. Money and SmallMoney reach one ten-thousandth further
        /// below zero than above it, and unlisted types throw NotSupportedException.
        /// </summary>
        public double GetMinValue()
        {
            switch (Column.Type)
            {
                case ColumnDataType.SmallMoney: return -214748.3648;
                case ColumnDataType.Money: return -922337203685477.5808;
                case ColumnDataType.Decimal:
                case ColumnDataType.Numeric: return -7.922816251426434E+28;
                case ColumnDataType.Real: return -3.4028234663852886E+38;
                case ColumnDataType.Float: return double.MinValue;
                default: throw new System.NotSupportedException();
            }
        }
    }
}
