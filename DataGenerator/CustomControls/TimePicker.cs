/*
 * Lets the user edit a time of day, and optionally an offset, as text split into sections held by
 * a Sections object, which is kept in step with the Time and Offset dependency properties.
 * PreviewKeyDown turns each keystroke into an edit on the current numeric section.
 * SetTextTimeAndOffsetFromSections then rewrites the text, pushes Time and Offset and raises
 * ValueChanged. The flag _isInternalValueChange stops the property callbacks and TextChanged from
 * feeding these writes back into the sections. The flag _isInternalSelectionChange stops
 * SelectionChanged from reacting to selections the control makes itself.
 */
using SharedComponents.Common.Enums;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DataGenerator.Common.Helper;
using SharedComponents.Common.Helpers;

namespace DataGenerator.CustomControls
{
    /// <summary>
    /// https://docs.microsoft.com/en-us/dotnet/framework/wpf/advanced/walkthrough-creating-a-user-control
    /// </summary>
    public partial class TimePicker : UserControl
    {
        /// <summary>
        /// Defaults to Seconds; any change rebuilds the sections through ChangeSectionDisplayed, so
        /// the text layout follows the new precision.
        /// </summary>
        public static readonly DependencyProperty PrecisionProperty =
            DependencyProperty.Register(nameof(Precision), typeof(DateTimePrecision), typeof(TimePicker),
                new PropertyMetadata(DateTimePrecision.Seconds, PrecisionChanged));

        /// <summary>
        /// Defaults to false; changing it also rebuilds the sections, adding or removing the offset
        /// part of the text.
        /// </summary>
        public static readonly DependencyProperty ShowOffsetProperty =
            DependencyProperty.Register(nameof(ShowOffset), typeof(bool), typeof(TimePicker),
                new PropertyMetadata(false, ShowOffsetChanged));

        /// <summary>
        /// Defaults to true and only drives the visibility of the popup button.
        /// </summary>
        public static readonly DependencyProperty ShowPopupProperty =
            DependencyProperty.Register(nameof(ShowPopup), typeof(bool), typeof(TimePicker),
                new PropertyMetadata(true, ShowPopupChanged));

        /// <summary>
        /// Binds two-way by default, so edits typed in the box reach the bound source without
        /// setting a binding mode.
        /// </summary>
        public static readonly DependencyProperty TimeProperty =
            DependencyProperty.Register(nameof(Time), typeof(TimeSpan), typeof(TimePicker),
                new FrameworkPropertyMetadata(TimeSpan.Zero, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, TimeChanged));

        public static readonly DependencyProperty OffsetProperty =
            DependencyProperty.Register(nameof(Offset), typeof(TimeSpan), typeof(TimePicker),
                new FrameworkPropertyMetadata(TimeSpan.Zero, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OffsetChanged));



        /// <summary>
        /// Set around every write the control makes to Time, Offset or txtTime.Text. While it is
        /// set, TimeChanged, OffsetChanged and txtTime_TextChanged return at once instead of
        /// rebuilding the sections from the value just written.
        /// </summary>
        private bool _isInternalValueChange;
        /// <summary>
        /// Set around programmatic Select calls so txtTime_SelectionChanged does not treat them as
        /// user caret moves.
        /// </summary>
        private bool _isInternalSelectionChange;
        /// <summary>
        /// Key currently handled by PreviewKeyDown. It is cleared at the end of the handler, but
        /// the Left branch and the pass-through keys return before clearing it.
        /// </summary>
        private Key? _pressedKey;
        /// <summary>
        /// Reset on every key down. ManageKeyLeft sets it when a whole section is selected from its
        /// start, and SelectSectionIfCursorAtBegining then skips reselecting so the caret can leave
        /// the section.
        /// </summary>
        private bool _keyLeftHelper;
        /// <summary>
        /// Top-row digit keys only; membership in this map is also what counts as a numeric key
        /// press.
        /// </summary>
        private Dictionary<Key, char> _numberKeys = new Dictionary<Key, char>()
        {
            { Key.D0, '0' },
            { Key.D1, '1' },
            { Key.D2, '2' },
            { Key.D3, '3' },
            { Key.D4, '4' },
            { Key.D5, '5' },
            { Key.D6, '6' },
            { Key.D7, '7' },
            { Key.D8, '8' },
            { Key.D9, '9' }
        };

        /// <summary>
        /// Raised after every sync from the sections, including syncs caused by setting Time or
        /// Offset from outside.
        /// </summary>
        public event EventHandler<EventArgs> ValueChanged;
        internal Sections Sections { get; set; }

        public bool ShowMinutes => this.Precision < DateTimePrecision.Minutes;
        public bool ShowSeconds => this.Precision < DateTimePrecision.Seconds;
        public bool ShowMiliseconds => this.Precision < DateTimePrecision.Milliseconds;

        /// <summary>
        /// Datetime precission for display
        /// </summary>
        public DateTimePrecision Precision
        {
            get => (DateTimePrecision) GetValue(PrecisionProperty);
            set => SetValue(PrecisionProperty, value);
        }

        private static void PrecisionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ChangeSectionDisplayed(d as TimePicker);
        }

        public bool ShowOffset
        {
            get => (bool) GetValue(ShowOffsetProperty);
            set => SetValue(ShowOffsetProperty, value);
        }

        private static void ShowOffsetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ChangeSectionDisplayed(d as TimePicker);
        }
        public bool ShowPopup
        {
            get => (bool)GetValue(ShowPopupProperty);
            set => SetValue(ShowPopupProperty, value);
        }

        private static void ShowPopupChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as TimePicker).btnShowPopup.Visibility = Converter.ParseVisibility((bool?)e.NewValue);
        }

        public TimeSpan Time
        {
            get => (TimeSpan) GetValue(TimeProperty);
            set => SetValue(TimeProperty, value);
        }

        /// <summary>
        /// An external change to Time is split into sections while the current Offset is kept.
        /// Internal writes are ignored because SetTextTimeAndOffsetFromSections sets Time itself.
        /// </summary>
        private static void TimeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TimePicker that = d as TimePicker;
            if (that._isInternalValueChange)
                return;
            TimeSpan value = (TimeSpan) e.NewValue;
            that.ChangeValuesInternally(value, that.Offset);
        }

        public TimeSpan Offset
        {
            get => (TimeSpan) GetValue(OffsetProperty);
            set => SetValue(OffsetProperty, value);
        }

        /// <summary>
        /// Mirrors TimeChanged: a new Offset is applied together with the current Time.
        /// </summary>
        private static void OffsetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TimePicker that = d as TimePicker;
            if (that._isInternalValueChange)
                return;
            TimeSpan value = (TimeSpan) e.NewValue;
            that.ChangeValuesInternally(that.Time, value);
        }

        public TimePicker()
        {
            InitializeComponent();
            // Sections are built only after InitializeComponent, because they need txtTime and the
            // popup needs its named parts.
            ResetSections(TimeSpan.Zero, TimeSpan.Zero);
        }

        /// <summary>
        /// Replaces the whole Sections object rather than updating values, so a new precision or
        /// offset setting changes the section layout, and the popup is initialized again against
        /// it.
        /// </summary>
        private void ResetSections(TimeSpan time, TimeSpan offset)
        {
            _isInternalValueChange = true;
            this.Sections = new Sections(this, this.txtTime, time, offset);
            SetTextTimeAndOffsetFromSections();
            timePickerPopup.Initialize(this);
            _isInternalValueChange = false;
        }

        /// <summary>
        /// The sections are the source of truth here: text, Time and Offset are all taken from
        /// them. Callers set _isInternalValueChange first; otherwise the Time and Offset writes
        /// would call ChangeValuesInternally again.
        /// </summary>
        private void SetTextTimeAndOffsetFromSections()
        {
            txtTime.Text = this.Sections.GetFormattedText(true);
            TimeAndOffset values = this.Sections.GetTimeAndOffsetFromSections();
            Time = values.Time;
            Offset = values.Offset;
            ValueChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Rebuilds the layout with the current Time and Offset, so a format change keeps the
        /// value.
        /// </summary>
        internal void ResetSections()
        {
            ResetSections(this.Time, this.Offset);
        }

        private void DeleteTime(object sender, RoutedEventArgs e)
        {
            ChangeValuesInternally(TimeSpan.Zero, TimeSpan.Zero);
        }

        /// <summary>
        /// Rewriting Text moves the caret, so the old SelectionStart is saved and restored shifted
        /// by selectionDifferenct; for example, caret 4 with difference 2 ends at 6.
        /// </summary>
        internal void RefreshValuesInternally(int selectionDifferenct = 0)
        {
            _isInternalValueChange = true;
            int startSelection = txtTime.SelectionStart;
            SetTextTimeAndOffsetFromSections();
            txtTime.Select(startSelection + selectionDifferenct, 0);
            _isInternalValueChange = false;
        }

        private void ChangeValuesInternally(TimeSpan time, TimeSpan offset)
        {
            _isInternalValueChange = true;
            this.Sections.SetSections(time, offset);
            SetTextTimeAndOffsetFromSections();
            _isInternalValueChange = false;
        }

        /// <summary>
        /// Every key that reaches the end of this handler is marked Handled, so the TextBox never
        /// inserts characters itself and letters are swallowed. Home, End, Right and Ctrl+A, C or V
        /// pass through untouched, and Left also returns early so the TextBox still moves the
        /// caret.
        /// </summary>
        private void txtTime_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            _keyLeftHelper = false;
            if (IsKeyAllowedButWithoutAdditionalEffect(e))
                return;
            _pressedKey = e.Key;

            if (e.Key == Key.Left)
            {
                ManageKeyLeft();
                return;
            }
            if (e.Key == Key.Up || e.Key == Key.Down)
            {
                ManageUpDownKeys(e.Key);
            }
            else if (e.Key == Key.Delete)
            {
                // Delete with a selection zeroes every selected digit; without one it zeroes only
                // the digit at the caret.
                if (txtTime.SelectionLength > 0)
                    ClearSelectedData(true);
                else
                    this.ManageDeleteKey();
            }
            else if (e.Key == Key.Back)
            {
                ManageBackspaceKey();
            }
            else if (e.Key == Key.Space)
            {
                ClearSelectedData(true);
                ManageSpaceKey();
            }
            else if (e.Key == Key.Oem1)
            {
                // Oem1 jumps to the next section instead of typing a separator.
                ManageSemiColonKey();
            }
            else if (e.Key == Key.OemPlus || e.Key == Key.OemMinus)
            {
                ManageOffsetSignKeys(e);
            }
            else if(_numberKeys.ContainsKey(e.Key))
            {
                ClearSelectedData(false);
                ManageNumericKey(e);
            }
            _pressedKey = null;
            e.Handled = true;
        }

        /// <summary>
        /// Only records state. The caret move itself is left to the TextBox because PreviewKeyDown
        /// returns without setting Handled.
        /// </summary>
        private void ManageKeyLeft()
        {
            if (txtTime.SelectionLength == 0)
                return;
            NumericSection sectionToChange = this.Sections.GetCurrentNumericSection();
            int sectionLength = GetNumericSectionLength(sectionToChange);
            _keyLeftHelper = txtTime.SelectionLength == sectionLength && txtTime.SelectionStart == sectionToChange.From;
        }

        /// <summary>
        /// Separators count as one character. A section being typed into shows LengthCurrent
        /// digits, otherwise its fixed Length.
        /// </summary>
        private int GetNumericSectionLength(Section section)
        {
            NumericSection numericSection = section as NumericSection;
            if (numericSection == null)
                return 1;
            if (numericSection.IsEdited)
                return numericSection.LengthCurrent;
            return numericSection.Length;
        }

        private void ManageSpaceKey()
        {
            txtTime.Select(txtTime.SelectionStart + 1, 0);

        }

        /// <summary>
        /// A fully selected section enters edit mode. A caret at the section's end moves into the
        /// numeric section after the following separator (Next.Next). At the end of the last
        /// section null is returned and the digit is dropped.
        /// </summary>
        private NumericSection GetSectionToEdit()
        {
            NumericSection sectionToChange = this.Sections.GetCurrentNumericSection();
            if (sectionToChange.IsSelected(txtTime))
            {
                sectionToChange.IsEdited = true;
            }
            else if (txtTime.SelectionStart == sectionToChange.To)
            {
                if (sectionToChange.Next == null)
                    return null;
                sectionToChange.IsEdited = false;
                sectionToChange = sectionToChange.Next.Next as NumericSection;
                sectionToChange.IsEdited = true;
                txtTime.Select(sectionToChange.From, 0);
            }

            return sectionToChange;
        }

        /// <summary>
        /// A selection is zeroed first, including its first character; otherwise the digit before
        /// the caret is zeroed. In both cases the caret then steps one place left, and nothing
        /// happens when it is already at position 0.
        /// </summary>
        private void ManageBackspaceKey()
        {
            bool selectionCleared = false;
            if (txtTime.SelectionLength > 0)
            {
                ClearSelectedData(true);
                selectionCleared = true;
            }

            if (txtTime.SelectionStart - 1 < 0)
                return;

            if (!selectionCleared)
                ReplaceCharOnIndex(txtTime.SelectionStart - 1, '0');

            txtTime.Select(txtTime.SelectionStart - 1, 0);
        }

        private void InternalSelectionChange(int newSelection)
        {
            if (newSelection < 0)
                return;
            _isInternalSelectionChange = true;
            txtTime.Select(newSelection, 0);
            _isInternalSelectionChange = false;
        }

        private void ManageDeleteKey()
        {
            ReplaceCharOnIndex(txtTime.SelectionStart, '0');
        }

        /// <summary>
        /// Before a digit is typed, clearFirstChar is false because that first character is about
        /// to be overwritten. When a digit is pressed over exactly one whole selected section
        /// nothing is cleared, so edit mode in GetSectionToEdit handles the replacement.
        /// </summary>
        private void ClearSelectedData(bool clearFirstChar)
        {
            if (txtTime.SelectionLength == 0)
                return;

            int selection = txtTime.SelectionStart;
            if (!clearFirstChar)
                selection += 1;

            for (int i = selection; i < txtTime.SelectionStart + txtTime.SelectionLength; i++)
            {
                Section section = this.Sections.GetSectionByTextIndex(i);
                if (section == null || section is SeparatorSection)
                    continue;
                if (IsNumericKeyPressed() && IsSelectedOnlyOneWholeSection(section))
                    return;
                ReplaceWithDefault(section as NumericSection, i);
            }

            RefreshValuesInternally();
        }

        private bool IsSelectedOnlyOneWholeSection(Section section)
        {
            return txtTime.SelectionStart == section.From && txtTime.SelectionLength == section.Length;
        }

        /// <summary>
        /// After the change the caret goes back to the position that Sections reports as
        /// OldSelectionStart, with selection events suppressed.
        /// </summary>
        private void ReplaceCharOnIndex(int index, char newChar)
        {
            Section section = this.Sections.GetSectionByTextIndex(index);
            if (section == null || section is SeparatorSection)
                return;

            _isInternalSelectionChange = true;
            ReplaceCharacterIfValid(section as NumericSection, index, newChar);
            txtTime.Select(this.Sections.OldSelectionStart, 0);
            _isInternalSelectionChange = false;
        }

        /// <summary>
        /// In edit mode, with the caret right after the typed digits, the digit is appended, so
        /// typing 1 then 2 gives 12. Otherwise it overwrites the digit at the caret and the caret
        /// advances only if the new value validates.
        /// </summary>
        private void ManageNumericKey(KeyEventArgs e)
        {
            NumericSection numericSection = GetSectionToEdit();
            if (numericSection == null)
                return;
            char keyValue = _numberKeys[e.Key];
            if (numericSection.IsEdited && IsCursorOnLastPositionInSection(numericSection))
            {
                this.AppendToEditedValue(numericSection, keyValue);
                return;
            }
            if (ReplaceCharacterIfValid(numericSection, keyValue))
                SelectNextCharOrSection(this.Sections.OldSelectionStart, numericSection);

        }

        private bool IsCursorOnLastPositionInSection(NumericSection section)
        {
            return txtTime.SelectionStart == section.From + section.LengthCurrent;
        }

        /// <summary>
        /// If a section's Max is 23 and it holds 3, typing 5 gives "35". That fails and exceeds
        /// Max, so 5 starts the next numeric section instead. The caret lands just after that
        /// digit: with next.From 3 and caret 1, extraSelection is 3 and the caret ends at 4. A
        /// value that fails for any other reason is simply ignored.
        /// </summary>
        private void AppendToEditedValue(NumericSection section, char newChar)
        {
            string appendValue = String.Concat(section.Value.ToString(), newChar.ToString());
            
            if (section.ValidateAndSetValue(appendValue))
            {
                RefreshValuesInternally();
                SelectNextCharOrSection(this.Sections.OldSelectionStart, section);
                return;
            }

            if (Int32.Parse(appendValue) > section.Max && section.Next != null)
            {
                NumericSection seondNumericSectionToEdit = section.Next.Next as NumericSection;
                section.IsEdited = false;
                seondNumericSectionToEdit.IsEdited = true;
                seondNumericSectionToEdit.Value = Int32.Parse(newChar.ToString());
                int extraSelection = seondNumericSectionToEdit.From + 1 - txtTime.SelectionStart;
                RefreshValuesInternally(extraSelection);
            }
        }

        /// <summary>
        /// Sets the value without validation, because a zero digit is used only to clear.
        /// </summary>
        private void ReplaceWithDefault(NumericSection section, int index)
        {
            string newValueText = GetNewValueForSection(section, index, '0');
            section.Value = Int32.Parse(newValueText);
        }
        private bool ReplaceCharacterIfValid(NumericSection section, int index, char newChar)
        {
            string newValueText = GetNewValueForSection(section, index, newChar);
            if (section.ValidateAndSetValue(Int32.Parse(newValueText)))
            {
                RefreshValuesInternally();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Copies the section text and swaps the character at the index relative to the section
        /// start, checked only within LengthCurrent. For example, Text "45", From 3 and index 4
        /// with '0' gives "40"; an index outside leaves the text unchanged.
        /// </summary>
        private string GetNewValueForSection(NumericSection section, int index, char newChar)
        {
            int indexInSection = index - section.From;
            char[] currentChars = section.Text.ToCharArray();
            for (int i = 0; i < section.LengthCurrent; i++)
            {
                if (i == indexInSection)
                    currentChars[i] = newChar;
            }
            return new string(currentChars);
        }

        private bool ReplaceCharacterIfValid(NumericSection section, char newChar)
        {
            return ReplaceCharacterIfValid(section, txtTime.SelectionStart, newChar);
        }

        /// <summary>
        /// At the end of a section with a successor, the next section is selected first. Then,
        /// whenever selectionStart is before the end of the text, the caret is placed one past it
        /// with nothing selected.
        /// </summary>
        private void SelectNextCharOrSection(int selectionStart, NumericSection section)
        {
            if (selectionStart == section.To && section.Next != null)
                txtTime.Select(section.Next.To, section.Next.Next.Length);
            if (selectionStart < txtTime.Text.Length)
                txtTime.Select(selectionStart + 1, 0);
        }

        /// <summary>
        /// Only works when the offset is shown, and minus switches the sign separator. Text is
        /// written without the internal flag, so TextChanged parses it back into the sections and
        /// the sign reaches Offset that way.
        /// </summary>
        private void ManageOffsetSignKeys(KeyEventArgs e)
        {
            if (!ShowOffset)
                return;
            this.Sections.OffsetSignSection.ShowAlternativeSeparator = e.Key == Key.OemMinus;
            txtTime.Text = this.Sections.GetFormattedText(false);
            txtTime.Select(this.Sections.OffsetSignSection.To, 0);
        }

        private bool IsKeyAllowedButWithoutAdditionalEffect(KeyEventArgs e)
        {
            if (e.Key == Key.End || e.Key == Key.Home)
                return true;
            if (e.Key == Key.Right)
                return true;
            if (e.Key == Key.Oem1)
                return false;
            if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                if (e.Key == Key.A || e.Key == Key.C || e.Key == Key.V)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Moves the caret past the separator that follows the current section; on the last section
        /// nothing moves.
        /// </summary>
        private void ManageSemiColonKey()
        {
            NumericSection seconSection = this.Sections.GetCurrentNumericSection();
            if (seconSection.Next == null)
                return;
            txtTime.Select(seconSection.To + 1, 0);
        }

        /// <summary>
        /// Steps the current section by plus or minus one. Then the caret is restored and the
        /// section reselected if the caret sits at its start, with both flags set so neither
        /// handler reacts.
        /// </summary>
        private void ManageUpDownKeys(Key key)
        {
            _isInternalValueChange = true;
            int indexChange = key == Key.Up ? 1 : -1;
            this.Sections.GetCurrentNumericSection().IncrementValue(indexChange);
            _isInternalSelectionChange = true;
            SetTextTimeAndOffsetFromSections();
            txtTime.Select(this.Sections.OldSelectionStart, 0);
            SelectSectionIfCursorAtBegining();
            _isInternalSelectionChange = false;

            _isInternalValueChange = false;
        }

        /// <summary>
        /// Handles text changes the control did not make itself, such as a paste, by parsing the
        /// whole text into sections and reformatting it.
        /// </summary>
        private void txtTime_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (_isInternalValueChange)
                return;
            _isInternalValueChange = true;
            this.Sections.SetSections(txtTime.Text);
            SetTextTimeAndOffsetFromSections();
            _isInternalValueChange = false;
        }

        /// <summary>
        /// Popup list selections are synced with the current values before the popup opens.
        /// </summary>
        private void OpenPopup(object sender, RoutedEventArgs e)
        {
            timePickerPopup.SelectValuesInPopupList();
            this.PART_Popup.IsOpen = true;
        }

        /// <summary>
        /// Uses the UTC time of day, whose offset is zero.
        /// </summary>
        [SuppressMessage("ReSharper", "UnusedMember.Global")]
        public void SetTimeUtcNow()
        {
            DateTimeOffset utcNow = DateTimeOffset.UtcNow;
            ChangeValuesInternally(utcNow.TimeOfDay, utcNow.Offset);
        }

        [SuppressMessage("ReSharper", "UnusedMember.Global")]
        public void SetTimeZero()
        {
            ChangeValuesInternally(TimeSpan.Zero, TimeSpan.Zero);
        }

        [SuppressMessage("ReSharper", "UnusedMember.Global")]
        public void SetTimeNow()
        {
            DateTimeOffset currentTime = DateTimeOffset.Now;
            ChangeValuesInternally(currentTime.TimeOfDay, currentTime.Offset);
        }

        /// <summary>
        /// Leaving the box ends edit mode on every section, so partly typed values are redrawn at
        /// full length.
        /// </summary>
        private void txtTime_LostFocus(object sender, RoutedEventArgs e)
        {
            foreach (Section section in this.Sections)
            {
                section.IsEdited = false;
            }
            RefreshValuesInternally();
        }

        /// <summary>
        /// Ignored while a digit is typed. When the caret moves to another section while one is
        /// still in edit mode, that section is closed and redrawn. If the caret was past its start,
        /// it shifts by the added padding: a two-digit section showing "5" becomes "05" and later
        /// text moves right by 1.
        /// </summary>
        private void txtTime_SelectionChanged(object sender, RoutedEventArgs e)
        {
            if (_isInternalSelectionChange)
                return;
            if (IsNumericKeyPressed())
                return;

            NumericSection newSection = this.Sections.GetCurrentNumericSection();
            NumericSection sectionThatSHouldNotBeEdited = this.Sections.GetEditedNumericSection();
            if (sectionThatSHouldNotBeEdited != null && sectionThatSHouldNotBeEdited != newSection)
            {
                int differenceInSelectionBeforeFormating = 0;
                if (txtTime.SelectionStart > sectionThatSHouldNotBeEdited.From)
                    differenceInSelectionBeforeFormating = sectionThatSHouldNotBeEdited.Length - sectionThatSHouldNotBeEdited.LengthCurrent;
                sectionThatSHouldNotBeEdited.IsEdited = false;
                this.RefreshValuesInternally(differenceInSelectionBeforeFormating);
            }
            SelectSectionIfCursorAtBegining();
        }

        private bool IsNumericKeyPressed()
        {
            return _pressedKey.HasValue && _numberKeys.ContainsKey(_pressedKey.Value);
        }

        /// <summary>
        /// Selecting the whole section when the caret is at its start lets the next digit overwrite
        /// it. This is skipped when text is already selected, after Backspace, or when Left is
        /// leaving a selected section.
        /// </summary>
        private void SelectSectionIfCursorAtBegining()
        {
            if (txtTime.SelectionLength > 0)
                return;
            if (_pressedKey == Key.Back)
                return;
            if (_keyLeftHelper)
                return;

            _isInternalSelectionChange = true;
            foreach (Section section in this.Sections)
            {
                if (section is SeparatorSection)
                    continue;
                if (txtTime.SelectionStart == section.From)
                {
                    int sectionLength = GetNumericSectionLength(section);
                    txtTime.Select(section.From, sectionLength);
                }
            }
            _isInternalSelectionChange = false;
        }

        /// <summary>
        /// The popup is told about the new format before the sections are rebuilt with the current
        /// values.
        /// </summary>
        private static void ChangeSectionDisplayed(TimePicker that)
        {
            that.timePickerPopup?.DisplayedFormatChanged();
            that.ResetSections();
        }

        /// <summary>
        /// Sets one section's value and resyncs the text and properties; a null section only
        /// resyncs.
        /// </summary>
        internal void ChangeSectionValue(NumericSection section, Int32 newValue)
        {
            _isInternalValueChange = true;
            if (section != null)
                section.Value = newValue;
            SetTextTimeAndOffsetFromSections();
            _isInternalValueChange = false;
        }
    }
}
