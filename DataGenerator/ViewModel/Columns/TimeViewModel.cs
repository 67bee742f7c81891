/*
 * Provides the column-detail view model for time columns. It lists the time generator templates,
 * defaults to the random generator, and keeps a selected precision that is saved to and restored
 * from a TimeConfigurationEntity. The constructor fills the precision options and the default
 * before any configuration is applied. SetConfiguration can then overwrite that precision, and the
 * selected value also drives the average record-size estimate.
 */
using DataGenerator.Entities.Configuration;
using DataGenerator.Entities.Configuration.Columns;
using DataGenerator.Helpers;
using DataGenerator.ViewModel.Generators.Base;
using DataGenerator.ViewModel.Generators.TimeGen;
using SharedComponents.Common.Enums;
using SharedComponents.WpfEntities;
using System;
using System.Collections.Generic;

namespace DataGenerator.ViewModel.Columns
{
    public class TimeViewModel : Details.ColumnDetailViewModel
    {
        /// <summary>
        /// Backing field for SelectedPrecision. It is written only through the property setter, so
        /// every change raises PropertyChanged.
        /// </summary>
        private DateTimePrecision _SelectedPrecision;

        protected override List<GeneratorTemplate> AllGeneratorTemplatesInternal => new List<GeneratorTemplate>
        {
            new TimeFromColumnGeneratorViewModel(this).TemplateDetails,
            new TimeDictionaryGeneratorViewModel(this).TemplateDetails,
            new TimeFixedValueGeneratorViewModel(this).TemplateDetails,
            new TimeNowGeneratorViewModel(this).TemplateDetails,
            new TimeRandomGeneratorViewModel(this).TemplateDetails
        };

        public override GeneratorTemplate DefaultGeneratorTemplate => GetDefaultGeneratorTemplate<TimeRandomGeneratorViewModel>();

        /// <summary>
        /// Options offered for the precision choice, built in the constructor by
        /// FillPrecisionTypes.
        /// </summary>
        public List<DateTimePrecision> AllPrecisions { get; set; }

        public DateTimePrecision SelectedPrecision
        {
            get => _SelectedPrecision;
            set
            {
                _SelectedPrecision = value;
                OnPropertyChanged(nameof(SelectedPrecision));
            }
        }

        // methods

        public TimeViewModel(ColumnWpfEntity column) : base(column)
        {
            FillPrecisionTypes();
        }

        /// <summary>
        /// The returned entity carries only SelectedPrecision, and the base implementation is not
        /// called here.
        /// </summary>
        public override ColumnConfigurationEntity GetConfigurationEntity()
        {
            return new TimeConfigurationEntity
            {
                SelectedPrecision = SelectedPrecision
            };
        }

        /// <summary>
        /// Base settings are applied first. The precision is restored only when the configuration
        /// is a TimeConfigurationEntity, and any other type keeps the current precision.
        /// </summary>
        public override void SetConfiguration(DetailConfigurationEntity configuration)
        {
            base.SetConfiguration(configuration);

            if (!(configuration is TimeConfigurationEntity timeConfiguration))
            {
                return;
            }

            SelectedPrecision = timeConfiguration.SelectedPrecision;
        }

        /// <summary>
        /// Calculates record size based on selected precision.
        /// </summary>
        /// <returns>Average length based on <see cref="SelectedPrecision"/></returns>
        public int CalculateAverageDateTimeRecordSizeIncludingPrecision()
        {
            // Milliseconds has no case here, so it falls to the default branch and returns 0, as
            // DateBeginning does. MinutesBeginning and DateBeginning are not in AllPrecisions, so
            // they only arrive through a configuration.
            switch (SelectedPrecision)
            {
                case DateTimePrecision.Hours: return 12;
                case DateTimePrecision.MinutesBeginning: return 8;
                case DateTimePrecision.Minutes: return 5;
                case DateTimePrecision.Seconds: return 2;

                case DateTimePrecision.DateBeginning:
                default: return 0;
            };
        }

        public TimeSpan? GetMaxValue()
        {
            // Fixed upper bound of 23:59:59.999, one millisecond short of a full day, whatever the
            // column.
            return new TimeSpan(0, 23, 59, 59, 999);
        }

        public TimeSpan? GetMinValue()
        {
            return TimeSpan.Zero;
        }

        private void FillPrecisionTypes()
        {
            AllPrecisions = new List<DateTimePrecision>
            {
                DateTimePrecision.Hours,
                DateTimePrecision.Minutes,
                DateTimePrecision.Seconds,
                DateTimePrecision.Milliseconds
            };
            // Goes through the setter, so PropertyChanged fires during construction.
            SelectedPrecision = DefaultValues.TimePrecision;
        }
    }
}
