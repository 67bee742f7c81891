/*
 * Generates strings that match a regular expression, using Fare's Xeger with the generator's
 * shared Rand. The pattern comes from a stored list of expressions, and the user may edit it after
 * picking one. InitializeGenerator loads the list from a cache and picks a default.
 * SetConfiguration then restores the saved choice and any edited pattern, which needs that list to
 * be filled first. GetConfiguration saves the selected id and name, and saves the pattern text
 * only when it differs from the selected definition.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fare;
using DataGenerator.Common.Helper;
using DataGenerator.DataAccess.Models;
using DataGenerator.Entities;
using DataGenerator.Entities.Generators;
using DataGenerator.Helpers;
using DataGenerator.Resources.Messages;
using DataGenerator.ViewModel.Columns;
using DataGenerator.ViewModel.DefinedValues;
using DataGenerator.ViewModel.Generators.Base;
using SharedComponents.Common.Helpers;
using SharedComponents.WpfEntities;
using DataGenerator.DataAccess.DefinedValues;
using DataGenerator.Resources.Languages;

namespace DataGenerator.ViewModel.Generators.StringGen
{
    public class StringRegExpGeneratorViewModel : NullAndDefaultGeneratorViewModel<StringViewModel, StringRegExpEntity>
    {
        /// <summary>
        /// Used only by Browse to reload the full list after the dialog closes.
        /// </summary>
        private readonly RegularExpressionDal _dataAccess = new RegularExpressionDal();

        public StringRegExpGeneratorViewModel(StringViewModel columnDetailContentVM)
            : base(columnDetailContentVM)
        {
        }

        public override GeneratorTemplate TemplateDetails => GetTemplateDetails(Languages.genStringRegExpDescription);

        public override string GeneratorName => Languages.genRegExp;

        #region Properties

        private List<RegularExpression> _RegExpOptions;
        public List<RegularExpression> RegExpOptions
        {
            get => _RegExpOptions;
            set
            {
                _RegExpOptions = value;
                OnPropertyChanged(nameof(RegExpOptions));
            }
        }

        private RegularExpression _SelectedRegExpPattern;
        /// <summary>
        /// Setting a selection replaces RegExpPattern with its definition, so any edited pattern is
        /// lost unless it is applied afterwards.
        /// </summary>
        public RegularExpression SelectedRegExpPattern
        {
            get => _SelectedRegExpPattern;
            set
            {
                _SelectedRegExpPattern = value;
                SelectedRegExpChanged();
                OnPropertyChanged(nameof(SelectedRegExpPattern));
            }
        }

        private string _RegExpPattern;
        /// <summary>
        /// The pattern actually used for generation; it may differ from the selected expression's
        /// definition.
        /// </summary>
        public string RegExpPattern
        {
            get => _RegExpPattern;
            set
            {
                _RegExpPattern = value;
                OnPropertyChanged(nameof(RegExpPattern));
            }
        }

        #endregion

        #region Init

        public override void SetConfiguration(BaseGeneratorEntity entity)
        {
            base.SetConfiguration(entity);

            if (Data != null)
            {
                // Looks up the saved expression by id in the loaded list.
                SelectedRegExpPattern = RegExpOptions.FirstOrDefault(x => x.Id == Data.SelectedRegExpId);

                // A saved id missing from the list is reported as a configuration error, and the
                // default expression is selected in its place.
                if (SelectedRegExpPattern == null)
                {
                    ConfigurationDataManager.AddError(Messages.ErrorDeletedRegExp, Data.Name, ParentVM.Column.FullName);
                    SelectDefaultRegExp();
                }

                // Applied after the selection, because setting the selection would overwrite the
                // edited pattern.
                if (!string.IsNullOrEmpty(Data.ModifiedRegExp))
                {
                    RegExpPattern = Data.ModifiedRegExp;
                }
            }
        }

        public override BaseGeneratorEntity GetConfiguration()
        {
            base.GetConfiguration();

            // Keeps the edit only when the text differs from the selected definition; otherwise it
            // clears ModifiedRegExp so the stored definition is used on load.
            if (RegExpPattern != SelectedRegExpPattern?.Definition)
            {
                Data.ModifiedRegExp = RegExpPattern;
            }
            else
            {
                Data.ModifiedRegExp = null;
            }

            // Needs a selected expression; with none, reading Id throws NullReferenceException.
            Data.SelectedRegExpId = SelectedRegExpPattern.Id;
            Data.Name = SelectedRegExpPattern.Name;
            return Data;
        }

        public override AverageRecordSizeWpfEntity GetAverageRecordSizeInBytes()
        {
            // Assumes an average generated string of 25 characters.
            var AVERAGE_COLLECT_SIZE = 25;
            return CalculateAverageInsertSizeIncludingNullsAndDefaults(AVERAGE_COLLECT_SIZE);
        }

        #endregion

        #region Button click events

        /// <summary>
        /// Acts only when the dialog returns true, then reloads the list so newly added expressions
        /// appear and selects the one chosen in the dialog by id.
        /// </summary>
        public void Browse()
        {
            var modal = new RegularExpressionsViewModel();
            var result = OpenModalWindow(modal);

            if (result != true)
                return;

            RegExpOptions = _dataAccess.GetAll();
            SelectedRegExpPattern = RegExpOptions.Find(x => x.Id == modal.SelectedElement.Id);
        }

        #endregion

        #region Generating values

        /// <summary>
        /// Loads options from the cache and applies the default, so RegExpOptions is set before any
        /// configuration is restored.
        /// </summary>
        public override void InitializeGenerator(TableWpfEntity table, DataGeneratorWpfEntity dataGeneratorData)
        {
            base.InitializeGenerator(table, dataGeneratorData);
            RegExpOptions = InitializationDbDataCache.GetAllRegExps();
            SelectDefaultRegExp();
        }

        /// <summary>
        /// One Xeger is built per batch from the current pattern and the shared Rand, and each
        /// string is hashed through GetNewValueWithHash.
        /// </summary>
        public override List<string> GenerateValues(int numberOfRows)
        {
            var result = new List<string>(numberOfRows);

            var generator = new Xeger(RegExpPattern, Rand);

            Func<int, ValueWithKey> AddFunc = i =>
            {
                var genString = GenerateNewStringFromRegexp(generator);
                return GetNewValueWithHash(genString);
            };

            AddValues(result, numberOfRows, AddFunc);

            return result;
        }

        /// <summary>
        /// Reports int.MaxValue whatever the pattern is.
        /// </summary>
        public override int GetNumberOfUniqueValues()
        {
            return int.MaxValue;
        }

        #endregion

        #region Warnings

        /// <summary>
        /// Adds a warning when the column is marked unique.
        /// </summary>
        public override List<string> GetWarningMessages()
        {
            var warnings = base.GetWarningMessages();

            if (ParentVM.IsUnique)
            {
                warnings.Add(string.Format(Messages.WarningRegexpWithUniqueFlag, Column.Name));
            }

            return warnings;
        }

        #endregion

        /// <summary>
        /// Prefers the configured default id and falls back to the first entry; the selection is
        /// null when the list is empty.
        /// </summary>
        private void SelectDefaultRegExp()
        {
            SelectedRegExpPattern = RegExpOptions.FirstOrDefault(x => x.Id == DefaultValues.StringRegularExpressionId) ?? RegExpOptions.FirstOrDefault();
        }

        private void SelectedRegExpChanged()
        {
            RegExpPattern = SelectedRegExpPattern?.Definition;
        }

        /// <summary>
        /// If Generate throws, the exception goes to the Exception extension with a message; if
        /// control returns, the value stays an empty string.
        /// </summary>
        private string GenerateNewStringFromRegexp(Xeger generator)
        {
            var result = string.Empty;

            try
            {
                result = generator.Generate();
            }
            catch (Exception ex)
            {
                ex.Exception(Messages.ExProblemGeneratingRegexp, ex.InnerException);
            }

            return result;
        }

        #region ValidationRules

        /// <summary>
        /// RegExpPattern is checked with Length(1); every other name uses base rules.
        /// </summary>
        public override string this[string columnName] => columnName switch
        {
            nameof(RegExpPattern) => Check(columnName).Length(1),

            _ => base[columnName]
        };
        #endregion
    }
}
