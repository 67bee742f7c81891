/*
 * Holds the settings for a custom generator that works on three columns named by string: a start,
 * a difference and an end column. It also holds a data distribution, separate null percentages for
 * the start and end columns, numeric bounds, length bounds and precision, and two range flags.
 */
using SharedComponents.Common.Enums;
using SharedComponents.WpfEntities.Base;

namespace DataGenerator.Entities.CustomGenerators
{
    public class NumericRangeCustomGeneratorEntity : BaseWpfEntity
    {
        /// <summary>
        /// The three column names are plain auto-properties, so changing them does not call
        /// OnPropertyChanged, unlike the other settings.
        /// </summary>
        public string StartColumn { get; set; }
        public string DifferenceColumn { get; set; }
        public string EndColumn { get; set; }

        private DataDistribution _SelectedDistribution;
        public DataDistribution SelectedDistribution { get => _SelectedDistribution; set { _SelectedDistribution = value; OnPropertyChanged("SelectedDistribution"); } }

        /// <summary>
        /// The null percentages are ints and the value bounds are doubles. Nothing here checks
        /// ranges, so a value such as 150, or MinValue greater than MaxValue, is stored as given.
        /// </summary>
        private int _PercentOfNullsEnd;
        public int PercentOfNullsEnd { get => _PercentOfNullsEnd; set { _PercentOfNullsEnd = value; OnPropertyChanged("PercentOfNullsEnd"); } }

        private int _PercentOfNullsStart;
        public int PercentOfNullsStart { get => _PercentOfNullsStart; set { _PercentOfNullsStart = value; OnPropertyChanged("PercentOfNullsStart"); } }

        /// <summary>
        /// Kept as a plain flag. How it interacts with PercentOfNullsEnd is decided by whatever
        /// code reads this entity.
        /// </summary>
        private bool _NullIfStartIsNull;
        public bool NullIfStartIsNull { get => _NullIfStartIsNull; set { _NullIfStartIsNull = value; OnPropertyChanged("NullIfStartIsNull"); } }

        private double _MaxValue;
        public double MaxValue { get => _MaxValue; set { _MaxValue = value; OnPropertyChanged("MaxValue"); } }

        private double _MinValue;
        public double MinValue { get => _MinValue; set { _MinValue = value; OnPropertyChanged("MinValue"); } }

        private double _Precision;
        public double Precision { get => _Precision; set { _Precision = value; OnPropertyChanged("Precision"); } }


        /// <summary>
        /// The length bounds are doubles rather than ints, so fractional lengths can be stored, and
        /// MinLength is not kept below MaxLength.
        /// </summary>
        private double _MinLength;
        public double MinLength { get => _MinLength; set { _MinLength = value; OnPropertyChanged("MinLength"); } }

        private double _MaxLength;
        public double MaxLength { get => _MaxLength; set { _MaxLength = value; OnPropertyChanged("MaxLength"); } }

        private bool _FillFullRange;
        public bool FillFullRange { get => _FillFullRange; set { _FillFullRange = value; OnPropertyChanged("FillFullRange"); } }

        private bool _Overlaps;
        public bool Overlaps { get => _Overlaps; set { _Overlaps = value; OnPropertyChanged("Overlaps"); } }
    }
}
