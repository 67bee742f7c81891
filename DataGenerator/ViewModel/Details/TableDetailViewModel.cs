/*
 * Backs a table's detail screen with the table, a swappable panel view model and an optional Seed.
 * GetConfiguration and SetConfiguration copy to and from a TableConfigurationEntity: row count,
 * check, expand and select states, the before and after scripts, the states of the custom
 * generator and trigger lists, and the seed. Setting Seed reseeds every column view model and
 * custom generator view model of the table from one Random, so the same table seed gives the same
 * seed to each item.
 */
using DataGenerator.Entities.Configuration;
using DataGenerator.Resources.Languages;
using SharedComponents.WpfEntities;
using DataGenerator.ViewModel.StartUp;
using System;
using SharedComponents.WpfEntities.Base;

namespace DataGenerator.ViewModel.Details
{
    public class TableDetailViewModel : BaseDetailViewModel
    {
        #region Properties

        private BaseViewModel _TableDetailPanelVM;
        public BaseViewModel TableDetailPanelVM
        {
            get { return _TableDetailPanelVM; }
            // The string literal must match the property name for bindings to refresh.
            set { _TableDetailPanelVM = value; OnPropertyChanged("TableDetailPanelVM"); }
        }
        public TableWpfEntity Table { get; set; }
        private int? _Seed;
        public int? Seed {
            get => _Seed;
            set {
                _Seed = value;
                // OnSeedChanged runs before the change notification, so the columns and generators
                // are reseeded by the time listeners react.
                OnSeedChanged();
                OnPropertyChanged(nameof(Seed));
            }
        }

        public override string Header => Languages.headerTable.ToUpper() + " - " + Table.FullName;
        #endregion Properties

        #region Constructors
        public TableDetailViewModel(TableWpfEntity table) {
            Table = table;
        }
        #endregion Constructors

        #region Methods
        public override DetailConfigurationEntity GetConfiguration()
        {
            return new TableConfigurationEntity
            {
                FullName = Table.FullName,
                NumberOfRows = Table.NumberOfRows,
                IsChecked = Table.IsChecked,
                IsExpanded = Table.IsExpanded,
                IsSelected = Table.IsSelected,
                ScriptAfterExecution = Table.ScriptAfterExecution,
                ScriptBeforeExecution = Table.ScriptBeforeExecution,
                Seed = Seed,
                IsSelectedCgList = Table.CustomGeneratorsList.IsSelected,
                IsExpandedCgList = Table.CustomGeneratorsList.IsExpanded,
                IsSelectedTriggerList = Table.TriggersList.IsSelected,
                IsExpandedTriggerList = Table.TriggersList.IsExpanded,
            };
        }

        public override void SetConfiguration(DetailConfigurationEntity configuration)
        {
            // Any other configuration type is ignored and leaves the table unchanged.
            if (!(configuration is TableConfigurationEntity tableConfiguration)) return;

            Table.NumberOfRows = tableConfiguration.NumberOfRows;
            Table.IsChecked = tableConfiguration.IsChecked;
            Table.IsExpanded = tableConfiguration.IsExpanded;
            Table.IsSelected = tableConfiguration.IsSelected;
            Table.ScriptAfterExecution = tableConfiguration.ScriptAfterExecution;
            Table.ScriptBeforeExecution = tableConfiguration.ScriptBeforeExecution;
            Table.CustomGeneratorsList.IsSelected = tableConfiguration.IsSelectedCgList;
            Table.CustomGeneratorsList.IsExpanded = tableConfiguration.IsExpandedCgList;
            Table.TriggersList.IsExpanded = tableConfiguration.IsExpandedTriggerList;
            Table.TriggersList.IsSelected = tableConfiguration.IsSelectedTriggerList;
            // Seed is assigned last, and its setter runs OnSeedChanged to push new seeds to the
            // cached columns and generators.
            Seed = tableConfiguration.Seed;
        }

        private void OnSeedChanged() {
            // With no seed, r stays null, so every column and generator gets a null seed.
            Random r = null;
            if (Seed.HasValue) r = new Random(Seed.Value);
            // Seeds are handed out in order, columns first and then generators, so changing that
            // order changes which seed each item gets for the same table seed.
            foreach (var column in Table.Columns.Values)
            {
                var columnVm = InsertVM.GetCachedColumnVM(column);
                columnVm.Seed = r?.Next();
            }

            // A null generator list is skipped, and only the columns are reseeded.
            if (Table.CustomGeneratorsList.CustomGenerators != null) {
                foreach (var cgInfo in Table.CustomGeneratorsList.CustomGenerators)
                {
                    var cg = InsertVM.GetCachedDetailVM<CustomGeneratorDetailViewModel>(cgInfo);
                    cg.Seed = r?.Next();
                }
            }
        }

        #endregion Methods
    }
}
