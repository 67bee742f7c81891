/*
 * Defines the settings entities for the built-in generators. BaseGeneratorEntity carries the
 * generator type, row share and data source. NullAndDefaultEntity adds null and default
 * percentages and is the base of most generators. The hierarchy and identity generators derive
 * directly from BaseGeneratorEntity and have no null or default settings. Numeric settings are
 * mostly kept as strings, so parsing and range checks happen wherever they are consumed.
 */
using System;
using System.Diagnostics;
using SharedComponents.Common.Enums;
using SharedComponents.WpfEntities.Base;

namespace DataGenerator.Entities.Generators
{
    /// <summary>
    /// GeneratorType, PercentOfRows and NumberOfRows are auto-properties and do not call
    /// OnPropertyChanged. Only Source calls it.
    /// </summary>
    public class BaseGeneratorEntity : BaseWpfEntity
    {
        public string GeneratorType { get; set; }

        /// <summary>
        /// Both row settings are nullable, and nothing here prevents both from being set at once.
        /// </summary>
        public int? PercentOfRows { get; set; }
        public int? NumberOfRows { get; set; }

        private DataSource? _Source;
        public DataSource? Source { get => _Source; set { _Source = value; OnPropertyChanged("Source"); } }
    }

    public class BinaryFixedPathEntity : NullAndDefaultEntity
    {
        private string _FixedPath;
        public string FixedPath { get => _FixedPath; set { _FixedPath = value; OnPropertyChanged("FixedPath"); } }
    }

    /// <summary>
    /// Sizes and the reuse count are strings, so a value such as "abc" is stored as-is.
    /// </summary>
    public class BinaryRandomEntity : NullAndDefaultEntity
    {
        private string _MinSize;
        public string MinSize { get => _MinSize; set { _MinSize = value; OnPropertyChanged("MinSize"); } }

        private string _MaxSize;
        public string MaxSize { get => _MaxSize; set { _MaxSize = value; OnPropertyChanged("MaxSize"); } }

        private string _NumberOfFilesForReuse;
        public string NumberOfFilesForReuse { get => _NumberOfFilesForReuse; set { _NumberOfFilesForReuse = value; OnPropertyChanged("NumberOfFilesForReuse"); } }
    }

    /// <summary>
    /// Adds no settings of its own. The type alone selects the generator, which uses only the
    /// inherited null, default and row settings.
    /// </summary>
    public class BoolRandomEntity : NullAndDefaultEntity
    {
    }

    /// <summary>
    /// StartFrom may be null, and Interval may be zero or negative, since no check is made here.
    /// </summary>
    public class DateTimeIntervalEntity : NullAndDefaultEntity
    {
        private DateTimeOffset? _StartFrom;
        public DateTimeOffset? StartFrom { get => _StartFrom; set { _StartFrom = value; OnPropertyChanged("StartFrom"); } }

        private int _Interval;
        public int Interval { get => _Interval; set { _Interval = value; OnPropertyChanged("Interval"); } }

        private DateTimeIntervalType _SelectedIntervalType;
        public DateTimeIntervalType SelectedIntervalType { get => _SelectedIntervalType; set { _SelectedIntervalType = value; OnPropertyChanged("SelectedIntervalType"); } }
    }

    /// <summary>
    /// The two flags are independent, and nothing here stops both or neither from being set.
    /// </summary>
    public class DateTimeNowEntity : NullAndDefaultEntity
    {
        private bool _UseLocalNow;
        public bool UseLocalNow { get => _UseLocalNow; set { _UseLocalNow = value; OnPropertyChanged("UseLocalNow"); } }

        private bool _UseUtcNow;
        public bool UseUtcNow { get => _UseUtcNow; set { _UseUtcNow = value; OnPropertyChanged("UseUtcNow"); } }
    }

    public class DateTimeRandomEntity : NullAndDefaultEntity
    {
        private bool _ExcludeWeekends;
        public bool ExcludeWeekends { get => _ExcludeWeekends; set { _ExcludeWeekends = value; OnPropertyChanged("ExcludeWeekends"); } }

        private bool _TimeRestrictions;
        public bool TimeRestrictions { get => _TimeRestrictions; set { _TimeRestrictions = value; OnPropertyChanged("TimeRestrictions"); } }

        /// <summary>
        /// The bounds are nullable, and their order is not enforced.
        /// </summary>
        private DateTimeOffset? _MinValue;
        public DateTimeOffset? MinValue { get => _MinValue; set { _MinValue = value; OnPropertyChanged("MinValue"); } }

        private DateTimeOffset? _MaxValue;
        public DateTimeOffset? MaxValue { get => _MaxValue; set { _MaxValue = value; OnPropertyChanged("MaxValue"); } }
    }
    /// <summary>
    /// Only IsOrderImportant and IsRandom call OnPropertyChanged. SelectedDictionaryId,
    /// UseDistinctValues, HideEmptyValues and Name are auto-properties.
    /// </summary>
    [DebuggerDisplay("{Name}")]
    public class DictionaryEntity : NullAndDefaultEntity
    {
        private bool _IsOrderImportant;
        public bool IsOrderImportant { get => _IsOrderImportant; set { _IsOrderImportant = value; OnPropertyChanged("IsOrderImportant"); } }

        private bool _IsRandom;
        public bool IsRandom { get => _IsRandom; set { _IsRandom = value; OnPropertyChanged("IsRandom"); } }

        public int SelectedDictionaryId { get; set; }

        public bool UseDistinctValues { get; set; }

        public bool HideEmptyValues { get; set; }

        public string Name { get; set; }
    }

    public class FixedEntity : NullAndDefaultEntity
    {
        private string _FixedValue;
        /// <summary>
        /// Virtual so a derived entity can override how the fixed value is read or stored.
        /// </summary>
        public virtual string FixedValue { get => _FixedValue; set { _FixedValue = value; OnPropertyChanged("FixedValue"); } }
    }

    /// <summary>
    /// Derives from BaseGeneratorEntity rather than NullAndDefaultEntity, so it has its own null
    /// share for roots instead of the generic null and default percentages.
    /// </summary>
    public class ForeignKeyRandomHierarchyEntity : BaseGeneratorEntity
    {
        private int _PercentOfNullRoots;
        public int PercentOfNullRoots { get => _PercentOfNullRoots; set { _PercentOfNullRoots = value; OnPropertyChanged("PercentOfNullRoots"); } }

        private int _MaxNumberOfRoots;
        public int MaxNumberOfRoots { get => _MaxNumberOfRoots; set { _MaxNumberOfRoots = value; OnPropertyChanged("MaxNumberOfRoots"); } }

        private int _MaxNestingLevel;
        public int MaxNestingLevel { get => _MaxNestingLevel; set { _MaxNestingLevel = value; OnPropertyChanged("MaxNestingLevel"); } }
    }

    /// <summary>
    /// Like BoolRandomEntity, it carries no settings beyond the inherited ones.
    /// </summary>
    public class ForeignKeyReusePkValuesEntity : NullAndDefaultEntity
    {
    }

    public class IntFunctionEntity : NullAndDefaultEntity
    {
        private string _Function;
        public string Function { get => _Function; set { _Function = value; OnPropertyChanged("Function"); } }

        private string _Start;
        public string Start { get => _Start; set { _Start = value; OnPropertyChanged("Start"); } }

        private string _Step;
        public string Step { get => _Step; set { _Step = value; OnPropertyChanged("Step"); } }
    }
    
    /// <summary>
    /// Carries no settings beyond the inherited ones.
    /// </summary>
    public class GuidRandomEntity : NullAndDefaultEntity
    {
    }

    /// <summary>
    /// Seed and Step are strings and also skip the null and default settings.
    /// </summary>
    public class IdentitySeedAndStepEntity : BaseGeneratorEntity
    {
        private string _Seed;
        public string Seed { get => _Seed; set { _Seed = value; OnPropertyChanged("Seed"); } }

        private string _Step;
        public string Step { get => _Step; set { _Step = value; OnPropertyChanged("Step"); } }
    }

    public class IntRandomEntity : NullAndDefaultEntity
    {
        private string _MinValue;
        public string MinValue { get => _MinValue; set { _MinValue = value; OnPropertyChanged("MinValue"); } }

        private string _MaxValue;
        public string MaxValue { get => _MaxValue; set { _MaxValue = value; OnPropertyChanged("MaxValue"); } }
    }

    /// <summary>
    /// Both percentages are strings, so a value such as "50" has to be parsed by the generator that
    /// reads it.
    /// </summary>
    public class NullAndDefaultEntity : BaseGeneratorEntity
    {
        private string _PercentOfNullValues;
        public string PercentOfNullValues { get => _PercentOfNullValues; set { _PercentOfNullValues = value; OnPropertyChanged("PercentOfNullValues"); } }

        private string _PercentOfDefaultValues;
        public string PercentOfDefaultValues { get => _PercentOfDefaultValues; set { _PercentOfDefaultValues = value; OnPropertyChanged("PercentOfDefaultValues"); } }
    }

    /// <summary>
    /// Reuses Function, Start and Step from IntFunctionEntity, and adds Precision and Scale as
    /// strings.
    /// </summary>
    public class NumericFunctionEntity : IntFunctionEntity
    {
        private string _Precision;
        public string Precision { get => _Precision; set { _Precision = value; OnPropertyChanged("Precision"); } }

        private string _Scale;
        public string Scale { get => _Scale; set { _Scale = value; OnPropertyChanged("Scale"); } }
    }

    /// <summary>
    /// All four numeric settings are strings, and no ordering between MinValue and MaxValue is
    /// enforced here.
    /// </summary>
    public class NumericRandomEntity : NullAndDefaultEntity
    {
        private string _Precision;
        public string Precision { get => _Precision; set { _Precision = value; OnPropertyChanged("Precision"); } }

        private string _Scale;
        public string Scale { get => _Scale; set { _Scale = value; OnPropertyChanged("Scale"); } }

        private string _MinValue;
        public string MinValue { get => _MinValue; set { _MinValue = value; OnPropertyChanged("MinValue"); } }

        private string _MaxValue;
        public string MaxValue { get => _MaxValue; set { _MaxValue = value; OnPropertyChanged("MaxValue"); } }
    }
}
