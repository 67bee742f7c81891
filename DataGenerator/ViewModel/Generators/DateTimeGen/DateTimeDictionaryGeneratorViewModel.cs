/*
 * Reads date values from the selected dictionary and reformats each one to the column's selected
 * precision. AllowedDictionaryDataTypes limits which stored date types may feed this column: wider
 * column types accept more source types. The base dictionary generator picks the raw strings in
 * GenerateValues, and this class then converts them in place. GetNumberOfUniqueValues counts
 * distinct values after the same conversion, so entries that format to the same string count once.
 */
using DataGenerator.Common.Helper;
using SharedComponents.Common.Helpers;
using DataGenerator.DataAccess.Models;
using DataGenerator.Resources.Languages;
using DataGenerator.ViewModel.Columns;
using SharedComponents.Common.Enums;
using SharedComponents.WpfEntities;
using System;
using System.Collections.Generic;
using DataGenerator.Helpers;
using DataGenerator.ViewModel.Generators.Base;

namespace DataGenerator.ViewModel.Generators.DateTimeGen
{
    /// <summary>
    /// The generated value is generated from a dictionary data bank.
    /// </summary>
    public class DateTimeDictionaryGeneratorViewModel : DictionaryGeneratorViewModel<DateTimeViewModel>
    {
        /// <summary>
        /// Gets the template's details
        /// </summary>
        public override GeneratorTemplate TemplateDetails => GetTemplateDetails(Languages.genDateTimeDictionaryDescription);

        /// <summary>
        /// Gets the allowed data type for sotring in dictionary
        /// </summary>
        public override List<ColumnDataType> AllowedDictionaryDataTypes
        {
            get
            {
                // The list depends on the column's own type. For example, a DateTime2 column
                // accepts Date, SmallDateTime, DateTime and DateTime2, while a Date column accepts
                // only Date. Any other column type throws NotSupportedException, so read this only
                // for the five date column types.
                switch (Column.Type)
                {
                    case ColumnDataType.Date:
                        return new List<ColumnDataType> { ColumnDataType.Date };
                    case ColumnDataType.SmallDateTime:
                        return new List<ColumnDataType> { ColumnDataType.SmallDateTime };
                    case ColumnDataType.DateTime:
                        return new List<ColumnDataType> { ColumnDataType.SmallDateTime, ColumnDataType.DateTime };
                    case ColumnDataType.DateTime2:
                        return new List<ColumnDataType> { ColumnDataType.Date, ColumnDataType.SmallDateTime, ColumnDataType.DateTime, ColumnDataType.DateTime2 };
                    case ColumnDataType.DateTimeOffset:
                        return new List<ColumnDataType> { ColumnDataType.Date, ColumnDataType.SmallDateTime, ColumnDataType.DateTime, ColumnDataType.DateTime2, ColumnDataType.DateTimeOffset };
                    default:
                        throw new NotSupportedException();
                }
            }
        }

        public DateTimeDictionaryGeneratorViewModel(DateTimeViewModel columnDetailContentVM) : base(columnDetailContentVM)
        {
        }

        #region Get methods

        /// <summary>
        /// Calculates the average record size in bytes for the generator
        /// </summary>
        /// <returns>Average record size in bytes</returns>
        public override AverageRecordSizeWpfEntity GetAverageRecordSizeInBytes()
        {
            // The parent supplies the per-value size for the chosen precision. The base helper
            // then adjusts it for the configured share of NULL and DEFAULT rows.
            int recordSize = ParentVM.CalculateAverageDateTimeRecordSizeIncludingPrecision();
            return CalculateAverageInsertSizeIncludingNullsAndDefaults(recordSize);
        }

        public override int GetNumberOfUniqueValues()
        {
            // Each entry is compared in its formatted form, not as the raw stored text. Two
            // entries that differ only in ways the selected precision drops therefore produce one
            // key.
            HashSet<string> retVal = new HashSet<string>();
            foreach (DictionaryValue dictionaryValue in SelectedDictionary.Values)
            {
                string newValue = Converter.ParseUniversalDateTime(dictionaryValue.Value, ParentVM.SelectedPrecision);
                if (retVal.Contains(newValue))
                {
                    continue;
                }

                retVal.Add(newValue);
            }

            return retVal.Count;
        }

        /// <summary>
        /// Gets the generated value for this cell and caches it in the current generator
        /// </summary>
        /// <returns>A generated value</returns>
        public override List<string> GenerateValues(int numberOfRows)
        {
            // The base class picks the raw dictionary strings for all rows. Each one is then
            // replaced in place by its parse-and-format result, so the output matches the column's
            // precision.
            var values = base.GenerateValues(numberOfRows);
            for (int i = 0; i < values.Count; i++)
            {
                values[i] = Converter.ParseUniversalDateTime(values[i], ParentVM.SelectedPrecision);
            }

            return values;
        }
        #endregion
    }
}
