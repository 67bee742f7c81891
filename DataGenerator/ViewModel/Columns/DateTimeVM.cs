/*
 * Column view model for Date, SmallDateTime, DateTime, DateTime2 and DateTimeOffset columns. It
 * offers six generator templates, with random as the default, and holds a precision and an offset
 * flag that persist through DateTimeConfigurationEntity. The constructor fills AllPrecisions from
 * the column type, picks a starting precision, and shows the offset only for DateTimeOffset
 * columns. Precision and offset together drive the per-record size estimate, and GetMinValue and
 * GetMaxValue give the range for each type. Any other column type makes the constructor throw
 * NotSupportedException.
 */
using DataGenerator.Entities.Configuration;
using DataGenerator.Entities.Configuration.Columns;
using DataGenerator.Helpers;
using DataGenerator.ViewModel.Details;
using DataGenerator.ViewModel.Generators.DateTimeGen;
using SharedComponents.Common.Enums;
using SharedComponents.WpfEntities;
using System;
using System.Collections.Generic;

namespace DataGenerator.ViewModel.Columns
{
    public class DateTimeViewModel : ColumnDetailViewModel
    {
        public DateTimeViewModel(ColumnWpfEntity column)
            : base(column)
        {
            // This must run before anything reads SelectedPrecision; it throws for unsupported
            // column types, so construction fails for them.
            FillPrecisionTypes();
            // The offset display follows the column type here, but SetConfiguration may later
            // overwrite it with a stored value.
            this.ShowOffset = column.Type == ColumnDataType.DateTimeOffset;
        }

        #region DateTimeOffset

        private bool _ShowOffset;

        private DateTimePrecision _SelectedPrecision;

        protected override List<GeneratorTemplate> AllGeneratorTemplatesInternal
        {
            get
            {
                List<GeneratorTemplate> templates = new List<GeneratorTemplate>
                {
                        new DateTimeFromColumnGeneratorViewModel(this).TemplateDetails,
                        new DateTimeDictionaryGeneratorViewModel(this).TemplateDetails,
                        new DateTimeFixedValueGeneratorViewModel(this).TemplateDetails,
                        new DateTimeNowGeneratorViewModel(this).TemplateDetails,
                        new DateTimeIntervalGeneratorViewModel(this).TemplateDetails,
                        new DateTimeRandomGeneratorViewModel(this).TemplateDetails
                };

                return templates;
            }
        }

        public override GeneratorTemplate DefaultGeneratorTemplate => GetDefaultGeneratorTemplate<DateTimeRandomGeneratorViewModel>();

        /// <summary>
        /// Precisions the column may offer. FillPrecisionTypes sets the list once, and it is never
        /// empty afterwards, because every supported type adds at least one entry.
        /// </summary>
        public List<DateTimePrecision> AllPrecisions { get; set; }

        public bool ShowOffset
        {
            get { return _ShowOffset; }
            set
            {
                _ShowOffset = value;
                OnPropertyChanged("ShowOffset");
            }
        }

        public DateTimePrecision SelectedPrecision
        {
            get { return _SelectedPrecision; }
            set
            {
                _SelectedPrecision = value;
                OnPropertyChanged("SelectedPrecision");
            }
        }

        /// <summary>
        /// Stores precision and offset flag; SetConfiguration restores both.
        /// </summary>
        public override ColumnConfigurationEntity GetConfigurationEntity() => new DateTimeConfigurationEntity()
        {
            ShowOffset = this.ShowOffset,
            SelectedPrecision = this.SelectedPrecision,
        };

        public override void SetConfiguration(DetailConfigurationEntity configuration)
        {
            base.SetConfiguration(configuration);

            DateTimeConfigurationEntity config = configuration as DateTimeConfigurationEntity;
            // A configuration of another type keeps the precision and offset chosen by the
            // constructor.
            if (config == null)
            {
                return;
            }

            this.SelectedPrecision = config.SelectedPrecision;
            this.ShowOffset = config.ShowOffset;
        }

        /// <summary>
        /// A base size chosen by precision, plus 4 when the offset is shown; unlisted precisions
        /// give 0. Example: Milliseconds with offset gives 14 + 4 = 18, and Days without offset
        /// gives 8.
        /// </summary>
        public int CalculateAverageDateTimeRecordSizeIncludingPrecision()
        {
            int averageDateTimeSize;
            switch (SelectedPrecision)
            {
                case DateTimePrecision.OneHundredNanoseconds:
                    averageDateTimeSize = 22;
                    break;
                case DateTimePrecision.Microseconds:
                    averageDateTimeSize = 17;
                    break;
                case DateTimePrecision.Milliseconds:
                    averageDateTimeSize = 14;
                    break;
                case DateTimePrecision.Minutes:
                    averageDateTimeSize = 11;
                    break;
                case DateTimePrecision.Days:
                    averageDateTimeSize = 8;
                    break;
                default:
                    averageDateTimeSize = 0;
                    break;
            }

            if (ShowOffset)
            {
                averageDateTimeSize += 4;
            }

            return averageDateTimeSize;
        }

        /// <summary>
        /// Upper bound for each column type, built as a DateTime and implicitly converted to
        /// DateTimeOffset; types other than the five listed throw NotSupportedException.
        /// </summary>
        public DateTimeOffset? GetMaxValue()
        {
            switch (Column.Type)
            {
                case ColumnDataType.Date:
                    return new DateTime(9999, 12, 30);

                case ColumnDataType.SmallDateTime:
                    return new DateTime(2079, 6, 5);

                case ColumnDataType.DateTime:
                    return new DateTime(9999, 12, 30);

                case ColumnDataType.DateTime2:
                    return new DateTime(9999, 12, 30, 23, 59, 59);

                case ColumnDataType.DateTimeOffset:
                    return new DateTime(9999, 12, 30, 23, 59, 59);

                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Lower bound for each column type; it supports the same five types as GetMaxValue and
        /// throws for any other.
        /// </summary>
        public DateTimeOffset? GetMinValue()
        {
            switch (Column.Type)
            {
                case ColumnDataType.Date:
                    return new DateTime(1, 1, 2);

                case ColumnDataType.SmallDateTime:
                    return new DateTime(1900, 1, 2);

                case ColumnDataType.DateTime:
                    return new DateTime(1753, 1, 2);

                case ColumnDataType.DateTime2:
                    return new DateTime(1, 1, 2);

                case ColumnDataType.DateTimeOffset:
                    return new DateTime(1, 1, 2);

                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Sets AllPrecisions for the column type, then selects the application default precision
        /// if the type offers it, otherwise the first one listed. Example: a Date column lists only
        /// Days, so it always ends up with Days.
        /// </summary>
        private void FillPrecisionTypes()
        {
            switch (Column.Type)
            {
                case ColumnDataType.Date:
                    AllPrecisions = new List<DateTimePrecision>
                    {
                            DateTimePrecision.Days
                    };
                    break;

                case ColumnDataType.SmallDateTime:
                    AllPrecisions = new List<DateTimePrecision>
                    {
                            DateTimePrecision.Milliseconds,
                            DateTimePrecision.Minutes,
                            DateTimePrecision.Days
                    };
                    break;

                // These three types share the same three precisions.
                case ColumnDataType.DateTime:
                case ColumnDataType.DateTime2:
                case ColumnDataType.DateTimeOffset:
                    AllPrecisions = new List<DateTimePrecision>
                {
                    DateTimePrecision.Milliseconds,
                    DateTimePrecision.Minutes,
                    DateTimePrecision.Days
                };
                    break;

                default:
                    throw new NotSupportedException();
            }

            if (AllPrecisions.Contains(DefaultValues.DateTimePrecision))
            {
                SelectedPrecision = DefaultValues.DateTimePrecision;
            }
            else
            {
                SelectedPrecision = AllPrecisions[0];
            }
        }

        #endregion DateTimeOffset
    }
}
