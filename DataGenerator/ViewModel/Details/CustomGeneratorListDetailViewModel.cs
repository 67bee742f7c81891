/*
 * Backs the form that adds a new custom generator to a table's generator list. The user picks one
 * of the loaded generator prototypes, which fills in Name, and may set LocalOrder and GlobalOrder;
 * LocalOrder defaults to one past the highest existing order. AddNewCustomGenerator builds a new
 * entry with a fresh key and its own generator instance, shifts existing entries to free the
 * chosen order, adds the entry to the list and passes it to InsertVM's cache.
 */
using DataGenerator.Helpers;
using DataGenerator.Resources.Languages;
using SharedComponents.Interfaces;
using SharedComponents.WpfEntities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DataGenerator.ViewModel.Details
{
    public class CustomGeneratorListDetailViewModel : BaseDetailViewModel
    {
        #region Properties
        
        private int? _GlobalOrder;

        public int? GlobalOrder
        {
            get => _GlobalOrder;
            set
            {
                _GlobalOrder = value;
                OnPropertyChanged(nameof(GlobalOrder));
            }
        }

        private int _LocalOrder;

        public int LocalOrder
        {
            get => _LocalOrder;
            set
            {
                _LocalOrder = value;
                OnPropertyChanged(nameof(LocalOrder));
            }
        }

        private ICustomGenerator _SelectedCustomGenerator;

        public ICustomGenerator SelectedCustomGenerator
        {
            get => _SelectedCustomGenerator;
            set
            {
                _SelectedCustomGenerator = value;
                SelectedCustomGeneratorChanged();
                OnPropertyChanged(nameof(SelectedCustomGenerator));
            }
        }

        private List<ICustomGenerator> _CustomGenerators;

        public List<ICustomGenerator> CustomGenerators
        {
            get => _CustomGenerators;
            set
            {
                _CustomGenerators = value;
                OnPropertyChanged(nameof(CustomGenerators));
            }
        }

        private string _Name;

        public string Name
        {
            get => _Name;
            set
            {
                _Name = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        public CustomGeneratorsListWpfEntity CgList { get; set; }
        #endregion

        public override string Header => Languages.headerCustomGeneratorList.ToUpper() ?? "";

        #region Constructors

        public CustomGeneratorListDetailViewModel(CustomGeneratorsListWpfEntity cgList)
        {
            // The loaded generators serve as prototypes; only their types are used when an entry
            // is created.
            CustomGenerators = CustomGeneratorsLoader.CustomGenerators;
            CgList = cgList;
            // Existing orders 1, 2 and 5 give a default of 6; an empty list gives 1.
            LocalOrder = CgList.CustomGenerators.Count > 0 ? CgList.CustomGenerators.Max(x => x.LocalOrder) + 1 : 1;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Needs SelectedCustomGenerator to be set. The existing entries are shifted before the new
        /// one is added, so it takes the chosen order without a clash.
        /// </summary>
        public void AddNewCustomGenerator()
        {
            CustomGeneratorInfoWpfEntity customGenerator = GetCustomGeneratorData();
            RecalculateLocalOrder(customGenerator);
            CgList.IsExpanded = true;
            CgList.CustomGenerators.Add(customGenerator);
            InsertVM.AddNewCustomGeneratorToCache(customGenerator);
        }

        private void RecalculateLocalOrder(CustomGeneratorInfoWpfEntity cg)
        {
            // Nothing moves when the order is free, so gaps can remain; adding at 5 to orders 1 to
            // 3 leaves 4 unused.
            if (!CgList.CustomGenerators.Any(x => x.LocalOrder == cg.LocalOrder)) return;
            foreach (CustomGeneratorInfoWpfEntity customGenerator in CgList.CustomGenerators)
            {
                if (customGenerator == cg) continue;
                customGenerator.IsRecalculatingLocalOrder = true;
                // With orders 1, 2 and 3 and a new entry at 2, the entries at 2 and 3 become 3 and
                // 4. The flag makes CgInfo_PropertyChanged skip its own reorder pass.
                if (customGenerator.LocalOrder >= cg.LocalOrder)
                {
                    customGenerator.LocalOrder++;
                    customGenerator.PreviousLocalOrder = customGenerator.LocalOrder;
                }
                customGenerator.IsRecalculatingLocalOrder = false;
            }
        }

        private CustomGeneratorInfoWpfEntity GetCustomGeneratorData()
        {
            CustomGeneratorInfoWpfEntity customGeneratorData = new (CgList.Table, null)
            {
                UniqueKey = Guid.NewGuid(),
                Name = Name,
                LocalOrder = LocalOrder,
                GlobalOrder = GlobalOrder,
                IsSelected = true
            };

            // A new instance of the prototype's type is created, so entries never share the listed
            // prototype.
            Type type = SelectedCustomGenerator.GetType();
            customGeneratorData.CustomGenerator = CustomGeneratorsLoader.CreateAndInitializeCustomGenerator(type, CgList.Table);
            return customGeneratorData;
        }

        private void SelectedCustomGeneratorChanged()
        {
            // Clearing the selection sets Name to null.
            Name = SelectedCustomGenerator?.GeneratorName;
        }

        /// <summary>
        /// Name is validated as required; every other column is left to the base validation.
        /// </summary>
        public override string this[string columnName]
        {
            get
            {
                if (columnName == nameof(Name))
                {
                    return (string) Check(columnName, true).Required();
                }
                return base[columnName];
            }
        }
        #endregion
    }
}
