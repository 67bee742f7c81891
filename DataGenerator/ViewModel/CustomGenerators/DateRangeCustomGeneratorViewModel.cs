/*
 * Generates one random date range per row, filling a start and an end date column and, if one is
 * selected, an integer column with the number of whole days between them. InitializeGenerator
 * builds the three column selectors, and it has to run before SetConfiguration or FillRowData
 * because both use the selectors without null checks. The configuration is a JSON object holding
 * the three selected column names; GetConfiguration writes it and SetConfiguration reads the same
 * keys back. Each date is turned into text using the precision set in its column's cached detail
 * view model.
 */
using DataGenerator.Common.Enums;
using DataGenerator.Common.Helper;
using DataGenerator.Entities.CustomGenerators;
using DataGenerator.Resources.Languages;
using DataGenerator.ViewModel.Common;
using DataGenerator.ViewModel.Details;
using DataGenerator.ViewModel.Generators.Base;
using SharedComponents.Common.Enums;
using SharedComponents.DataContainers.Common;
using SharedComponents.WpfEntities;
using SharedComponents.Common.Helpers;
using DataGenerator.ViewModel.Columns;
using DataGenerator.ViewModel.StartUp;
using System;
using System.Collections.Generic;
using System.Windows;
using Newtonsoft.Json;

namespace DataGenerator.ViewModel.CustomGenerators
{
    public class DateRangeCustomGeneratorViewModel : BaseCustomGeneratorViewModel
    {
        #region Properties

        public override string GeneratorName => Languages.cgDateRange;
        public override string Description => Languages.cgDateRangeDesc;
        public SelectColumnViewModel StartColumnVM {get;set;}
        public SelectColumnViewModel EndColumnVM {get;set;}
        public SelectColumnViewModel  DurationColumnVM {get;set;}

        #endregion Properties

        #region Methods

        public override string GetConfiguration() {
            // A selector with no column gives a null name, so the key is still written with a null
            // value.
            return JsonConvert.SerializeObject(new { StartColumn = StartColumnVM.SelectedColumn?.Name, EndColumn = EndColumnVM.SelectedColumn?.Name, DurationColumn = DurationColumnVM.SelectedColumn?.Name });
        }

        public override void SetConfiguration(string data) {
            // Indexing the dictionary throws KeyNotFoundException if the JSON lacks any of the
            // three keys, so the key names must match GetConfiguration.
            var columns = JsonConvert.DeserializeObject<Dictionary<string, string>>(data);
            StartColumnVM.SelectColumnByName(columns["StartColumn"]);
            EndColumnVM.SelectColumnByName(columns["EndColumn"]);
            DurationColumnVM.SelectColumnByName(columns["DurationColumn"]);
        }

        /// <summary>
        /// Start between the default minimal and maximal date, end between start and the maximal date, duration in days
        /// </summary>
        public override void FillRowData(RowEntity row) {
            DateTimeOffset min = DefaultValues.DateTimeMinValue;
            DateTimeOffset max = DefaultValues.DateTimeMaxValue;
            // Start is uniform over the whole span; for example, with a span of 1000 days and
            // NextDouble returning 0.25, start is 250 days after min.
            DateTimeOffset start = min.AddDays(Rand.NextDouble() * (max - min).TotalDays);
            // End is drawn only from the part of the span left after start, so end is never before
            // start and a late start gives a short range.
            DateTimeOffset end = start.AddDays(Rand.NextDouble() * (max - start).TotalDays);

            // The start and end columns are written without checking for a selection, unlike the
            // duration column below.
            row[StartColumnVM.SelectedColumn].Value = FormatDate(StartColumnVM, start);
            row[EndColumnVM.SelectedColumn].Value = FormatDate(EndColumnVM, end);

            // The duration column is optional, and time parts are dropped before subtracting: a
            // start at 23:00 and an end at 01:00 the next day give 1.
            if (!string.IsNullOrEmpty(DurationColumnVM.SelectedColumn?.Name))
                row[DurationColumnVM.SelectedColumn].Value = (end.Date - start.Date).Days.ToString();
        }

        public override void InitializeGenerator(TableWpfEntity table, DataGeneratorWpfEntity dataGeneratorData) {
            base.InitializeGenerator(table, dataGeneratorData);
            PrepareColumnSelectors();
        }

        private void PrepareColumnSelectors() {
            // Start and end accept date columns and duration accepts integer columns; duration
            // passes false as the third argument, while the two date selectors pass true.
            StartColumnVM = new SelectColumnViewModel(this, ColumnDataType.Date, true);
            EndColumnVM = new SelectColumnViewModel(this, ColumnDataType.Date, true);
            DurationColumnVM = new SelectColumnViewModel(this, ColumnDataType.Integer, false);

            // The two date selectors are linked to each other through AddAlreadySelectedColumns,
            // but the duration selector is not linked to either.
            StartColumnVM.AddAlreadySelectedColumns(EndColumnVM);
            EndColumnVM.AddAlreadySelectedColumns(StartColumnVM);
        }

        private string FormatDate(SelectColumnViewModel columnVM, DateTimeOffset date) {
            // The cast assumes a date column's cached detail view model is a DateTimeViewModel,
            // and its SelectedPrecision decides the text format.
            var columnDetailVM = (DateTimeViewModel)MainWindowViewModel.Instance.InsertVM.GetCachedColumnVM(columnVM.SelectedColumn);
            return Converter.ParseUniversalDateTime(date, columnDetailVM.SelectedPrecision);
        }
        #endregion Methods
    }
}
