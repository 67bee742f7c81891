/*
 * Configures a dictionary-based value generator for string columns, on top of
 * DictionaryGeneratorViewModel. It limits which dictionaries may be chosen to the four character
 * column types and passes the column's maximum length to the dictionaries view model. It also
 * supplies the string-specific steps for two generation modes. In the unique-order-important mode
 * a value is replaced by the result of CommonHelper.GetStringSha256Hash. In random mode each row
 * draws a dictionary value and wraps it with GetNewValueWithHash before AddValues collects it.
 */
using DataGenerator.DataAccess.DefinedValues;
using DataGenerator.Entities;
using DataGenerator.Entities.Generators;
using DataGenerator.Helpers;
using DataGenerator.Resources.Languages;
using DataGenerator.ViewModel.Columns;
using DataGenerator.ViewModel.DefinedValues;
using DataGenerator.ViewModel.Generators.Base;
using SharedComponents.Common.Enums;
using SharedComponents.Common.Helpers;
using System;
using System.Collections.Generic;

namespace DataGenerator.ViewModel.Generators.StringGen
{
    public class StringDictionaryGeneratorViewModel : DictionaryGeneratorViewModel<StringViewModel>
    {
        public override GeneratorTemplate TemplateDetails => GetTemplateDetails(Languages.genStringDictionaryDescription);
        /// <summary>
        /// A new list is built on every read, so a caller that changes the result does not affect
        /// later reads.
        /// </summary>
        public override List<ColumnDataType> AllowedDictionaryDataTypes => new List<ColumnDataType>()
        {
            ColumnDataType.NVarChar,
            ColumnDataType.VarChar,
            ColumnDataType.NChar,
            ColumnDataType.Char
        };
        public StringDictionaryGeneratorViewModel(StringViewModel columnDetailContentVM) : base(columnDetailContentVM) { }

        protected override DictionariesViewModel PrepareDictionariesVM()
        {
            var dictionariesVM = base.PrepareDictionariesVM();
            // The column's MaxLength is handed over as text because ReturnDictionaryMaxValue holds
            // a string.
            dictionariesVM.ReturnDictionaryMaxValue = Column.MaxLength.ToString();

            return dictionariesVM;
        }

        #region UniqueOrderImportant
        protected override string GetNewValueForUniqueOrderImportantGeneration(string value)
            => CommonHelper.GetStringSha256Hash(value);
        #endregion

        #region Random
        protected override List<string> GenerateValuesForRandom(int numberOfRows)
        {
            var values = new List<string>();
            // AddValues calls this delegate once per row; the index argument is not used to pick
            // the value.
            Func<int, ValueWithKey> GetNewValue = (i) =>
            {
                var valueString = GetNewRandomDictionaryValue();
                return GetNewValueWithHash(valueString);
            };
            AddValues(values, numberOfRows, GetNewValue);
            return values;

        }
        #endregion
    }
}
