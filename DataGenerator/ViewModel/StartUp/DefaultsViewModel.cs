/*
 * Backs the default-values modal window. It holds one change-notifying property per default
 * setting: numeric range, precision and scale, null and default percentages, hierarchy, binary,
 * time, date-time and string options. It also holds fixed option lists and the character-set and
 * regular-expression lists loaded from the database when the object is constructed.
 * FillDefaultValues copies a source of defaults into the properties. It resolves the two string
 * selections by id against the loaded lists, and their setters write the ids back. Members marked
 * JsonIgnore are skipped by Newtonsoft.Json, so serializing this object keeps the ids but not the
 * option lists or the selected character set.
 */
using DataGenerator.DataAccess.DefinedValues;
using DataGenerator.DataAccess.Models;
using DataGenerator.Helpers;
using DataGenerator.Resources.Languages;
using Newtonsoft.Json;
using SharedComponents.Common.Enums;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DataGenerator.ViewModel.StartUp
{
    public class DefaultsViewModel : BaseViewModel
    {
        /// <summary>
        /// Not filled by FillDefaultValues. It only drives NumericMinValue through
        /// UseNegativeValuesChanged.
        /// </summary>
        private bool _UseNegativeValues;
        private GeneratorOrder _DictionaryOrderType;
        private RegularExpression _StringSelectedRegularExpression;
        private CharacterSet _StringSelectedCharacterSet;
        private decimal _NumericMaxValue;
        private decimal _NumericMinValue;
        private int _NumericPrecision;
        private int _NumericScale;
        private GeneratorQuantity _ColumnGeneratorQuantityType;
        private GeneratorOrder _ColumnGeneratorOrderType;
        private int _DefaultPercentage;
        private int _NullPercentage;
        private int _StringRandomLengthWarning;
        private int _HierarchyPercentOfNullRoots;
        private int _HierarchyMaxNestingLevel;
        private int _HierarchyMaxNumberOfRoots;
        private int _BinaryMinSizeInKb;
        private int _BinaryMaxSizeInKb;
        private bool _BinaryReuseAndGenerateOnUpdate;
        private int _BinaryWarningUsageThreshold;
        private TimeSpan _TimeMaxValue;
        private TimeSpan _TimeMinValue;
        private DateTimePrecision _TimePrecision;
        private DateTimeOffset _DateTimeMinValue;
        private DateTimeOffset _DateTimeMaxValue;
        private bool _DateTimeExcludeWeekends;
        private bool _DateTimeTimeRestrictions;
        private DateTimePrecision _DateTimePrecision;
        private int _StringMinLength;
        private int _StringMaxLength;
        private int _StringLongestWord;
        private int _StringUseWhitespacesThreshold;
        private WhitespaceUsage _StringWhitespaceUsage;
        private bool _StringUseSpaces;
        private bool _StringUseTabs;
        private bool _StringUseNewLines;
        private int _StringCharacterSetId;
        private int _StringRegularExpressionId;

        /// <summary>
        /// Each of these fixed option lists is rebuilt on every read and excluded from JSON.
        /// </summary>
        [JsonIgnore]
        public List<GeneratorOrder> OrderItems => new List<GeneratorOrder>
        {
            GeneratorOrder.Random, GeneratorOrder.Ordered
        };

        [JsonIgnore]
        public List<GeneratorOrder> DictionaryOrderItems => new List<GeneratorOrder>
        {
            GeneratorOrder.Random, GeneratorOrder.Ordered
        };

        [JsonIgnore]
        public List<GeneratorQuantity> QuantityItems => new List<GeneratorQuantity>
        {
            GeneratorQuantity.Number, GeneratorQuantity.Percent
        };

        /// <summary>
        /// Same four choices as TimeViewModel.AllPrecisions.
        /// </summary>
        [JsonIgnore]
        public List<DateTimePrecision> TimePrecisionItems => new List<DateTimePrecision>
        {
            DateTimePrecision.Hours,
            DateTimePrecision.Minutes,
            DateTimePrecision.Seconds,
            DateTimePrecision.Milliseconds
        };

        /// <summary>
        /// Date-time columns get a different set: Milliseconds, Minutes and Days.
        /// </summary>
        [JsonIgnore]
        public List<DateTimePrecision> DateTimePrecisionItems => new List<DateTimePrecision>
        {
            DateTimePrecision.Milliseconds,
            DateTimePrecision.Minutes,
            DateTimePrecision.Days
        };

        [JsonIgnore]
        public List<WhitespaceUsage> StringWhitespaceUsageItems => new List<WhitespaceUsage>
        {
            WhitespaceUsage.None, WhitespaceUsage.First, WhitespaceUsage.AllLongWords, WhitespaceUsage.All
        };

        /// <summary>
        /// Filled in the constructor. It is empty when database initialization reported failure.
        /// </summary>
        [JsonIgnore]
        public List<CharacterSet> StringCharacterSetItems { get; set; }

        [JsonIgnore]
        public List<RegularExpression> StringRegularExpressionItems { get; set; }

        /// <summary>
        /// Not serialized. The setter recomputes NumericMinValue before announcing this property,
        /// so bound views see the new minimum first.
        /// </summary>
        [JsonIgnore]
        public bool UseNegativeValues
        {
            get => _UseNegativeValues;
            set
            {
                _UseNegativeValues = value;
                UseNegativeValuesChanged();
                OnPropertyChanged(nameof(UseNegativeValues));
            }
        }

        public GeneratorOrder DictionaryOrderType
        {
            get => _DictionaryOrderType;
            set
            {
                _DictionaryOrderType = value;
                OnPropertyChanged(nameof(DictionaryOrderType));
            }
        }

        /// <summary>
        /// Unlike StringSelectedCharacterSet, this property has no JsonIgnore. The selected object
        /// is serialized alongside StringRegularExpressionId, and the setter keeps that id in step.
        /// </summary>
        public RegularExpression StringSelectedRegularExpression
        {
            get => _StringSelectedRegularExpression;
            set
            {
                _StringSelectedRegularExpression = value;
                StringSelectedRegularExpressionChanged();
                OnPropertyChanged(nameof(StringSelectedRegularExpression));
            }
        }

        /// <summary>
        /// Only the id is persisted, through StringCharacterSetId, which the setter updates.
        /// </summary>
        [JsonIgnore]
        public CharacterSet StringSelectedCharacterSet
        {
            get => _StringSelectedCharacterSet;
            set
            {
                _StringSelectedCharacterSet = value;
                StringSelectedCharacterSetChanged();
                OnPropertyChanged(nameof(StringSelectedCharacterSet));
            }
        }

        /// <summary>
        /// Read by UseNegativeValuesChanged when the negative-values switch changes.
        /// </summary>
        public decimal NumericMaxValue
        {
            get => _NumericMaxValue;
            set
            {
                _NumericMaxValue = value;
                OnPropertyChanged(nameof(NumericMaxValue));
            }
        }

        /// <summary>
        /// Besides direct assignment, this is overwritten whenever UseNegativeValues is set.
        /// </summary>
        public decimal NumericMinValue
        {
            get => _NumericMinValue;
            set
            {
                _NumericMinValue = value;
                OnPropertyChanged(nameof(NumericMinValue));
            }
        }

        public int NumericPrecision
        {
            get => _NumericPrecision;
            set
            {
                _NumericPrecision = value;
                OnPropertyChanged(nameof(NumericPrecision));
            }
        }

        public int NumericScale
        {
            get => _NumericScale;
            set
            {
                _NumericScale = value;
                OnPropertyChanged(nameof(NumericScale));
            }
        }

        public GeneratorQuantity ColumnGeneratorQuantityType
        {
            get => _ColumnGeneratorQuantityType;
            set
            {
                _ColumnGeneratorQuantityType = value;
                OnPropertyChanged(nameof(ColumnGeneratorQuantityType));
            }
        }

        public GeneratorOrder ColumnGeneratorOrderType
        {
            get => _ColumnGeneratorOrderType;
            set
            {
                _ColumnGeneratorOrderType = value;
                OnPropertyChanged(nameof(ColumnGeneratorOrderType));
            }
        }

        public int DefaultPercentage
        {
            get => _DefaultPercentage;
            set
            {
                _DefaultPercentage = value;
                OnPropertyChanged(nameof(DefaultPercentage));
            }
        }

        public int NullPercentage
        {
            get => _NullPercentage;
            set
            {
                _NullPercentage = value;
                OnPropertyChanged(nameof(NullPercentage));
            }
        }

        public int StringRandomLengthWarning
        {
            get => _StringRandomLengthWarning;
            set
            {
                _StringRandomLengthWarning = value;
                OnPropertyChanged(nameof(StringRandomLengthWarning));
            }
        }

        public int HierarchyPercentOfNullRoots
        {
            get => _HierarchyPercentOfNullRoots;
            set
            {
                _HierarchyPercentOfNullRoots = value;
                OnPropertyChanged(nameof(HierarchyPercentOfNullRoots));
            }
        }

        public int HierarchyMaxNestingLevel
        {
            get => _HierarchyMaxNestingLevel;
            set
            {
                _HierarchyMaxNestingLevel = value;
                OnPropertyChanged(nameof(HierarchyMaxNestingLevel));
            }
        }

        public int HierarchyMaxNumberOfRoots
        {
            get => _HierarchyMaxNumberOfRoots;
            set
            {
                _HierarchyMaxNumberOfRoots = value;
                OnPropertyChanged(nameof(HierarchyMaxNumberOfRoots));
            }
        }

        public int BinaryMinSizeInKb
        {
            get => _BinaryMinSizeInKb;
            set
            {
                _BinaryMinSizeInKb = value;
                OnPropertyChanged(nameof(BinaryMinSizeInKb));
            }
        }

        public int BinaryMaxSizeInKb
        {
            get => _BinaryMaxSizeInKb;
            set
            {
                _BinaryMaxSizeInKb = value;
                OnPropertyChanged(nameof(BinaryMaxSizeInKb));
            }
        }

        public bool BinaryReuseAndGenerateOnUpdate
        {
            get => _BinaryReuseAndGenerateOnUpdate;
            set
            {
                _BinaryReuseAndGenerateOnUpdate = value;
                OnPropertyChanged(nameof(BinaryReuseAndGenerateOnUpdate));
            }
        }

        public int BinaryWarningUsageThreshold
        {
            get => _BinaryWarningUsageThreshold;
            set
            {
                _BinaryWarningUsageThreshold = value;
                OnPropertyChanged(nameof(BinaryWarningUsageThreshold));
            }
        }

        public TimeSpan TimeMaxValue
        {
            get => _TimeMaxValue;
            set
            {
                _TimeMaxValue = value;
                OnPropertyChanged(nameof(TimeMaxValue));
            }
        }

        public TimeSpan TimeMinValue
        {
            get => _TimeMinValue;
            set
            {
                _TimeMinValue = value;
                OnPropertyChanged(nameof(TimeMinValue));
            }
        }

        public DateTimePrecision TimePrecision
        {
            get => _TimePrecision;
            set
            {
                _TimePrecision = value;
                OnPropertyChanged(nameof(TimePrecision));
            }
        }

        public DateTimeOffset DateTimeMinValue
        {
            get => _DateTimeMinValue;
            set
            {
                _DateTimeMinValue = value;
                OnPropertyChanged(nameof(DateTimeMinValue));
            }
        }

        public DateTimeOffset DateTimeMaxValue
        {
            get => _DateTimeMaxValue;
            set
            {
                _DateTimeMaxValue = value;
                OnPropertyChanged(nameof(DateTimeMaxValue));
            }
        }

        public bool DateTimeExcludeWeekends
        {
            get => _DateTimeExcludeWeekends;
            set
            {
                _DateTimeExcludeWeekends = value;
                OnPropertyChanged(nameof(DateTimeExcludeWeekends));
            }
        }

        public bool DateTimeTimeRestrictions
        {
            get => _DateTimeTimeRestrictions;
            set
            {
                _DateTimeTimeRestrictions = value;
                OnPropertyChanged(nameof(DateTimeTimeRestrictions));
            }
        }

        public DateTimePrecision DateTimePrecision
        {
            get => _DateTimePrecision;
            set
            {
                _DateTimePrecision = value;
                OnPropertyChanged(nameof(DateTimePrecision));
            }
        }

        public int StringMinLength
        {
            get => _StringMinLength;
            set
            {
                _StringMinLength = value;
                OnPropertyChanged(nameof(StringMinLength));
            }
        }

        public int StringMaxLength
        {
            get => _StringMaxLength;
            set
            {
                _StringMaxLength = value;
                OnPropertyChanged(nameof(StringMaxLength));
            }
        }

        public int StringLongestWord
        {
            get => _StringLongestWord;
            set
            {
                _StringLongestWord = value;
                OnPropertyChanged(nameof(StringLongestWord));
            }
        }

        public int StringUseWhitespacesThreshold
        {
            get => _StringUseWhitespacesThreshold;
            set
            {
                _StringUseWhitespacesThreshold = value;
                OnPropertyChanged(nameof(StringUseWhitespacesThreshold));
            }
        }

        public WhitespaceUsage StringWhitespaceUsage
        {
            get => _StringWhitespaceUsage;
            set
            {
                _StringWhitespaceUsage = value;
                OnPropertyChanged(nameof(StringWhitespaceUsage));
            }
        }

        public bool StringUseSpaces
        {
            get => _StringUseSpaces;
            set
            {
                _StringUseSpaces = value;
                OnPropertyChanged(nameof(StringUseSpaces));
            }
        }

        public bool StringUseTabs
        {
            get => _StringUseTabs;
            set
            {
                _StringUseTabs = value;
                OnPropertyChanged(nameof(StringUseTabs));
            }
        }

        public bool StringUseNewLines
        {
            get => _StringUseNewLines;
            set
            {
                _StringUseNewLines = value;
                OnPropertyChanged(nameof(StringUseNewLines));
            }
        }

        /// <summary>
        /// Setting the id directly does not change StringSelectedCharacterSet. The link only runs
        /// from the selection to the id.
        /// </summary>
        public int StringCharacterSetId
        {
            get => _StringCharacterSetId;
            set
            {
                _StringCharacterSetId = value;
                OnPropertyChanged(nameof(StringCharacterSetId));
            }
        }

        /// <summary>
        /// Same one-way link as StringCharacterSetId, fed by
        /// StringSelectedRegularExpressionChanged.
        /// </summary>
        public int StringRegularExpressionId
        {
            get => _StringRegularExpressionId;
            set
            {
                _StringRegularExpressionId = value;
                OnPropertyChanged(nameof(StringRegularExpressionId));
            }
        }

        // methods

        public DefaultsViewModel()
        {
            // Reading Result blocks until the database initialization task finishes. A false
            // result leaves both lists empty, so later lookups find nothing.
            if (!App.DatabaseInitializationTask.Result)
            {
                StringCharacterSetItems = new List<CharacterSet>();
                StringRegularExpressionItems = new List<RegularExpression>();
            }
            else
            {
                // Loads all character sets and regular expressions once. The lists are not
                // refreshed afterwards.
                StringCharacterSetItems = new CharacterSetDal().GetAll();
                StringRegularExpressionItems = new RegularExpressionDal().GetAll();
            }
        }

        /// <summary>
        /// Assigns through the property setters, so each value raises PropertyChanged.
        /// NumericMaxValue is set before NumericMinValue, and UseNegativeValues is left unchanged.
        /// </summary>
        public void FillDefaultValues(StrategiesAndDefaults.IDefaultValues defaults)
        {
            StringRandomLengthWarning = defaults.StringRandomLengthWarning;

            NullPercentage = defaults.NullPercentage;
            DefaultPercentage = defaults.DefaultPercentage;

            DictionaryOrderType = defaults.DictionaryOrderType;

            ColumnGeneratorQuantityType = defaults.ColumnGeneratorQuantityType;
            ColumnGeneratorOrderType = defaults.ColumnGeneratorOrderType;

            NumericMaxValue = defaults.NumericMaxValue;
            NumericMinValue = defaults.NumericMinValue;
            NumericPrecision = defaults.NumericPrecision;
            NumericScale = defaults.NumericScale;

            BinaryReuseAndGenerateOnUpdate = defaults.BinaryReuseAndGenerateOnUpdate;
            BinaryMaxSizeInKb = defaults.BinaryMaxSizeInKb;
            BinaryMinSizeInKb = defaults.BinaryMinSizeInKb;
            BinaryWarningUsageThreshold = defaults.BinaryWarningUsageThreshold;

            HierarchyMaxNumberOfRoots = defaults.HierarchyMaxNumberOfRoots;
            HierarchyMaxNestingLevel = defaults.HierarchyMaxNestingLevel;
            HierarchyPercentOfNullRoots = defaults.HierarchyPercentOfNullRoots;

            TimeMinValue = defaults.TimeMinValue;
            TimeMaxValue = defaults.TimeMaxValue;
            TimePrecision = defaults.TimePrecision;

            StringMinLength = defaults.StringMinLength;
            StringMaxLength = defaults.StringMaxLength;
            StringLongestWord = defaults.StringLongestWord;
            StringUseWhitespacesThreshold = defaults.StringUseWhitespacesThreshold;
            StringWhitespaceUsage = defaults.StringWhitespaceUsage;
            StringUseSpaces = defaults.StringUseSpaces;
            StringUseTabs = defaults.StringUseTabs;
            StringUseNewLines = defaults.StringUseNewLines;

            if (StringRegularExpressionItems != null)
            {//after update to new default values there is no regular expression "All chars"
                // Looks the item up by id and falls back to the first item. For example, id 7
                // missing from the list selects the first item, and StringRegularExpressionId
                // becomes that item's id, not 7. An empty list gives null and id 0.
                StringSelectedRegularExpression = StringRegularExpressionItems.FirstOrDefault(x => x.Id == defaults.StringRegularExpressionId)
                    ?? StringRegularExpressionItems.FirstOrDefault();
            }

            if (StringCharacterSetItems != null)
            {//after update to new default values there is no charset "All chars"
                // Same lookup and fallback as above, storing the resolved id in
                // StringCharacterSetId.
                StringSelectedCharacterSet = StringCharacterSetItems.FirstOrDefault(x => x.Id == defaults.StringCharacterSetId)
                    ?? StringCharacterSetItems.FirstOrDefault();
            }

            DateTimePrecision = defaults.DateTimePrecision;
            DateTimeTimeRestrictions = defaults.DateTimeTimeRestrictions;
            DateTimeExcludeWeekends = defaults.DateTimeExcludeWeekends;
            DateTimeMaxValue = defaults.DateTimeMaxValue;
            DateTimeMinValue = defaults.DateTimeMinValue;
        }

        /// <summary>
        /// Sets the title and a fixed 900 by 600 size for the modal window after base
        /// initialization.
        /// </summary>
        protected override void InitializeModalWindow()
        {
            base.InitializeModalWindow();
            ModalTitle = Languages.titleDefaultValues;
            ModalWidth = 900;
            ModalHeigth = 600;
        }

        private void UseNegativeValuesChanged()
        {
            // A maximum of zero or below leaves the minimum untouched.
            if (NumericMaxValue <= 0)
            {
                return;
            }

            if (UseNegativeValues)
            {
                // Mirrors the maximum. For example, a maximum of 100 gives a minimum of -100, and
                // switching the option off sets the minimum to 0.
                NumericMinValue = -NumericMaxValue;
            }
            else
            {
                NumericMinValue = 0;
            }
        }

        private void StringSelectedRegularExpressionChanged()
        {
            // A null selection stores 0 as the id.
            StringRegularExpressionId = StringSelectedRegularExpression?.Id ?? 0;
        }

        private void StringSelectedCharacterSetChanged()
        {
            // A null selection stores 0 as the id.
            StringCharacterSetId = StringSelectedCharacterSet?.Id ?? 0;
        }
    }
}
