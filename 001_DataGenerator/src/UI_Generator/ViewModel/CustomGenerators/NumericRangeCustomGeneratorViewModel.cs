using DataGenerator.Common.Enums;
using DataGenerator.Common.Extensions;
using DataGenerator.Common.Helper;
using DataGenerator.Entities.CustomGenerators;
using DataGenerator.Resources.Languages;
using DataGenerator.ViewModel.Common;
using DataGenerator.ViewModel.Details;
using DataGenerator.ViewModel.Generators.Base;
using SharedComponents.Common.Enums;
using SharedComponents.DataContainers.Common;
using SharedComponents.WpfEntities;
using System;
using System.Collections.Generic;
using System.Windows;

namespace DataGenerator.ViewModel.CustomGenerators
{
    public class NumericRangeCustomGeneratorViewModel : BaseCustomGeneratorViewModel<NumericRangeCustomGeneratorEntity>
    {
        #region Properties

        public override string GeneratorName => Languages.cgNumericRange;
        public override string Description => Languages.cgNumericRangeDesc;
        public SelectColumnViewModel StartColumnVM {get;set;}
        public SelectColumnViewModel EndColumnVM {get;set;}
        public SelectColumnViewModel  DifferenceColumnVM {get;set;}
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

        public NumericRangeCustomGeneratorViewModel() {
            Data.MinLength = DefaultMinRangeLength;
            Data.MaxLength = DefaultMaxRangeLength;

            Data.Overlaps = true;
            Data.SelectedDistribution = DataDistribution.Uniform;
        }

        #endregion Constructors

        #region Methods

        public override void SetConfiguration(string data) {
            base.SetConfiguration(data);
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
            row[StartColumnVM.SelectedColumn].Value = 5.ToString();
            row[EndColumnVM.SelectedColumn].Value = 7.5.ToString();
            FillDifferenceColumn(row, 5, 7.5);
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
                row[DifferenceColumnVM.SelectedColumn].Value = "0";
                return;
            }

            // Calculate difference
            var diff = end.Value - start.Value;

            row[DifferenceColumnVM.SelectedColumn].Value = RoundToValidValue(DifferenceColumnVM, diff);
        }

        private string RoundToValidValue(SelectColumnViewModel columnVM, double diff) {
            return "";
        }

        private void PrepareColumnSelectors() {
            StartColumnVM = new SelectColumnViewModel(this, ColumnDataType.Number);
            EndColumnVM = new SelectColumnViewModel(this, ColumnDataType.Number);
            DifferenceColumnVM = new SelectColumnViewModel(this, ColumnDataType.Number, false);

            StartColumnVM.AddAlreadySelectedColumns(EndColumnVM, DifferenceColumnVM);
            EndColumnVM.AddAlreadySelectedColumns(StartColumnVM, DifferenceColumnVM);
            DifferenceColumnVM.AddAlreadySelectedColumns(StartColumnVM, EndColumnVM);

            StartColumnVM.PropertyChanged += StartColumnVM_PropertyChanged;
            EndColumnVM.PropertyChanged += EndColumnVM_PropertyChanged;
        }

        private void EndColumnVM_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
            if (e.PropertyName == nameof(EndColumnVM.SelectedColumn))
                ManageNullSectionVisibility();
        }

        private void ManageNullSectionVisibility() {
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

        const double DefaultMinRangeLength = 100;
        const double DefaultMaxRangeLength = 1000;
        public override string this[string columnName] {
            get {
                if (columnName == nameof(Data.MinLength)) {
                    OnPropertyChanged(nameof(Data.MaxLength));
                    return (string)Check(columnName)
                        .Double(0);
                }

                if (columnName == nameof(Data.MaxLength))
                    return (string)Check(columnName)
                        .Double(0)
                        .BiggerNumber(Data.MinLength, nameof(Data.MinLength));

                return base[columnName];
            }
        }
    }
    #endregion Methods
}
