/*
 * Column view model for TinyInt, SmallInt, Int and BigInt columns. It supplies the generator
 * templates, with random as the default, the value range of the column type and the table's row
 * count. An extra dim-date-key template is offered only for Int and BigInt. Any other column type
 * makes GetMinValue and GetMaxValue throw NotSupportedException.
 */
using DataGenerator.Helpers;
using DataGenerator.ViewModel.Details;
using DataGenerator.ViewModel.Generators.IntGen;
using SharedComponents.Common.Enums;
using SharedComponents.WpfEntities;
using System;
using System.Collections.Generic;

namespace DataGenerator.ViewModel.Columns
{
    public class IntViewModel : ColumnDetailViewModel
    {
        public IntViewModel(ColumnWpfEntity column)
            : base(column)
        {
        }

        protected override List<GeneratorTemplate> AllGeneratorTemplatesInternal => GetAllGeneratorTemplates();
        public override GeneratorTemplate DefaultGeneratorTemplate => GetDefaultGeneratorTemplate<IntRandomGeneratorViewModel>();

        /// <summary>
        /// Number of rows of the column's table
        /// </summary>
        public int? NumberOfRows => Column.Table.NumberOfRows;

        /// <summary>
        /// Returns the type's maximum widened to long. Example: SmallInt gives 32767, TinyInt gives
        /// 255.
        /// </summary>
        public long GetMaxValue()
        {
            switch (Column.Type)
            {
                case ColumnDataType.TinyInt:
                    return (long)byte.MaxValue;

                case ColumnDataType.SmallInt:
                    return (long)Int16.MaxValue;

                case ColumnDataType.Int:
                    return (long)Int32.MaxValue;

                case ColumnDataType.BigInt:
                    return Int64.MaxValue;

                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// TinyInt starts at 0 because byte is unsigned; the other types use their signed minimum,
        /// for example -2147483648 for Int.
        /// </summary>
        public long GetMinValue()
        {
            switch (Column.Type)
            {
                case ColumnDataType.TinyInt:
                    return byte.MinValue;

                case ColumnDataType.SmallInt:
                    return (long)Int16.MinValue;

                case ColumnDataType.Int:
                    return (long)Int32.MinValue;

                case ColumnDataType.BigInt:
                    return Int64.MinValue;

                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Five templates always, six for Int and BigInt, which are wide enough for the
        /// dim-date-key generator to be offered.
        /// </summary>
        private List<GeneratorTemplate> GetAllGeneratorTemplates()
        {
            List<GeneratorTemplate> templates = new List<GeneratorTemplate>
            {
                    new IntFromColumnGeneratorViewModel(this).TemplateDetails,
                    new IntDictionaryGeneratorViewModel(this).TemplateDetails,
                    new IntFixedValueGeneratorViewModel(this).TemplateDetails,
                    new IntRandomGeneratorViewModel(this).TemplateDetails,
                    new IntFunctionGeneratorViewModel(this).TemplateDetails
            };

            if (Column.Type == ColumnDataType.Int || Column.Type == ColumnDataType.BigInt)
            {
                templates.Add(new IntDimDateKeyGeneratorViewModel(this).TemplateDetails);
            }

            return templates;
        }
    }
}
