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
using System.Windows;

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
            return null;
        }

        public override void SetConfiguration(string data) {
        }

        public override void InitializeGenerator(TableWpfEntity table, DataGeneratorWpfEntity dataGeneratorData) {
            base.InitializeGenerator(table, dataGeneratorData);
            PrepareColumnSelectors();
        }

        private void PrepareColumnSelectors() {
            StartColumnVM = new SelectColumnViewModel(this, ColumnDataType.Date);
            EndColumnVM = new SelectColumnViewModel(this, ColumnDataType.Date);
            DurationColumnVM = new SelectColumnViewModel(this, ColumnDataType.Integer, false);

            StartColumnVM.AddAlreadySelectedColumns(EndColumnVM);
            EndColumnVM.AddAlreadySelectedColumns(StartColumnVM);
        }
        #endregion Methods
    }
}
