/*
 * Backs a trigger's detail screen. It saves the trigger's name and its checked, expanded and
 * selected flags in a TriggerConfigurationEntity, but restores only the three flags.
 */
using DataGenerator.Entities.Configuration;
using DataGenerator.Resources.Languages;
using System;
using SharedComponents.WpfEntities;

namespace DataGenerator.ViewModel.Details
{
    public class TriggerDetailViewModel : BaseDetailViewModel
    {
        #region Properties

        public TriggerWpfEntity Data { get; set; }
        public override string Header => Languages.headerTrigger.ToUpper() + " - " + Data.Name;

        #endregion Properties

        #region Constructors

        public TriggerDetailViewModel(TriggerWpfEntity data)
        {
            Data = data;
        }

        #endregion Constructors

        #region Methods

        public override DetailConfigurationEntity GetConfiguration()
        {
            return new TriggerConfigurationEntity
            {
                Name = Data.Name,
                IsChecked = Data.IsChecked,
                IsExpanded = Data.IsExpanded,
                IsSelected = Data.IsSelected,
            };
        }

        public override void SetConfiguration(DetailConfigurationEntity configuration)
        {
            // A configuration of any other type is ignored.
            if (!(configuration is TriggerConfigurationEntity triggerConfiguration)) return;

            Data.IsChecked = triggerConfiguration.IsChecked;
            Data.IsExpanded = triggerConfiguration.IsExpanded;
            Data.IsSelected = triggerConfiguration.IsSelected;
        }
        #endregion Methods
    }
}
