/*
 * Drives the drop-down panel of a TimePicker. It fills list boxes with the allowed hour, minute,
 * second, millisecond and offset values and shows or hides them to match the picker's format
 * flags. Each user selection is written back into the picker through ChangeSectionValue or Offset.
 * Initialize must be called with the owning picker before any selection handler runs, because the
 * handlers dereference _timePicker. SelectValuesInPopupList mirrors the picker's current value
 * into the lists while _selectingValuesInPopup mutes the handlers, so the mirroring does not feed
 * back into the picker.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DataGenerator.Common.Helper;
using SharedComponents.Common.Helpers;

namespace DataGenerator.CustomControls
{
    /// <summary>
    /// Interaction logic for TimePickerPopup.xaml
    /// </summary>
    public partial class TimePickerPopup : UserControl
    {
        /// <summary>
        /// Owning picker, set by Initialize and null until then. ShowOnlyExistingOffsetsChanged
        /// tolerates the null through its null-conditional access.
        /// </summary>
        private TimePicker _timePicker;
        /// <summary>
        /// Offsets listed in the "existing" mode, loaded once in the constructor.
        /// SelectValuesInPopupList matches the picker's Offset against each entry's Offset.
        /// </summary>
        private List<OffsetHelper> _existingOffsets;
        /// <summary>
        /// True only while SelectValuesInPopupList assigns SelectedValue. Each SelectionChanged
        /// handler returns early while it is set, so programmatic selection is not written back
        /// into the picker.
        /// </summary>
        private bool _selectingValuesInPopup;
        public TimePickerPopup()
        {
            InitializeComponent();

            // Starts in existing-offsets mode, so the free offset hour and minute lists start
            // hidden.
            chkShowOnlyExisting.IsChecked = true;

            _existingOffsets = Converter.GetExistingOffsets();

            offsetExistingList.ItemsSource = _existingOffsets;

            // Visibility is evaluated again once loaded, because _timePicker may only have been
            // supplied after construction.
            Loaded += TimePickerPopup_Loaded;
        }

        private void TimePickerPopup_Loaded(object sender, RoutedEventArgs e)
        {
            // Null event args are fine here; the handler ignores both parameters.
            ShowOnlyExistingOffsetsChanged(this, null);
        }
        
        /// <summary>
        /// Filling the lists here also runs DisplayedFormatChanged, so list visibility matches the
        /// picker from the start.
        /// </summary>
        public void Initialize(TimePicker timePicker)
        {
            _timePicker = timePicker;

            InitializePopupLists();
        }

        /// <summary>
        /// Copies ShowMinutes, ShowSeconds and ShowMiliseconds onto each matching list and header.
        /// It then recomputes the offset controls, because ShowOffset may have changed as well.
        /// </summary>
        public void DisplayedFormatChanged()
        {
            minutesList.Visibility = Converter.ParseVisibility(_timePicker.ShowMinutes);
            minuteHeader.Visibility = Converter.ParseVisibility(_timePicker.ShowMinutes);
            secondsList.Visibility = Converter.ParseVisibility(_timePicker.ShowSeconds);
            secondHeader.Visibility = Converter.ParseVisibility(_timePicker.ShowSeconds);
            miliSecondsList.Visibility = Converter.ParseVisibility(_timePicker.ShowMiliseconds);
            milisecondHeader.Visibility = Converter.ParseVisibility(_timePicker.ShowMiliseconds);

            ShowOnlyExistingOffsetsChanged(this, null);
        }

        public void SelectValuesInPopupList()
        {
            // A section that is not displayed is null, so that list's SelectedValue becomes null.
            _selectingValuesInPopup = true;
            hoursList.SelectedValue = _timePicker.Sections.HourSection?.Value;
            minutesList.SelectedValue = _timePicker.Sections.MinuteSection?.Value;
            secondsList.SelectedValue = _timePicker.Sections.SecondSection?.Value;
            miliSecondsList.SelectedValue = _timePicker.Sections.MiliSecondSection?.Value;
            offsetHoursList.SelectedValue = _timePicker.Sections.OffsetHourSection?.Value;
            offsetMinutesList.SelectedValue = _timePicker.Sections.OffsetMinuteSection?.Value;
            // All other sections can be retrieved from sections, but existing offset needs to be iterated;
            offsetExistingList.SelectedValue = _existingOffsets.Find(x => x.Offset == _timePicker.Offset);
            _selectingValuesInPopup = false;
        }

        private void InitializePopupLists()
        {
            // Items are plain ints, so the handlers can unbox SelectedItem with an (int) cast.
            // Offset hours stop at 14 to match Sections.MAX_OFFSET_HOUR; the sign is set
            // separately through the sign button.
            hoursList.ItemsSource = Enumerable.Range(0, 24); // 0 - 23
            minutesList.ItemsSource = Enumerable.Range(0, 60); // 0 - 59
            secondsList.ItemsSource = Enumerable.Range(0, 60); // 0 - 59
            miliSecondsList.ItemsSource = Enumerable.Range(0, 1000); // 0 - 999
            offsetHoursList.ItemsSource = Enumerable.Range(0, 15); // 0 - 14
            offsetMinutesList.ItemsSource = Enumerable.Range(0, 60); // 0 - 59

            // Runs after every ItemsSource is assigned, so hidden lists are already populated when
            // they are shown.
            DisplayedFormatChanged();
        }

        private void hoursList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_selectingValuesInPopup) return;

            // SelectedItem is null when the selection is cleared. The fallback to 0 writes hour 0
            // instead of failing the cast.
            var value = hoursList.SelectedItem ?? 0;
            _timePicker.ChangeSectionValue(_timePicker.Sections.HourSection, (int)value);
        }

        private void minutesList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_selectingValuesInPopup) return;

            // Same pattern as the hour list: a cleared selection is written as 0.
            var value = minutesList.SelectedItem ?? 0;
            _timePicker.ChangeSectionValue(_timePicker.Sections.MinuteSection, (int)value);
        }

        private void secondsList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_selectingValuesInPopup) return;

            var value = secondsList.SelectedItem ?? 0;
            _timePicker.ChangeSectionValue(_timePicker.Sections.SecondSection, (int)value);
        }

        private void miliSecondsList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_selectingValuesInPopup) return;

            var value = miliSecondsList.SelectedItem ?? 0;
            _timePicker.ChangeSectionValue(_timePicker.Sections.MiliSecondSection, (int)value);
        }

        private void offsetHoursList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_selectingValuesInPopup) return;

            var value = offsetHoursList.SelectedItem ?? 0;
            _timePicker.ChangeSectionValue(_timePicker.Sections.OffsetHourSection, (int)value);
        }

        private void offsetMinutesList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_selectingValuesInPopup) return;

            var value = offsetMinutesList.SelectedItem ?? 0;
            _timePicker.ChangeSectionValue(_timePicker.Sections.OffsetMinuteSection, (int)value);
        }

        private void offsetExistingList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A pure deselection raises this event with no added items. Only a newly chosen entry
            // changes the offset.
            if (e.AddedItems == null || e.AddedItems.Count == 0)
                return;

            if (_selectingValuesInPopup) return;

            var value = e.AddedItems[0] as OffsetHelper;
            // Sets the whole signed offset at once, unlike the other lists, which change one
            // section each.
            _timePicker.Offset = value.Offset;
        }

        private void BtnNowClick(object sender, RoutedEventArgs e)
        {
            _timePicker.SetTimeNow();
            // Closes the picker's popup once the preset time has been applied.
            _timePicker.PART_Popup.IsOpen = false;
        }

        private void BtnUtcNowClick(object sender, RoutedEventArgs e)
        {
            _timePicker.SetTimeUtcNow();
            _timePicker.PART_Popup.IsOpen = false;
        }

        private void BtnZeroClick(object sender, RoutedEventArgs e)
        {
            _timePicker.SetTimeZero();
            _timePicker.PART_Popup.IsOpen = false;
        }

        private void ChangeSignClick(object sender, RoutedEventArgs e)
        {
            // Toggling ShowAlternativeSeparator flips the displayed sign between '+' and '-'. The
            // offset hour and minute values stay unsigned.
            _timePicker.Sections.OffsetSignSection.ShowAlternativeSeparator = !_timePicker.Sections.OffsetSignSection.ShowAlternativeSeparator;
            _timePicker.RefreshValuesInternally();
        }

        private void ShowOnlyExistingOffsetsChanged(object sender, RoutedEventArgs e)
        {
            // Before Initialize, _timePicker is null and the offset area is treated as hidden.
            var showOffset = _timePicker?.ShowOffset ?? false;
            gridShowOnlyExisitingOffsets.Visibility = Converter.ParseVisibility(showOffset);
            // When ShowOffset is true, exactly one offset editor is visible: either the sign
            // button with the hour/minute lists, or the existing list, depending on the checkbox.
            btnOffsetSign.Visibility = Converter.ParseVisibility(showOffset && !chkShowOnlyExisting.IsChecked.Value);
            offsetHourHeader.Visibility = Converter.ParseVisibility(showOffset && !chkShowOnlyExisting.IsChecked.Value);
            offsetHoursList.Visibility = Converter.ParseVisibility(showOffset && !chkShowOnlyExisting.IsChecked.Value);
            offsetMinuteHeader.Visibility = Converter.ParseVisibility(showOffset && !chkShowOnlyExisting.IsChecked.Value);
            offsetMinutesList.Visibility = Converter.ParseVisibility(showOffset && !chkShowOnlyExisting.IsChecked.Value);
            offsetExistingHeader.Visibility = Converter.ParseVisibility(showOffset && chkShowOnlyExisting.IsChecked.Value);
            offsetExistingList.Visibility = Converter.ParseVisibility(showOffset && chkShowOnlyExisting.IsChecked.Value);
        }
    }
}
