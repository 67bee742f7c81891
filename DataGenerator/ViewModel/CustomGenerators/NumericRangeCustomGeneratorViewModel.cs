/*
 * Generates numeric ranges row by row into start and end columns, with an optional difference
 * column. Each range length is drawn between MinLength and MaxLength using the chosen
 * distribution. The settings live in the Data entity of the generic base: GetConfigurationEntity
 * adds the column names to them, and SetConfiguration restores them and reselects the columns by
 * name. When ranges may not overlap, _previousEnd chains each row's start to the previous row's
 * end until ClearGeneratedData resets it. Changing the start or end column updates the visibility
 * of the null options, and the indexer validates MinLength and MaxLength.
 */
using DataGenerator.Common.Enums;
using DataGenerator.Common.Helper;
using SharedComponents.Common.Helpers;
using DataGenerator.Entities.CustomGenerators;
using DataGenerator.Resources.Languages;
using DataGenerator.ViewModel.Common;
using DataGenerator.ViewModel.Details;
using DataGenerator.ViewModel.Generators.Base;
using SharedComponents.Common.Enums;
using SharedComponents.DataContainers.Common;
using SharedComponents.WpfEntities;
using SharedComponents.WpfEntities.Base;
using SharedComponents.WpfEntities.Validations;
using System;
using System.Collections.Generic;
using System.Windows;

namespace DataGenerator.ViewModel.CustomGenerators
{
    public class NumericRangeCustomGeneratorViewModel : BaseCustomGeneratorViewModel<NumericRangeCustomGeneratorEntity>
    {
        #region Properties

        /// <summary>
        /// Holds the rounded end of the last generated row, which becomes the next start when
        /// ranges may not overlap; it is null before the first row and after ClearGeneratedData.
        /// </summary>
        private double? _previousEnd;

        public override string GeneratorName => Languages.cgNumericRange;
        public override string Description => Languages.cgNumericRangeDesc;
        public SelectColumnViewModel StartColumnVM {get;set;}
        public SelectColumnViewModel EndColumnVM {get;set;}
        public SelectColumnViewModel  DifferenceColumnVM {get;set;}
        /// <summary>
        /// A new list is built every time the property is read.
        /// </summary>
        public List<DataDistribution> DistributionItems => new List<DataDistribution> {
                 DataDistribution.Uniform,
                DataDistribution.Normal,
                DataDistribution.LeftTail,
                DataDistribution.RightTail
        };

        private Visibility _NullEndIfStartNullVisibility;
        public Visibility NullEndIfStartNullVisibility {
            get => _NullEndIfStartNullVisibility;
            set {
                _NullEndIfStartNullVisibility = value;
                OnPropertyChanged(nameof(NullEndIfStartNullVisibility));
            }
        }

        private Visibility _NullEndVisibility;
        public Visibility NullEndVisibility {
            get => _NullEndVisibility;
            set {
                _NullEndVisibility = value;
                OnPropertyChanged(nameof(NullEndVisibility));
            }
        }

        private Visibility _NullStartVisibility;
        public Visibility NullStartVisibility {
            get => _NullStartVisibility;
            set {
                _NullStartVisibility = value;
                OnPropertyChanged(nameof(NullStartVisibility));
            }
        }


        #endregion Properties

        #region Constructors

        /// <summary>
        /// Defaults are lengths from 100 to 1000, overlapping ranges and a uniform distribution;
        /// the handler sends Data's property validation to this view model's indexer.
        /// </summary>
        public NumericRangeCustomGeneratorViewModel() {
            Data.MinLength = DefaultMinRangeLength;
            Data.MaxLength = DefaultMaxRangeLength;

            Data.Overlaps = true;
            Data.SelectedDistribution = DataDistribution.Uniform;
            Data.ValidationFunctionHandler = propertyName => this[propertyName];
        }

        #endregion Constructors

        #region Methods

        public override void SetConfiguration(string data) {
            base.SetConfiguration(data);
            // The handler is assigned again after loading so that Data still validates through
            // this indexer.
            Data.ValidationFunctionHandler = propertyName => this[propertyName];
            StartColumnVM.SelectColumnByName(Data.StartColumn);
            EndColumnVM.SelectColumnByName(Data.EndColumn);
            DifferenceColumnVM.SelectColumnByName(Data.DifferenceColumn);
        }

        protected override NumericRangeCustomGeneratorEntity GetConfigurationEntity() {
            var configuration = base.GetConfigurationEntity();
            configuration.StartColumn = StartColumnVM.SelectedColumn?.Name;
            configuration.EndColumn = EndColumnVM.SelectedColumn?.Name;
            configuration.DifferenceColumn = DifferenceColumnVM.SelectedColumn?.Name;
            return configuration;
        }

        public override void FillRowData(RowEntity row) {
            // Start is rounded to the start column's scale before the length is added, and the sum
            // is then rounded to the end column's scale.
            double start = Round(StartColumnVM, GetStartValue());
            double end = Round(EndColumnVM, start + GetRangeLength());
            // The generated end is stored even if the end value is set to null below, so chaining
            // goes on from the number itself.
            _previousEnd = end;

            double? startValue = IsNullValue(StartColumnVM, Data.PercentOfNullsStart) ? null : start;
            // If start came out null and NullIfStartIsNull is set, 100 is passed, and since
            // Rand.Next(100) is always below 100, a nullable end column also gets null.
            double? endValue = IsNullValue(EndColumnVM, startValue == null && Data.NullIfStartIsNull ? 100 : Data.PercentOfNullsEnd) ? null : end;

            row[StartColumnVM.SelectedColumn].Value = startValue?.ToString();
            row[EndColumnVM.SelectedColumn].Value = endValue?.ToString();
            FillDifferenceColumn(row, startValue, endValue);
        }

        public override void ClearGeneratedData() {
            // Resets chaining, so the next set of non-overlapping ranges starts at MinValue again.
            _previousEnd = null;
        }

        public override void InitializeGenerator(TableWpfEntity table, DataGeneratorWpfEntity dataGeneratorData) {
            base.InitializeGenerator(table, dataGeneratorData);
            PrepareColumnSelectors();
        }

        private void FillDifferenceColumn(RowEntity row, double? start, double? end) {
            // safety, if it is not selected, we do nothing
            if (string.IsNullOrEmpty(DifferenceColumnVM.SelectedColumn?.Name))
                return;

            // Start or End are null, so we cannot calculate the difference correctly
            if (start == null || end == null)
            {
                // The difference column still gets a value, "0", instead of null, when either end
                // is missing.
                row[DifferenceColumnVM.SelectedColumn].Value = "0";
                return;
            }

            // Calculate difference
            var diff = end.Value - start.Value;

            // The difference is rounded to the difference column's scale; for example, 12.5 -
            // 10.25 = 2.25 at scale 1 gives 2.2, because Math.Round rounds halves to even by
            // default.
            row[DifferenceColumnVM.SelectedColumn].Value = RoundToValidValue(DifferenceColumnVM, diff);
        }

        private string RoundToValidValue(SelectColumnViewModel columnVM, double diff) {
            return Round(columnVM, diff).ToString();
        }

        /// <summary>
        /// Ranges that may overlap start anywhere between min and max value, the others follow each other from min value
        /// </summary>
        private double GetStartValue() {
            // The first row starts at MinValue and later rows start where the previous one ended.
            // For example, with MinValue 0 and lengths of 100, starts are 0, 100, 200 and so on,
            // and they are not capped at MaxValue.
            if (!Data.Overlaps)
                return _previousEnd ?? Data.MinValue;

            // Overlapping ranges start uniformly in [MinValue, MaxValue).
            return Data.MinValue + Rand.NextDouble() * (Data.MaxValue - Data.MinValue);
        }

        private double GetRangeLength() {
            // position lies in [0, 1) and is mapped onto the length range at the end.
            double position = Rand.NextDouble();
            switch (Data.SelectedDistribution) {
                case DataDistribution.Normal:
                    // The mean of three uniform draws gathers around 0.5, which gives a rough bell
                    // shape.
                    position = (position + Rand.NextDouble() + Rand.NextDouble()) / 3;
                    break;
                case DataDistribution.LeftTail:
                    // 1 - p² pushes position toward 1, so long ranges are more common; p = 0.5
                    // gives 0.75.
                    position = 1 - position * position;
                    break;
                case DataDistribution.RightTail:
                    // p² pushes position toward 0, so short ranges are more common; p = 0.5 gives
                    // 0.25.
                    position = position * position;
                    break;
            }
            // Example: MinLength 100, MaxLength 1000 and position 0.25 give 100 + 0.25 × 900 =
            // 325.
            return Data.MinLength + position * (Data.MaxLength - Data.MinLength);
        }

        private bool IsNullValue(SelectColumnViewModel columnVM, int percentOfNulls) {
            // A non-nullable column never gets null. Rand.Next(100) returns 0 to 99, so 0 percent
            // never gives null, 100 always does, and 30 does about three times in ten.
            return columnVM.SelectedColumn.IsNullable && Rand.Next(100) < percentOfNulls;
        }

        /// <summary>
        /// Rounds to the scale of the column (at most 15 digits; float and real are not rounded)
        /// </summary>
        private double Round(SelectColumnViewModel columnVM, double value) {
            ColumnWpfEntity column = columnVM.SelectedColumn;
            // Float and Real columns keep full precision.
            if (column.Type == ColumnDataType.Float || column.Type == ColumnDataType.Real)
                return value;

            // Math.Round accepts at most 15 digits, hence the cap; for example, at scale 2,
            // 3.14159 becomes 3.14.
            return Math.Round(value, Math.Min(column.Scale, 15));
        }

        private void PrepareColumnSelectors() {
            // All three selectors accept number columns; the difference selector passes false as
            // the third argument, while start and end pass true.
            StartColumnVM = new SelectColumnViewModel(this, ColumnDataType.Number, true);
            EndColumnVM = new SelectColumnViewModel(this, ColumnDataType.Number, true);
            DifferenceColumnVM = new SelectColumnViewModel(this, ColumnDataType.Number, false);

            // Each selector is linked to the other two through AddAlreadySelectedColumns.
            StartColumnVM.AddAlreadySelectedColumns(EndColumnVM, DifferenceColumnVM);
            EndColumnVM.AddAlreadySelectedColumns(StartColumnVM, DifferenceColumnVM);
            DifferenceColumnVM.AddAlreadySelectedColumns(StartColumnVM, EndColumnVM);

            // Only start and end selection changes affect the null-option visibility; the
            // difference column has no handler.
            StartColumnVM.PropertyChanged += StartColumnVM_PropertyChanged;
            EndColumnVM.PropertyChanged += EndColumnVM_PropertyChanged;
        }

        private void EndColumnVM_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
            if (e.PropertyName == nameof(EndColumnVM.SelectedColumn))
                ManageNullSectionVisibility();
        }

        private void ManageNullSectionVisibility() {
            // The start-null option and the end-null-if-start-null option show only when the start
            // column is nullable, and the latter also needs a nullable end column. The plain
            // end-null option depends only on the end column.
            if (StartColumnVM.SelectedColumn?.IsNullable == true) {
                NullEndIfStartNullVisibility = Converter.ParseVisibility(EndColumnVM.SelectedColumn?.IsNullable);
                NullStartVisibility = Visibility.Visible;
            } else {
                NullStartVisibility = Visibility.Collapsed;
                NullEndIfStartNullVisibility = Visibility.Collapsed;
            }
            NullEndVisibility = Converter.ParseVisibility(EndColumnVM.SelectedColumn?.IsNullable);
        }

        private void StartColumnVM_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
            if (e.PropertyName == nameof(StartColumnVM.SelectedColumn))
                ManageNullSectionVisibility();
        }

        public override ValidationInfo Check(string propName, bool condition = true) {
            // While Data.IsValidating is set, the check runs against the Data entity; otherwise it
            // runs against this view model.
            return base.Check(propName, condition, Data.IsValidating ? (BaseNotifyObject)Data : this);
        }

        const double DefaultMinRangeLength = 100;
        const double DefaultMaxRangeLength = 1000;
        public override string this[string columnName] {
            get {
                if (columnName == nameof(Data.MinLength)) {
                    // Reading the MinLength error raises a change for MaxLength, so MaxLength's
                    // rule, which compares against MinLength, is checked again.
                    OnPropertyChanged(nameof(Data.MaxLength));
                    return (string)Check(columnName)
                        .Double(0);
                }

                // MaxLength must pass the Double(0) check and then BiggerNumber against the
                // current MinLength.
                if (columnName == nameof(Data.MaxLength))
                    return (string)Check(columnName)
                        .Double(0)
                        .BiggerNumber(Data.MinLength, nameof(Data.MinLength));

                // Every other property falls back to the base indexer.
                return base[columnName];
            }
        }
    }
    #endregion Methods
}
