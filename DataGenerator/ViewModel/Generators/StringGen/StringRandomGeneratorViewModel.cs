/*
 * Configures and runs random string generation for a column. The user picks a character set,
 * loaded from a cache at initialization or reloaded after the Browse dialog, and may edit its
 * allowed characters. A WhitespaceUsage mode sets the default whitespace flags and decides which
 * whitespace options are shown. GenerateValues deduplicates the characters, rebuilds a weighted
 * whitespace pool and builds each string word by word, with random whitespace at the ends and
 * between words. SetConfiguration and GetConfiguration move the selection and any edited
 * characters between the view model and the stored entity, and the indexer validates the inputs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using SharedComponents.WpfEntities;
using DataGenerator.Common.Helper;
using DataGenerator.DataAccess.DefinedValues;
using DataGenerator.DataAccess.Models;
using DataGenerator.Entities;
using DataGenerator.Entities.Generators;
using DataGenerator.Helpers;
using DataGenerator.Resources.Languages;
using DataGenerator.Resources.Messages;
using DataGenerator.ViewModel.Columns;
using DataGenerator.ViewModel.DefinedValues;
using DataGenerator.ViewModel.Generators.Base;
using SharedComponents.Common.Enums;
using System.IO;
using SharedComponents.Common.Helpers;
using Path = System.IO.Path;

namespace DataGenerator.ViewModel.Generators.StringGen
{
    public class StringRandomGeneratorViewModel : RandomGeneratorViewModel<StringViewModel, StringRandomEntity>
    {
        #region Visibility Properties
        /// <summary>
        /// Each visibility property raises OnPropertyChanged so the bound whitespace option shows
        /// or hides; ManageWhitespaceVisibility sets all four together.
        /// </summary>
        private Visibility _LongestWordVisibility;
        public Visibility LongestWordVisibility
        {
            get { return _LongestWordVisibility; }
            set { _LongestWordVisibility = value; OnPropertyChanged(); }
        }

        private Visibility _UseTabsVisibility;
        public Visibility UseTabsVisibility
        {
            get { return _UseTabsVisibility; }
            set { _UseTabsVisibility = value; OnPropertyChanged(); }
        }

        private Visibility _UseNewLinesVisibility;
        public Visibility UseNewLinesVisibility
        {
            get { return _UseNewLinesVisibility; }
            set { _UseNewLinesVisibility = value; OnPropertyChanged(); }
        }

        private Visibility _UseSpacesVisibility;
        public Visibility UseSpacesVisibility
        {
            get { return _UseSpacesVisibility; }
            set { _UseSpacesVisibility = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// The whitespace modes offered to the user; a new list is built on each read.
        /// </summary>
        public List<WhitespaceUsage> WhitespaceUsageItems => new List<WhitespaceUsage>() { WhitespaceUsage.None, WhitespaceUsage.First, WhitespaceUsage.All, WhitespaceUsage.AllLongWords };

        /// <summary>
        /// Used only by Browse to reload every character set after the dialog closes;
        /// InitializeGenerator takes its list from InitializationDbDataCache instead.
        /// </summary>
        private readonly CharacterSetDal _dataAccess = new CharacterSetDal();
        public override GeneratorTemplate TemplateDetails => GetTemplateDetails(Languages.genStringRandomDescription);
        #endregion
        #region Character Set Properties
        private CharacterSet _SelectedCharacterSet;
        public CharacterSet SelectedCharacterSet
        {
            get { return _SelectedCharacterSet; }
            // OnSelectedCharacterSetChanged runs before OnPropertyChanged, so AllowedCharacters
            // already holds the new set's characters when the selection change is announced, and
            // any manual edit of the characters is overwritten.
            set { _SelectedCharacterSet = value; OnSelectedCharacterSetChanged(); OnPropertyChanged(); }
        }

        private List<CharacterSet> _CharacterSetOptions;
        public List<CharacterSet> CharacterSetOptions
        {
            get { return _CharacterSetOptions; }
            set { _CharacterSetOptions = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// Can differ from the selected set's characters after a user edit; GetConfiguration stores
        /// it only in that case.
        /// </summary>
        private string _AllowedCharacters;
        public string AllowedCharacters
        {
            get { return _AllowedCharacters; }
            set { _AllowedCharacters = value; OnPropertyChanged(); }
        }
        #endregion
        #region Constructor
        public StringRandomGeneratorViewModel(StringViewModel columnDetailContentVM)
            : base(columnDetailContentVM)
        {
            // Relies on Column and Data being available from the base constructor, and sets the
            // length range and whitespace defaults before any stored configuration is applied.
            InitializeDefaultValues();
        }
        #endregion

        public override void SetConfiguration(BaseGeneratorEntity entity)
        {
            base.SetConfiguration(entity);
            if (Data != null)
            {
                // A stored id that matches no option leaves the selection null, which is reported
                // as an error and replaced by the default set.
                SelectedCharacterSet = CharacterSetOptions.FirstOrDefault(x => x.Id == Data.SelectedCharacterSetId);
                if (SelectedCharacterSet == null)
                {
                    ConfigurationDataManager.AddError(Messages.ErrorDeletedCharacterSet, Data.Name, ParentVM.Column.FullName);
                    SelectDefaultCharacterSet();
                }
                // Applied after the set is selected, because selecting a set overwrites
                // AllowedCharacters; a null or empty stored value keeps the set's own characters.
                if (!string.IsNullOrEmpty(Data.ModifiedAllowedCharacters))
                {
                    AllowedCharacters = Data.ModifiedAllowedCharacters;
                }
                // Only the visibility is refreshed here, not the default flags, so the whitespace
                // flags loaded into Data are kept.
                ManageWhitespaceVisibility();
            }
        }

        public override BaseGeneratorEntity GetConfiguration()
        {
            base.GetConfiguration();
            // Edited characters are stored only when they differ from the set's own; otherwise
            // ModifiedAllowedCharacters keeps whatever value Data already held.
            if (AllowedCharacters != SelectedCharacterSet?.AllowedCharacters)
            {
                Data.ModifiedAllowedCharacters = AllowedCharacters;
            }
            // Dereferences SelectedCharacterSet, so a set must be selected; its name is saved
            // together with its id.
            Data.SelectedCharacterSetId = SelectedCharacterSet.Id;
            Data.Name = SelectedCharacterSet.Name;
            return Data;
        }

        public override AverageRecordSizeWpfEntity GetAverageRecordSizeInBytes()
        {
            // Integer division truncates: lengths 3 and 10 give an average of 6 characters, which
            // the base turns into a size that accounts for nulls and defaults.
            int maxLength = int.Parse(Data.MaxStringLength);
            int minLength = int.Parse(Data.MinStringLength);
            int avgLength = (maxLength + minLength) / 2;

            return CalculateAverageInsertSizeIncludingNullsAndDefaults(avgLength);
        }

        public void Browse()
        {
            var modal = new CharacterSetsViewModel();
            bool? result = OpenModalWindow(modal);
            // A dialog result of false or null leaves the options and the selection unchanged.
            if (result != true) return;
            // The list is reloaded so that sets created or edited in the dialog appear, and the
            // dialog's choice is then matched by id.
            CharacterSetOptions = _dataAccess.GetAll();
            SelectedCharacterSet = CharacterSetOptions.Find(x => x.Id == modal.SelectedElement.Id);
        }

        public override void InitializeGenerator(TableWpfEntity table, DataGeneratorWpfEntity dataGeneratorData)
        {
            base.InitializeGenerator(table, dataGeneratorData);
            // Must be filled before SelectDefaultCharacterSet, which searches this list.
            CharacterSetOptions = InitializationDbDataCache.GetAllCharacterSets();
            SelectDefaultCharacterSet();
        }

        public override List<string> GenerateValues(int numberOfRows)
        {
            var values = new List<string>(numberOfRows);
            int minLength = int.Parse(Data.MinStringLength);
            int maxLength = int.Parse(Data.MaxStringLength);
            // Deduplicated once for the whole batch so that a character repeated in the set does
            // not get a higher chance of being drawn.
            string allowedChars = GetDistinctAllowedCharacters();

            // Rebuilt before every batch because GetWhitespace reads _usedWhitespaces and the
            // whitespace flags may have changed since the last run.
            FillListOfUsedWhitespaces();

            Func<int, ValueWithKey> GenerateValue = (i) =>
            {
                string stringValue = GenerateNewString(allowedChars, minLength, maxLength);
                // AddValues calls this delegate once per row.
                return GetNewValueWithHash(stringValue);
            };

            AddValues(values, numberOfRows, GenerateValue);
            return values;
        }


        /// <summary>
        /// Builds a weighted pool in which each enabled kind appears several times, so a uniform
        /// pick favours spaces. With all three enabled the list holds 16 spaces, 4 new lines and 1
        /// tab, so a space is chosen 16 times out of 21.
        /// </summary>
        private void FillListOfUsedWhitespaces()
        {
            _usedWhitespaces = new List<string>();
            if (Data.UseSpaces)
            {
                AddElement(_usedWhitespaces, " ", 16);
            }
            if (Data.UseNewLines)
            {
                AddElement(_usedWhitespaces, Environment.NewLine, 4);
            }
            if (Data.UseTabs)
            {
                AddElement(_usedWhitespaces, "\t", 1);
            }
        }

        /// <summary>
        /// Shared between FillListOfUsedWhitespaces and GetWhitespace; it stays null until
        /// GenerateValues has run once.
        /// </summary>
        private List<string> _usedWhitespaces;
        public override List<string> GetWarningMessages()
        {
            var messages = base.GetWarningMessages();
            // A maximum length that does not parse adds no warning; a parsed value above
            // StringRandomLengthWarning adds one naming the column and the length.
            if (int.TryParse(Data.MaxStringLength, out int maxLength))
                if (maxLength > DefaultValues.StringRandomLengthWarning) messages.Add(string.Format(Messages.WarningVeryLongString, Column.Name, maxLength));
            return messages;
        }

        /// <summary>
        /// Counts possible strings from the distinct allowed characters and the length range,
        /// ignoring whitespace, and caps the result at int.MaxValue.
        /// </summary>
        public override int GetNumberOfUniqueValues()
        {
            int numberOfUniqueValues = 0;

            string allowedCharacters = GetDistinctAllowedCharacters();
            int minLength = int.Parse(Data.MinStringLength);
            int maxLength = int.Parse(Data.MaxStringLength);

            if (allowedCharacters.Length == 0)
            {
                numberOfUniqueValues = 0;
            }
            else if (allowedCharacters.Length == 1)
            {
                // With one character each length gives exactly one string, so lengths 3 to 5 give
                // 5 - (3 - 1) = 3 values.
                numberOfUniqueValues = maxLength - (minLength - 1);
            }
            else
            {
                //amount of all possibilities (excluding whitespaces because they are complicated)
                double allPossibilities = Math.Pow(allowedCharacters.Length, maxLength);

                //amount of possibilities shorter than the minimum length
                double allPossibilitiesThatAreTooShort = Math.Pow(allowedCharacters.Length, minLength - 1);

                // The values are computed as doubles and compared with int.MaxValue before the
                // cast, so the cast cannot overflow; for the characters "ab" with min 3 and max 4
                // the result is 2^4 - 2^2 = 16 - 4 = 12.
                if (int.MaxValue < allPossibilities - allPossibilitiesThatAreTooShort) numberOfUniqueValues = int.MaxValue;
                else numberOfUniqueValues = (int)(allPossibilities - allPossibilitiesThatAreTooShort);
            }

            return numberOfUniqueValues;
        }


        protected override void DataPropertyChanged(string propertyName)
        {
            // Only a change of whitespace mode triggers work; it resets the whitespace flags to
            // that mode's defaults and updates visibility.
            if (propertyName == nameof(Data.SelectedWhitespaceUsage))
            {
                SelectedWhitespaceUsageChanged();
            }
        }

        #region Private
        /// <summary>
        /// Adds value count times; this repetition is how FillListOfUsedWhitespaces weights the
        /// whitespace kinds.
        /// </summary>
        private void AddElement(List<string> list, string value, int count)
        {
            for (int i = 0; i < count; i++) list.Add(value);
        }

        #region Default Values
        /// <summary>
        /// The default maximum is the smaller of the column's MaxLength and StringMaxLength, so the
        /// default never exceeds the column.
        /// </summary>
        private string GetDefaultMaxValue()
        {
            return Column.MaxLength < DefaultValues.StringMaxLength ? Column.MaxLength.ToString() : DefaultValues.StringMaxLength.ToString();
        }

        /// <summary>
        /// The default minimum is capped by the column's MaxLength in the same way, so it stays
        /// within the validated 0..MaxLength range.
        /// </summary>
        private string GetDefaultMinValue()
        {
            return Column.MaxLength < DefaultValues.StringMinLength ? Column.MaxLength.ToString() : DefaultValues.StringMinLength.ToString();
        }

        /// <summary>
        /// The lengths are written first because the whitespace decision below parses
        /// MaxStringLength.
        /// </summary>
        private void InitializeDefaultValues()
        {
            Data.MinStringLength = GetDefaultMinValue();
            Data.MaxStringLength = GetDefaultMaxValue();
            //for performance reasons
            if (int.Parse(Data.MaxStringLength) > DefaultValues.StringUseWhitespacesThreshold) Data.SelectedWhitespaceUsage = DefaultValues.StringWhitespaceUsage;
            else Data.SelectedWhitespaceUsage = WhitespaceUsage.None;
            // Called explicitly so that the flags and visibility match the mode chosen above.
            SelectedWhitespaceUsageChanged();
        }
        #endregion

        #region Whitespace Usage

        /// <summary>
        /// Visibility is updated first and then the flags are reset. The new-lines flag is false in
        /// every mode. Spaces get their default in every mode, including None. Tabs get theirs in
        /// every mode except None. LongestWord gets its default only in First and AllLongWords, and
        /// is null otherwise.
        /// </summary>
        private void SelectedWhitespaceUsageChanged()
        {
            ManageWhitespaceVisibility();
            switch (Data.SelectedWhitespaceUsage)
            {
                case WhitespaceUsage.None:
                    ManageWhitespaceDefaultValuess(true, false, false, false);
                    break;
                case WhitespaceUsage.First:
                    ManageWhitespaceDefaultValuess(true, false, true, true);
                    break;
                case WhitespaceUsage.All:
                    ManageWhitespaceDefaultValuess(true, false, true, false);
                    break;
                case WhitespaceUsage.AllLongWords:
                    ManageWhitespaceDefaultValuess(true, false, true, true);
                    break;
            }
        }

        /// <summary>
        /// Each true argument copies the matching default from DefaultValues, and each false one
        /// clears the flag; a false word argument sets LongestWord to null.
        /// </summary>
        private void ManageWhitespaceDefaultValuess(bool spaces, bool lines, bool tabs, bool word)
        {
            Data.UseSpaces = spaces ? DefaultValues.StringUseSpaces : false;
            Data.UseNewLines = lines ? DefaultValues.StringUseNewLines : false;
            Data.UseTabs = tabs ? DefaultValues.StringUseTabs : false;
            Data.LongestWord = word ? DefaultValues.StringLongestWord : (int?)null;
        }
        /// <summary>
        /// The new-lines option is hidden in every mode. None hides all four options, All shows
        /// spaces and tabs, and First and AllLongWords also show the longest-word setting.
        /// </summary>
        private void ManageWhitespaceVisibility()
        {

            switch (Data.SelectedWhitespaceUsage)
            {
                case WhitespaceUsage.None:
                    ManageWhitespaceVisibility(false, false, false, false);
                    break;
                case WhitespaceUsage.First:
                    ManageWhitespaceVisibility(true, false, true, true);
                    break;
                case WhitespaceUsage.All:
                    ManageWhitespaceVisibility(true, false, true, false);
                    break;
                case WhitespaceUsage.AllLongWords:
                    ManageWhitespaceVisibility(true, false, true, true);
                    break;
            }
        }

        private void ManageWhitespaceVisibility(bool spaces, bool lines, bool tabs, bool word)
        {
            UseSpacesVisibility = Converter.ParseVisibility(spaces);
            UseNewLinesVisibility = Converter.ParseVisibility(lines);
            UseTabsVisibility = Converter.ParseVisibility(tabs);
            LongestWordVisibility = Converter.ParseVisibility(word);
        }
        #endregion
        #region Character Set
        private void OnSelectedCharacterSetChanged()
        {
            // A null selection also sets AllowedCharacters to null.
            AllowedCharacters = SelectedCharacterSet?.AllowedCharacters;
        }

        /// <summary>
        /// Keeps the first occurrence of each character in its original order, so "abca" becomes
        /// "abc"; both generation and GetNumberOfUniqueValues use this result.
        /// </summary>
        private string GetDistinctAllowedCharacters()
        {
            string output = string.Empty;

            foreach (var c in AllowedCharacters)
            {
                if (!output.Contains(c)) output += c;
            }
            return output;
        }
        #endregion

        #region Generation
        /// <summary>
        /// Picks a target length in the configured range, lets All and AllLongWords modes start
        /// with edge whitespace, and then alternates random words and inner whitespace until the
        /// index reaches the target. Finally it may append trailing whitespace, which is bounded by
        /// maxLength rather than by the target length.
        /// </summary>
        string GenerateNewString(string allowedChars, int minLength, int maxLength)
        {
            int length = Rand.Next(minLength, maxLength + 1);
            var finalStringBuilder = AddWhitespacesOnEnds(null, length);
            // The index counts characters written so far. It starts after any leading whitespace
            // and is moved past each word and each inner whitespace, with the loop's own increment
            // covering the word's last character.
            for (int i = finalStringBuilder.Length; i < length; i++)
            {
                int wordLength = GetWordLength(i, length);

                AppendNextWord(allowedChars, finalStringBuilder, wordLength);
                // Math.Max keeps a zero-length word from moving the index backwards.
                i += Math.Max(wordLength - 1, 0);

                i += AppendWhitespaceInside(finalStringBuilder, length);
            }
            AddWhitespacesOnEnds(finalStringBuilder, maxLength);
            return finalStringBuilder.ToString();
        }

        /// <summary>
        /// Appends whitespace and repeats only when a 2 percent draw succeeds. It stops before any
        /// whitespace that would bring the builder to or past length, so inner whitespace never
        /// fills the end of the string. It returns the number of characters added so the caller can
        /// advance its index.
        /// </summary>
        private int AppendWhitespaceInside(System.Text.StringBuilder sb, int length)
        {
            int additionalCharsCount = 0;
            do
            {
                var whitespace = GetWhitespace();
                if (whitespace.Length + sb.Length >= length) break;
                additionalCharsCount += whitespace.Length;
                sb.Append(whitespace);
            } while (ShouldAddWhitespaceOnEnds(2));
            return additionalCharsCount;
        }

        /// <summary>
        /// Each character is drawn independently from allowedChars; a word length of zero appends
        /// nothing.
        /// </summary>
        private void AppendNextWord(string allowedChars, System.Text.StringBuilder sb, int wordLength)
        {
            for (int j = 0; j < wordLength; j++)
            {
                var index = Rand.Next(allowedChars.Length);
                sb.Append(allowedChars[index]);
            }
        }

        /// <summary>
        /// Creates the builder when given null, using maxLength as its capacity. In All and
        /// AllLongWords modes it keeps appending whitespace while a 10 percent draw succeeds, and
        /// stops before any whitespace that would exceed maxLength.
        /// </summary>
        private System.Text.StringBuilder AddWhitespacesOnEnds(System.Text.StringBuilder sb, int maxLength)
        {
            sb = sb ?? new System.Text.StringBuilder(maxLength);
            if (Data.SelectedWhitespaceUsage == WhitespaceUsage.None || Data.SelectedWhitespaceUsage == WhitespaceUsage.First)
                return sb;
            while (ShouldAddWhitespaceOnEnds(10))
            {
                var whitespace = GetWhitespace();
                if (whitespace.Length + sb.Length > maxLength) break;
                sb.Append(whitespace);
            }
            return sb;
        }

        private void SelectDefaultCharacterSet()
        {
            // Prefers the set with the default id, then falls back to the first option, and gives
            // null when the list is empty.
            SelectedCharacterSet = CharacterSetOptions.FirstOrDefault(x => x.Id == DefaultValues.StringCharacterSetId) ?? CharacterSetOptions.FirstOrDefault();
        }

        /// <summary>
        /// Returns the next word's length at position i in a string of maxLength characters. None
        /// uses the whole length and All uses the remaining length. The other modes draw from
        /// Rand.Next(LongestWord) and cap the draw at the remaining length, so a draw of 7 with 4
        /// characters left gives 4.
        /// </summary>
        private int GetWordLength(int i, int maxLength)
        {
            if (Data.SelectedWhitespaceUsage == WhitespaceUsage.None)
                return maxLength;
            else if (Data.SelectedWhitespaceUsage == WhitespaceUsage.All)
                return maxLength - i;
            else
            {
                // Without a LongestWord value, the rest of the string becomes a single word.
                if (!Data.LongestWord.HasValue) return maxLength - i;
                int wordLength = Rand.Next(Data.LongestWord.Value);
                if (wordLength + i > maxLength)
                    return maxLength - i;
                else
                    return wordLength;
            }
        }

        private bool ShouldAddWhitespaceOnEnds(int percent)
        {
            // percent is compared with Rand.Next(100), so callers pass a percentage chance: 10 for
            // the ends and 2 for repeated inner whitespace.
            return Rand.Next(100) < percent;
        }

        private string GetWhitespace()
        {
            // With no whitespace kind enabled the empty string is returned, and appending it adds
            // nothing.
            if (_usedWhitespaces.Count == 0) return string.Empty;
            var index = Rand.Next(_usedWhitespaces.Count);
            return _usedWhitespaces[index];
        }
        #endregion
        #endregion

        #region Validation
        /// <summary>
        /// Reports an error only when a mode other than None is chosen while spaces, new lines and
        /// tabs are all disabled.
        /// </summary>
        private string AnyWhitespaceSelected()
        {
            if (Data.SelectedWhitespaceUsage == WhitespaceUsage.None) return string.Empty;
            else if (Data.UseNewLines || Data.UseSpaces || Data.UseTabs) return string.Empty;
            return Messages.ErrorNotSelectedWhitespaces;
        }

        public override string this[string columnName]
        {
            get
            {
                if (columnName == nameof(Data.SelectedWhitespaceUsage))
                {
                    return Check(columnName)
                        .Custom(AnyWhitespaceSelected);
                }
                if (columnName == nameof(Data.MinStringLength))
                {
                    // Raising a change for MaxStringLength makes the maximum revalidate, since its
                    // BiggerNumber rule depends on the minimum.
                    OnPropertyChanged(nameof(Data.MaxStringLength));
                    return Check(columnName)
                        .Int(0, Column.MaxLength);
                }
                if (columnName == nameof(Data.MaxStringLength))
                {
                    // The maximum must lie in 0..MaxLength and must also pass BiggerNumber against
                    // MinStringLength.
                    return Check(columnName)
                        .Int(0, Column.MaxLength)
                        .BiggerNumber(Data.MinStringLength, nameof(Data.MinStringLength));
                }
                // At least one character is required; there is no upper limit.
                if (columnName == nameof(AllowedCharacters))
                {
                    return Check(columnName)
                        .Length(1, null);
                }


                return base[columnName];
            }
        }
        #endregion


    }
}
