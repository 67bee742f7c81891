/*
 * Settings for a random string generator. They cover a character set id with an optional edited
 * copy of its characters, whitespace options, the longest word, and minimum and maximum lengths.
 * Every property with a backing field calls the inherited OnPropertyChanged with its own name
 * after storing the value, so bound views refresh.
 */
using SharedComponents.Common.Enums;
using System.Diagnostics;

namespace DataGenerator.Entities.Generators
{
    /// <summary>
    /// The debugger shows the entity by its Name.
    /// </summary>
    [DebuggerDisplay("{Name}")]
    public class StringRandomEntity : NullAndDefaultEntity
    {
        /// <summary>
        /// Unlike the properties below, these three auto-properties raise no change notification,
        /// so bindings do not see changes made to them from code.
        /// </summary>
        public int SelectedCharacterSetId { get; set; }
        public string ModifiedAllowedCharacters { get; set; }
        public string Name { get; set; }

        private int? _LongestWord;
        public int? LongestWord
        {
            get { return _LongestWord; }
            set
            {
                _LongestWord = value;
                OnPropertyChanged(nameof(LongestWord));
            }
        }

        private bool _UseTabs;
        public bool UseTabs
        {
            get { return _UseTabs; }
            set
            {
                _UseTabs = value;
                OnPropertyChanged(nameof(UseTabs));
            }
        }

        private bool _UseSpaces;
        public bool UseSpaces
        {
            get { return _UseSpaces; }
            set
            {
                _UseSpaces = value;
                OnPropertyChanged(nameof(UseSpaces));
            }
        }

        private bool _UseNewLines;
        public bool UseNewLines
        {
            get { return _UseNewLines; }
            set
            {
                _UseNewLines = value;
                OnPropertyChanged(nameof(UseNewLines));
            }
        }

        private WhitespaceUsage _SelectedWhitespaceUsage;
        public WhitespaceUsage SelectedWhitespaceUsage
        {
            get { return _SelectedWhitespaceUsage; }
            set
            {
                _SelectedWhitespaceUsage = value;
                OnPropertyChanged(nameof(SelectedWhitespaceUsage));
            }
        }

        /// <summary>
        /// Min and max lengths are held as raw text. Nothing in this class parses them or checks
        /// that min is not greater than max.
        /// </summary>
        private string _MinStringLength;
        public string MinStringLength
        {
            get { return _MinStringLength; }
            set
            {
                _MinStringLength = value;
                OnPropertyChanged(nameof(MinStringLength));
            }
        }

        private string _MaxStringLength;
        public string MaxStringLength
        {
            get { return _MaxStringLength; }
            set
            {
                _MaxStringLength = value;
                OnPropertyChanged(nameof(MaxStringLength));
            }
        }
    }
}
