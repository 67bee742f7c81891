/*
 * Holds the settings of one custom generator attached to a table: how many rows it fills, the row
 * it starts from, the fill order and an optional seed. Each of the two quantities can be entered
 * either as a percent of the table's NumberOfRows or as a row count. Changing the unit converts
 * the current value into the new unit, and a bracketed text shows the value in the unit that is
 * not selected. GetConfiguration and SetConfiguration save and restore these settings together
 * with the wrapped generator's own data, and a flag stops unit conversion while values are being
 * restored. Changes to the generator's LocalOrder arrive through its PropertyChanged event and
 * shift the other generators of the same table to make room.
 */
using DataGenerator.Entities.Configuration;
using DataGenerator.Resources.Languages;
using SharedComponents.Common.Enums;
using SharedComponents.Common.Helpers;
using SharedComponents.Interfaces;
using SharedComponents.WpfEntities;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using DataGenerator.ViewModel.StartUp;
using DataGenerator.ViewModel.Generators.Base;

namespace DataGenerator.ViewModel.Details
{
    public class CustomGeneratorDetailViewModel : BaseDetailViewModel
    {
        #region Properties

        /// <summary>
        /// True only while SetConfiguration runs. During that time both
        /// Recalculate...AlternativeValue methods return the stored field for the target unit
        /// instead of converting, so the unit setters cannot overwrite values that are about to be
        /// restored.
        /// </summary>
        private bool _settingConfiguration;

        public override string Header => Languages.lblCustomGenerator.ToUpper() + " - " + CgInfo.CustomGenerator.GeneratorName;
        public CustomGeneratorInfoWpfEntity CgInfo { get; set; }
        private UserControl _CustomGeneratorView;
        /// <summary>
        /// The view is created on first read and reused after that; its DataContext is the wrapped
        /// generator, not this view model.
        /// </summary>
        public UserControl CustomGeneratorView => _CustomGeneratorView ?? (_CustomGeneratorView = InitializeCustomGeneratorView());
        /// <summary>
        /// Set by InitializeSeeds, and the same instance is handed to the wrapped generator.
        /// </summary>
        public Random Rand { get; set; }
        /// <summary>
        /// A new list is built on each read; these two units are offered for both the generate and
        /// the start-from quantity.
        /// </summary>
        public List<CustomGeneratorQuantity> QuantityItems => new() { CustomGeneratorQuantity.Percent, CustomGeneratorQuantity.Rows };
        public List<GeneratorOrder> OrderItems => new() { GeneratorOrder.Ordered, GeneratorOrder.Random };

        private BaseViewModel _CustomGeneratorDetailPanelVM;

        public BaseViewModel CustomGeneratorDetailPanelVM
        {
            get => _CustomGeneratorDetailPanelVM;
            set
            {
                _CustomGeneratorDetailPanelVM = value;
                OnPropertyChanged(nameof(CustomGeneratorDetailPanelVM));
            }
        }

        private int? _Seed;

        public int? Seed
        {
            get => _Seed;
            set
            {
                _Seed = value;
                OnPropertyChanged(nameof(Seed));
            }
        }

        private CustomGeneratorQuantity _SelectedQuantityStartFrom;

        public CustomGeneratorQuantity SelectedQuantityStartFrom
        {
            get => _SelectedQuantityStartFrom;
            set
            {
                _SelectedQuantityStartFrom = value;
                // Runs after the field is stored, so the conversion and the text refresh already
                // see the new unit.
                SelectedQuantityStartFromChanged();
                OnPropertyChanged(nameof(SelectedQuantityStartFrom));
            }
        }

        private CustomGeneratorQuantity _SelectedQuantityGenerate;

        public CustomGeneratorQuantity SelectedQuantityGenerate
        {
            get => _SelectedQuantityGenerate;
            set
            {
                _SelectedQuantityGenerate = value;
                SelectedQuantityGenerateChanged();
                OnPropertyChanged(nameof(SelectedQuantityGenerate));
            }
        }

        private GeneratorOrder _SelectedOrder;

        public GeneratorOrder SelectedOrder
        {
            get => _SelectedOrder;
            set
            {
                _SelectedOrder = value;
                OnPropertyChanged(nameof(SelectedOrder));
            }
        }

        /// <summary>
        /// Start position as an absolute row count, used when SelectedQuantityStartFrom is Rows;
        /// each set refreshes QuantityStartFromAlternative.
        /// </summary>
        private int _QuantityStartFromRowsValue;
        public int QuantityStartFromRowsValue
        {
            get => _QuantityStartFromRowsValue;
            set
            {
                _QuantityStartFromRowsValue = value;
                QuantityStartFromRowsValueChanged();
                OnPropertyChanged(nameof(QuantityStartFromRowsValue));
            }
        }

        /// <summary>
        /// Start position as a percent of the table's rows, used in Percent mode; each set
        /// refreshes QuantityStartFromAlternative.
        /// </summary>
        private int _QuantityStartFromPercentOfRowsValue;
        public int QuantityStartFromPercentOfRowsValue
        {
            get => _QuantityStartFromPercentOfRowsValue;
            set
            {
                _QuantityStartFromPercentOfRowsValue = value;
                QuantityStartFromPercentOfRowsValueChanged();
                OnPropertyChanged(nameof(QuantityStartFromPercentOfRowsValue));
            }
        }

        private int _QuantityGenerateRowsValue;

        /// <summary>
        /// Number of rows to generate as an absolute count, used in Rows mode; each set refreshes
        /// QuantityGenerateAlternative.
        /// </summary>
        public int QuantityGenerateRowsValue
        {
            get => _QuantityGenerateRowsValue;
            set
            {
                _QuantityGenerateRowsValue = value;
                QuantityGenerateRowsValueChanged();
                OnPropertyChanged(nameof(QuantityGenerateRowsValue));
            }
        }

        private int _QuantityGeneratePercentOfRowsValue;

        /// <summary>
        /// Number of rows to generate as a percent of the table's rows, used in Percent mode; each
        /// set refreshes QuantityGenerateAlternative.
        /// </summary>
        public int QuantityGeneratePercentOfRowsValue
        {
            get => _QuantityGeneratePercentOfRowsValue;
            set
            {
                _QuantityGeneratePercentOfRowsValue = value;
                QuantityGeneratePercentOfRowsValueChanged();
                OnPropertyChanged(nameof(QuantityGeneratePercentOfRowsValue));
            }
        }

        private string _QuantityGenerateAlternative;

        /// <summary>
        /// For example, "(100 Rows)" in Percent mode or "(15 %)" in Rows mode.
        /// </summary>
        public string QuantityGenerateAlternative
        {
            get => _QuantityGenerateAlternative;
            set
            {
                _QuantityGenerateAlternative = value;
                OnPropertyChanged(nameof(QuantityGenerateAlternative));
            }
        }
        
        private Visibility _QuantityGenerateRowsVisibility;

        /// <summary>
        /// At most one of the two generate inputs is Visible at a time; Hidden keeps the input's
        /// layout space.
        /// </summary>
        public Visibility QuantityGenerateRowsVisibility
        {
            get => _QuantityGenerateRowsVisibility;
            set
            {
                _QuantityGenerateRowsVisibility = value;
                OnPropertyChanged(nameof(QuantityGenerateRowsVisibility));
            }
        }

        private Visibility _QuantityGeneratePercentOfRowsVisibility;
        public Visibility QuantityGeneratePercentOfRowsVisibility
        {
            get => _QuantityGeneratePercentOfRowsVisibility;
            set
            {
                _QuantityGeneratePercentOfRowsVisibility = value;
                OnPropertyChanged(nameof(QuantityGeneratePercentOfRowsVisibility));
            }
        }

        private Visibility _QuantityStartFromPercentOfRowsVisibility;

        public Visibility QuantityStartFromPercentOfRowsVisibility
        {
            get => _QuantityStartFromPercentOfRowsVisibility;
            set
            {
                _QuantityStartFromPercentOfRowsVisibility = value;
                OnPropertyChanged(nameof(QuantityStartFromPercentOfRowsVisibility));
            }
        }

        private Visibility _QuantityStartFromRowsVisibility;
        public Visibility QuantityStartFromRowsVisibility
        {
            get => _QuantityStartFromRowsVisibility;
            set
            {
                _QuantityStartFromRowsVisibility = value;
                OnPropertyChanged(nameof(QuantityStartFromRowsVisibility));
            }
        }

        private string _QuantityStartFromAlternative;

        public string QuantityStartFromAlternative
        {
            get => _QuantityStartFromAlternative;
            set
            {
                _QuantityStartFromAlternative = value;
                OnPropertyChanged(nameof(QuantityStartFromAlternative));
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// CgInfo is assigned first because the quantity setters read CgInfo.Table. Selecting
        /// Percent converts the still-zero row value into 0 %, so the defaults of 100 % to generate
        /// and 0 % to start from are assigned afterwards. PreviousLocalOrder is taken as the
        /// baseline before subscribing, so the first LocalOrder change is measured against it.
        /// </summary>
        public CustomGeneratorDetailViewModel(CustomGeneratorInfoWpfEntity customGenerator)
        {
            CgInfo = customGenerator;
            SelectedOrder = GeneratorOrder.Ordered;
            SelectedQuantityGenerate = CustomGeneratorQuantity.Percent;
            SelectedQuantityStartFrom = CustomGeneratorQuantity.Percent;
            QuantityGeneratePercentOfRowsValue = 100;
            QuantityStartFromPercentOfRowsValue = 0;
            CgInfo.PreviousLocalOrder = CgInfo.LocalOrder;
            CgInfo.PropertyChanged += CgInfo_PropertyChanged;
        }

        #endregion

        #region Methods   
        /// <summary>
        /// Both the percent and the row value of each quantity are stored, whichever unit is
        /// selected, so switching units after a restore still has both. The generator is recorded
        /// by its full type name, with its own settings nested in CustomGeneratorData.
        /// </summary>
        public override DetailConfigurationEntity GetConfiguration()
        {
            return new CustomGeneratorConfigurationEntity()
            {
                CustomGeneratorType = CgInfo.CustomGenerator.GetType().FullName,
                UniqueKey = CgInfo.UniqueKey,
                Name = CgInfo.Name,
                LocalOrder = CgInfo.LocalOrder,
                GlobalOrder = CgInfo.GlobalOrder,
                IsExpanded = CgInfo.IsExpanded,
                IsSelected = CgInfo.IsSelected,

                SelectedOrder = SelectedOrder,
                SelectedQuantityGenerate = SelectedQuantityGenerate,
                SelectedQuantityStartFrom = SelectedQuantityStartFrom,

                QuantityGeneratePercentOfRowsValue = QuantityGeneratePercentOfRowsValue,
                QuantityStartFromPercentOfRowsValue = QuantityStartFromPercentOfRowsValue,
                QuantityStartFromRowsValue = QuantityStartFromRowsValue,
                QuantityGenerateRowsValue = QuantityGenerateRowsValue,

                Seed = Seed,
                CustomGeneratorData = CgInfo.CustomGenerator.GetConfiguration()
            };
        }

        /// <summary>
        /// Configurations of any other type are ignored. The units are restored before the numeric
        /// values. Because conversion is suppressed, the unit setters leave the fields as they are,
        /// and the numeric assignments that follow then place the stored values.
        /// </summary>
        public override void SetConfiguration(DetailConfigurationEntity configuration)
        {
            if (!(configuration is CustomGeneratorConfigurationEntity customGeneratorConfiguration))
            {
                return;
            }
            _settingConfiguration = true; // Prevents from recalculate of QuantityGenerateAlternative when setting numeric up down values

            CgInfo.UniqueKey = customGeneratorConfiguration.UniqueKey;
            CgInfo.Name = customGeneratorConfiguration.Name;
            CgInfo.LocalOrder = customGeneratorConfiguration.LocalOrder;
            CgInfo.GlobalOrder = customGeneratorConfiguration.GlobalOrder;
            CgInfo.IsExpanded = customGeneratorConfiguration.IsExpanded;
            CgInfo.IsSelected = customGeneratorConfiguration.IsSelected;

            SelectedOrder = customGeneratorConfiguration.SelectedOrder;
            SelectedQuantityGenerate = customGeneratorConfiguration.SelectedQuantityGenerate;
            SelectedQuantityStartFrom = customGeneratorConfiguration.SelectedQuantityStartFrom;

            QuantityGeneratePercentOfRowsValue = customGeneratorConfiguration.QuantityGeneratePercentOfRowsValue;
            QuantityStartFromPercentOfRowsValue = customGeneratorConfiguration.QuantityStartFromPercentOfRowsValue;
            QuantityStartFromRowsValue = customGeneratorConfiguration.QuantityStartFromRowsValue;
            QuantityGenerateRowsValue = customGeneratorConfiguration.QuantityGenerateRowsValue;

            Seed = customGeneratorConfiguration.Seed;
            CgInfo.CustomGenerator.SetConfiguration(customGeneratorConfiguration.CustomGeneratorData);

            _settingConfiguration = false;
        }

        /// <summary>
        /// Builds one Random and gives the same instance to the wrapped generator. The cast
        /// requires that generator to derive from BaseCustomGeneratorViewModel.
        /// </summary>
        public void InitializeSeeds()
        {
            Rand = CreateNewRandomSeed();
            ((BaseCustomGeneratorViewModel)CgInfo.CustomGenerator).Rand = Rand;
        }

        /// <summary>
        /// Only the bracketed texts are refreshed; the stored values are not changed. A percent
        /// therefore takes its meaning from the new row count, while a row count keeps its absolute
        /// value.
        /// </summary>
        public void OnTableNumberOfRowsChanged()
        {
            RecalculateQuantityGenerateAlternativeText();
            RecalculateQuantityStartFromAlternativeText();
        }

        /// <summary>
        /// In Rows mode this returns the stored count. In Percent mode it converts the percent, so
        /// 50 % of a 200-row table gives 100 rows; a null NumberOfRows gives 0.
        /// </summary>
        public int GetNumberOfRowsToGenerate()
        {
            return SelectedQuantityGenerate == CustomGeneratorQuantity.Rows ?
                QuantityGenerateRowsValue : RecalculateQuantityGenerateAlternativeValue(SelectedQuantityGenerate);
        }

        /// <summary>
        /// Uses the same rule as the generate quantity; for example, 10 % of 200 rows gives start
        /// index 20.
        /// </summary>
        public int GetStartRowIndex()
        {
            return SelectedQuantityStartFrom == CustomGeneratorQuantity.Rows ?
                QuantityStartFromRowsValue : RecalculateQuantityStartFromAlternativeValue(SelectedQuantityStartFrom);
        }

        #endregion

        #region Private methods

        private UserControl InitializeCustomGeneratorView()
        {
            UserControl userControl = CgInfo.CustomGenerator.GetView();
            userControl.DataContext = CgInfo.CustomGenerator;
            return userControl;
        }

        private Random CreateNewRandomSeed()
        {
            // With a Seed the random sequence repeats between runs; without one, a seed is drawn
            // from CommonHelper.SharedRandom.
            return Seed != null ? new Random(Seed.Value) : new Random(CommonHelper.SharedRandom.Next());
        }

        /// <summary>
        /// Converts the current start value into the newly selected unit so that roughly the same
        /// share is kept. For example, 50 rows of 200 become 25 %, and 25 % converts back to 50
        /// rows. Truncation can lose precision: 1 row of 3 becomes 33 %, which converts back to 0
        /// rows.
        /// </summary>
        private void SelectedQuantityStartFromChanged()
        {
            if (SelectedQuantityStartFrom == CustomGeneratorQuantity.Percent)
            {
                // The argument names the unit being converted from, so passing Rows turns the row
                // value into a percent.
                QuantityStartFromPercentOfRowsValue = RecalculateQuantityStartFromAlternativeValue(CustomGeneratorQuantity.Rows);

                QuantityStartFromPercentOfRowsVisibility = Visibility.Visible;
                QuantityStartFromRowsVisibility = Visibility.Hidden;
            }
            else
            {
                QuantityStartFromRowsValue = RecalculateQuantityStartFromAlternativeValue(CustomGeneratorQuantity.Percent);

                QuantityStartFromPercentOfRowsVisibility = Visibility.Hidden;
                QuantityStartFromRowsVisibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// convertType is the unit converted from: Percent yields rows and Rows yields a percent.
        /// Integer division truncates the result. A null row count gives 0 before any conversion is
        /// attempted.
        /// </summary>
        private int RecalculateQuantityGenerateAlternativeValue(CustomGeneratorQuantity convertType)
        {
            if (_settingConfiguration)
            {
                // While a restore is running, the stored value of the target unit is returned
                // unchanged.
                return convertType == CustomGeneratorQuantity.Percent
                    ? QuantityGenerateRowsValue
                    : QuantityGeneratePercentOfRowsValue;
            }
            if (CgInfo.Table.NumberOfRows == null)
            {
                return 0;
            }
            if (convertType == CustomGeneratorQuantity.Percent)
            {
                // Multiplying before dividing keeps precision: 33 % of 10 rows is 330 / 100 = 3,
                // and 50 % of 200 is 100.
                return QuantityGeneratePercentOfRowsValue * CgInfo.Table.NumberOfRows.Value / 100;
            }
            // A table with zero rows gives 0 instead of dividing by zero; otherwise 30 rows of 200
            // gives 30 * 100 / 200 = 15 %.
            return CgInfo.Table.NumberOfRows == 0 ? 0 : QuantityGenerateRowsValue * 100 / CgInfo.Table.NumberOfRows.Value;
        }

        /// <summary>
        /// Follows the same conversion rules as RecalculateQuantityGenerateAlternativeValue,
        /// applied to the start-from fields.
        /// </summary>
        private int RecalculateQuantityStartFromAlternativeValue(CustomGeneratorQuantity convertType)
        {
            if (_settingConfiguration)
            {
                return convertType == CustomGeneratorQuantity.Percent
                    ? QuantityStartFromRowsValue
                    : QuantityStartFromPercentOfRowsValue;
            }
            if (CgInfo.Table.NumberOfRows == null)
            {
                return 0;
            }
            if (convertType == CustomGeneratorQuantity.Percent)
            {
                return QuantityStartFromPercentOfRowsValue * CgInfo.Table.NumberOfRows.Value / 100;
            }
            return CgInfo.Table.NumberOfRows == 0 ? 0 : QuantityStartFromRowsValue * 100 / CgInfo.Table.NumberOfRows.Value;
        }

        private void QuantityStartFromPercentOfRowsValueChanged()
        {
            RecalculateQuantityStartFromAlternativeText();
        }

        private void QuantityStartFromRowsValueChanged()
        {
            RecalculateQuantityStartFromAlternativeText();
        }

        private void RecalculateQuantityStartFromAlternativeText()
        {
            int value = RecalculateQuantityStartFromAlternativeValue(SelectedQuantityStartFrom);
            // The text shows the value in the unit that is not selected: rows when Percent is
            // selected, a percent when Rows is selected.
            QuantityStartFromAlternative = SelectedQuantityStartFrom == CustomGeneratorQuantity.Percent
                ? $"({value} Rows)" : $"({value} %)";
        }

        private void QuantityGenerateRowsValueChanged()
        {
            RecalculateQuantityGenerateAlternativeText();
        }

        private void QuantityGeneratePercentOfRowsValueChanged()
        {
            RecalculateQuantityGenerateAlternativeText();
        }

        private void RecalculateQuantityGenerateAlternativeText()
        {
            int value = RecalculateQuantityGenerateAlternativeValue(SelectedQuantityGenerate);
            QuantityGenerateAlternative = SelectedQuantityGenerate == CustomGeneratorQuantity.Percent
                ? $"({value} Rows)"
                : $"({value} %)";
        }

        /// <summary>
        /// Mirrors SelectedQuantityStartFromChanged for the generate quantity: it converts the
        /// current value into the new unit, then shows only the matching input.
        /// </summary>
        private void SelectedQuantityGenerateChanged()
        {
            if (SelectedQuantityGenerate == CustomGeneratorQuantity.Percent)
            {
                QuantityGeneratePercentOfRowsValue = RecalculateQuantityGenerateAlternativeValue(CustomGeneratorQuantity.Rows);

                QuantityGeneratePercentOfRowsVisibility = Visibility.Visible;
                QuantityGenerateRowsVisibility = Visibility.Hidden;
            }
            else
            {
                QuantityGenerateRowsValue = RecalculateQuantityGenerateAlternativeValue(CustomGeneratorQuantity.Percent);

                QuantityGeneratePercentOfRowsVisibility = Visibility.Hidden;
                QuantityGenerateRowsVisibility = Visibility.Visible;
            }
        }

        private void CgInfo_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Ignores LocalOrder changes made during a reorder pass. Siblings moved by
            // RecalculateLocalOrderOfCustomGenerators carry IsRecalculatingLocalOrder, so their
            // own handlers do not start a second pass.
            if (e.PropertyName != nameof(CgInfo.LocalOrder) || CgInfo.IsRecalculatingLocalOrder) return;
            RecalculateLocalOrderOfCustomGenerators(CgInfo);
            InsertVM.ReloadCustomGeneratorListNodesWithoutReloadingView(CgInfo.Table);
        }

        /// <summary>
        /// Treats the move of cg from PreviousLocalOrder to LocalOrder as removing it and inserting
        /// it again. When it moves down, siblings in (previous, new] go up by one; when it moves
        /// up, siblings in [new, previous) go down by one. For example, with orders 1 to 4, moving
        /// the item at 2 to 4 turns siblings 3 and 4 into 2 and 3. Equal orders fall into the
        /// second branch with an empty range, so nothing shifts.
        /// </summary>
        public void RecalculateLocalOrderOfCustomGenerators(CustomGeneratorInfoWpfEntity cg)
        {
            if (cg.LocalOrder > cg.PreviousLocalOrder)
            {
                foreach (CustomGeneratorInfoWpfEntity customGenerator in cg.Table.CustomGeneratorsList.CustomGenerators)
                {
                    if (customGenerator == cg) continue;
                    // The flag is set on every sibling only while it may be changed, then cleared.
                    customGenerator.IsRecalculatingLocalOrder = true;
                    if (customGenerator.LocalOrder > cg.PreviousLocalOrder && customGenerator.LocalOrder <= cg.LocalOrder)
                    {
                        customGenerator.LocalOrder--;
                        // Keeping PreviousLocalOrder equal to the new order means a later move of
                        // this sibling starts from where it is now.
                        customGenerator.PreviousLocalOrder = customGenerator.LocalOrder;
                    }
                    customGenerator.IsRecalculatingLocalOrder = false;
                }
            }
            else
            {
                foreach (CustomGeneratorInfoWpfEntity customGenerator in cg.Table.CustomGeneratorsList.CustomGenerators)
                {
                    if (customGenerator == cg) continue;
                    customGenerator.IsRecalculatingLocalOrder = true;
                    if (customGenerator.LocalOrder < cg.PreviousLocalOrder && customGenerator.LocalOrder >= cg.LocalOrder)
                    {
                        customGenerator.LocalOrder++;
                        customGenerator.PreviousLocalOrder = customGenerator.LocalOrder;
                    }
                    customGenerator.IsRecalculatingLocalOrder = false;
                }
            }
            // Sets the baseline for the next move of cg.
            cg.PreviousLocalOrder = cg.LocalOrder;
        }
        #endregion
    }
}
