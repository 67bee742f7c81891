/*
 * Models a time picker's text as a chain of sections: numeric fields separated by single-character
 * separators, each owning a fixed half-open range [From, To) of the text box text. Sections
 * creates only the fields that the picker's Show flags call for and links each to its predecessor.
 * Positions are derived from the previous section's To, and the chain is stored in display order
 * in _sections. Its methods convert between the chain and TimeSpan values or a typed string, and
 * map the caret to the field being edited. The offset hour and offset minute sections validate
 * each other so the offset never exceeds 14:00.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Controls;

namespace DataGenerator.CustomControls
{

    /// <summary>
    /// Enumerates only the sections in use, in the order they appear in the text.
    /// </summary>
    public class Sections : IEnumerable<Section>
    {
        public const char TIME_SEPARATOR = ':';
        public const char MILISECOND_SEPARATOR = '.';
        public const char OFFSET_MINUS_SEPARATOR = '-';
        public const char OFFSET_PLUS_SEPARATOR = '+';
        public const char DEFAULT_NUMERIC = '0';

        /// <summary>
        /// Offset hours are stored as absolute values up to MAX_OFFSET_HOUR; the sign is held by
        /// OffsetSignSection.
        /// </summary>
        public const int MAX_OFFSET_HOUR = +14;
        public const int MIN_OFFSET_HOUR = -14;
        public const int MAX_HOUR = 23;
        public const int MAX_MINUTE = 59;
        public const int MAX_SECOND = 59;
        public const int MAX_MILISECOND = 999;

        /// <summary>
        /// Text box whose caret GetFormattedText and GetCurrentNumericSection read.
        /// </summary>
        private TextBox _txt;
        private TimePicker _timePicker;

        /// <summary>
        /// Non-null sections in display order, built by ResetSections.
        /// </summary>
        private List<Section> _sections;

        public string Text
        {
            get { return GetFormattedText(false); }
        }

        /// <summary>
        /// Caret position saved by GetFormattedText when it is called with true.
        /// </summary>
        public int OldSelectionStart { get; private set; }

        public NumericSection HourSection { get; private set; }
        public SeparatorSection HourSeparatorSection { get; private set; }
        public NumericSection MinuteSection { get; private set; }
        public SeparatorSection MinuteSeparatorSection { get; private set; }
        public NumericSection SecondSection { get; private set; }
        public SeparatorSection SecondSeparatorSection { get; private set; }
        public NumericSection MiliSecondSection { get; private set; }
        public SeparatorSection OffsetSignSection { get; private set; }
        public NumericSection OffsetHourSection { get; private set; }
        public SeparatorSection OffsetHourSeparatorSection { get; private set; }
        public NumericSection OffsetMinuteSection { get; private set; }



        /// <summary>
        /// The layout is fixed here from the picker's Show flags. SetSections later changes only
        /// the values, not the layout.
        /// </summary>
        public Sections(TimePicker timePicker, TextBox txtBox, TimeSpan time, TimeSpan offset)
        {
            _timePicker = timePicker;
            this._txt = txtBox;
            ResetSections(time, offset);
        }

        /// <summary>
        /// Picks the rightmost numeric field by checking the picker's flags from the right end
        /// backwards.
        /// </summary>
        public NumericSection Last()
        {
            if (_timePicker.ShowOffset)
                return this.OffsetMinuteSection;

            if (_timePicker.ShowMiliseconds)
                return this.MiliSecondSection;

            if (_timePicker.ShowSeconds)
                return this.SecondSection;

            return this.MinuteSection;
        }

        private void ResetSections(TimeSpan time, TimeSpan offset)
        {
            ClearSections();
            // Fixed positions when every field is shown: hour 0..2, ':' 2..3, minute 3..5, ':'
            // 5..6, second 6..8, separator 8..9, millisecond 9..12, sign 12..13, offset hour
            // 13..15, ':' 15..16, offset minute 16..18. For example "13:05:07:042+02:00". Seconds
            // are built only inside minutes, and milliseconds only inside seconds.
            HourSection = new NumericSection(null, 2, time.Hours, MAX_HOUR);
            if (_timePicker.ShowMinutes)
            {
                HourSeparatorSection = new SeparatorSection(HourSection, TIME_SEPARATOR, null);
                MinuteSection = new NumericSection(HourSeparatorSection, 2, time.Minutes, MAX_MINUTE);

                if (_timePicker.ShowSeconds)
                {
                    MinuteSeparatorSection = new SeparatorSection(MinuteSection, TIME_SEPARATOR, null);
                    SecondSection = new NumericSection(MinuteSeparatorSection, 2, time.Seconds, MAX_SECOND);

                    if (_timePicker.ShowMiliseconds)
                    {
                        // Shows ':' unless ShowAlternativeSeparator is set, in which case it shows
                        // '.'. SetSections(string) accepts either character because it maps '.' to
                        // ':' before splitting.
                        SecondSeparatorSection = new SeparatorSection(SecondSection, TIME_SEPARATOR, MILISECOND_SEPARATOR);
                        MiliSecondSection = new NumericSection(SecondSeparatorSection, 3, time.Milliseconds, MAX_MILISECOND);
                    }
                }
            }

            if (_timePicker.ShowOffset)
            {
                // The sign follows the deepest time field that was created, so the sign's From
                // equals that field's To.
                var lastSection = GetLastSectionBeforeOffset();
                OffsetSignSection = new SeparatorSection(lastSection, OFFSET_PLUS_SEPARATOR, OFFSET_MINUS_SEPARATOR);
                // For a negative TimeSpan, Hours and Minutes are both negative. For example -05:30
                // gives sign '-', hour 5 and minute 30.
                if (offset < TimeSpan.Zero)
                    OffsetSignSection.ShowAlternativeSeparator = true;
                OffsetHourSection = new OffsetHourSection(OffsetSignSection, 2, Math.Abs(offset.Hours), MAX_OFFSET_HOUR);
                OffsetHourSeparatorSection = new SeparatorSection(OffsetHourSection, TIME_SEPARATOR, null);
                OffsetMinuteSection = new OffsetMinuteSection(OffsetHourSeparatorSection, 2, Math.Abs(offset.Minutes), MAX_MINUTE);
            }

            // Must run after every section exists, since it collects the non-null ones.
            _sections = GetOnlyUsedSections();
        }

        /// <summary>
        /// Concatenates each section's Text. A field being edited renders without padding, so the
        /// result can be shorter than the fixed positions.
        /// </summary>
        internal string GetFormattedText(bool storePreviousSelection)
        {
            if (storePreviousSelection)
                OldSelectionStart = _txt.SelectionStart;

            var txt = new StringBuilder();
            foreach (var section in _sections)
            {
                txt.Append(section.Text);
            }
            return txt.ToString();
        }

        public IEnumerator<Section> GetEnumerator()
        {
            return _sections.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        private void ClearSections()
        {
            HourSection = null;
            HourSeparatorSection = null;
            MinuteSection = null;
            MinuteSeparatorSection = null;
            SecondSection = null;
            SecondSeparatorSection = null;
            MiliSecondSection = null;
            OffsetSignSection = null;
            OffsetHourSection = null;
            OffsetHourSeparatorSection = null;
            OffsetMinuteSection = null;
        }

        /// <summary>
        /// Updates values only. Sections that are absent because their field is hidden are skipped,
        /// so those time components are dropped.
        /// </summary>
        public void SetSections(TimeSpan time, TimeSpan offset)
        {
            if (HourSection != null)
                HourSection.Value = time.Hours;
            if (MinuteSection != null)
                MinuteSection.Value = time.Minutes;
            if (SecondSection != null)
                SecondSection.Value = time.Seconds;
            if (MiliSecondSection != null)
                MiliSecondSection.Value = time.Milliseconds;
            if (OffsetSignSection != null)
                OffsetSignSection.ShowAlternativeSeparator = offset < TimeSpan.Zero;
            if (OffsetHourSection != null)
                OffsetHourSection.Value = Math.Abs(offset.Hours);
            if (OffsetMinuteSection != null)
                OffsetMinuteSection.Value = Math.Abs(offset.Minutes);
        }

        /// <summary>
        /// Ranges are half-open, so an index equal to a section's To belongs to the next section.
        /// An index past the end returns null.
        /// </summary>
        public Section GetSectionByTextIndex(int index)
        {
            foreach (var section in this._sections)
            {
                if (index >= section.From && index < section.To)
                    return section;
            }
            return null;
        }

        /// <summary>
        /// Maps the caret to the numeric field being typed into. If an earlier field is being
        /// edited and shows fewer characters than its fixed width, the caret is shifted right by
        /// the difference. Example: hour edited to 5 shows "5:", so a caret at index 2 becomes 3
        /// and lands in the minute range 3..5. A caret on a separator resolves to the field before
        /// it.
        /// </summary>
        public NumericSection GetCurrentNumericSection()
        {
            int start = _txt.SelectionStart;
            // A caret after the last character lies outside every half-open range, so this case is
            // handled first.
            if (start == _sections.Last().To)
                return _sections.Last() as NumericSection;
            foreach (var section in _sections)
            {
                if (section.Next == null)
                    return section as NumericSection;

                if (section.IsEdited)
                {
                    var edited = section as NumericSection;
                    start += section.Length - edited.Value.ToString().Length;

                }
                if (start >= section.From && start < section.To)
                {
                    if (section is NumericSection)
                        return section as NumericSection;
                    return (section as SeparatorSection).Previous as NumericSection;
                }
            }
            throw new NotSupportedException();
        }

        /// <summary>
        /// Absent sections count as zero. The '-' sign negates both offset parts, so "-05:30"
        /// yields an offset of -5h -30m.
        /// </summary>
        public TimeAndOffset GetTimeAndOffsetFromSections()
        {
            var time = new TimeSpan(0, HourSection?.Value ?? 00, MinuteSection?.Value ?? 00, SecondSection?.Value ?? 00, MiliSecondSection?.Value ?? 00);
            var offsetHours = OffsetHourSection?.Value ?? 0;
            var offsetMinutes = OffsetMinuteSection?.Value ?? 0;
            if (OffsetSignSection?.ShowAlternativeSeparator ?? false)
            {
                offsetMinutes = -offsetMinutes;
                offsetHours = -offsetHours;
            }
            var offset = new TimeSpan(offsetHours, offsetMinutes, 0);

            return new TimeAndOffset(time, offset);
        }

        /// <summary>
        /// Every value is zeroed first, so any field that is not parsed stays 0. Fields are parsed
        /// left to right and parsing stops at the first failure. Example with ShowOffset:
        /// "13:5-02:30" gives hour 13, minute 5, sign '-' and offset 02:30.
        /// </summary>
        public void SetSections(string text)
        {
            SetSections(TimeSpan.Zero, TimeSpan.Zero);
            var timeParts = text.Split(new char[] { OFFSET_MINUS_SEPARATOR, OFFSET_PLUS_SEPARATOR });

            // Two sign characters produce three parts; such text leaves everything at zero.
            if (timeParts.Length >= 3)
                return;

            // '.' becomes ':', so "10:20:30.400" splits into four parts.
            var timeNoOffset = timeParts[0].Replace(MILISECOND_SEPARATOR, TIME_SEPARATOR);
            var time = timeNoOffset.Split(TIME_SEPARATOR);
            // A field is tried only after every field before it has been accepted. Seconds and
            // milliseconds use null-conditionals because those sections may not exist.
            if (time.Length != 0 && HourSection.ValidateAndSetValue(time[0])
                && time.Length > 1 && MinuteSection.ValidateAndSetValue(time[1])
                && time.Length > 2)
            {
                if ((SecondSection?.ValidateAndSetValue(time[2]) ?? false) && time.Length > 3)
                    MiliSecondSection?.ValidateAndSetValue(time[3]);
            }

            if (!_timePicker.ShowOffset) return;
            if (timeParts.Length <= 1) return;
            {
                var offset = timeParts[1].Split(TIME_SEPARATOR);
                if (offset.Length == 0)
                    return;
                // The sign comes from whether the whole text contains '-', not from which
                // character split it.
                OffsetSignSection.ShowAlternativeSeparator = text.Contains(OFFSET_MINUS_SEPARATOR);
                // Offset minutes are parsed only after the offset hour has been accepted.
                if (!OffsetHourSection.ValidateAndSetValue(offset[0])) return;
                if (offset.Length <= 1)
                    return;
                OffsetMinuteSection.ValidateAndSetValue(offset[1]);
            }
        }

        /// <summary>
        /// The order of these checks defines the display and enumeration order.
        /// </summary>
        private List<Section> GetOnlyUsedSections()
        {
            var res = new List<Section>();
            if (HourSection != null) res.Add(HourSection);
            if (HourSeparatorSection != null) res.Add(HourSeparatorSection);
            if (MinuteSection != null) res.Add(MinuteSection);
            if (MinuteSeparatorSection != null) res.Add(MinuteSeparatorSection);
            if (SecondSection != null) res.Add(SecondSection);
            if (SecondSeparatorSection != null) res.Add(SecondSeparatorSection);
            if (MiliSecondSection != null) res.Add(MiliSecondSection);
            if (OffsetSignSection != null) res.Add(OffsetSignSection);
            if (OffsetHourSection != null) res.Add(OffsetHourSection);
            if (OffsetHourSeparatorSection != null) res.Add(OffsetHourSeparatorSection);
            if (OffsetMinuteSection != null) res.Add(OffsetMinuteSection);
            return res;
        }

        /// <summary>
        /// Mirrors the nesting in ResetSections and returns the deepest time field that was
        /// created.
        /// </summary>
        private NumericSection GetLastSectionBeforeOffset()
        {
            if (MiliSecondSection != null)
                return MiliSecondSection;
            if (SecondSection != null)
                return SecondSection;
            if (MinuteSection != null)
                return MinuteSection;
            return HourSection;
        }

        /// <summary>
        /// Returns the first section flagged as edited, or null when none is.
        /// </summary>
        public NumericSection GetEditedNumericSection()
        {
            return this._sections.FirstOrDefault(x => x.IsEdited) as NumericSection;
        }
    }


    /// <summary>
    /// Pairs the time of day with the signed offset built by GetTimeAndOffsetFromSections.
    /// </summary>
    public class TimeAndOffset
    {
        public TimeSpan Time { get; set; }
        public TimeSpan Offset { get; set; }

        public TimeAndOffset(TimeSpan time, TimeSpan offset)
        {
            Time = time;
            Offset = offset;
        }
    }

    /// <summary>
    /// Base of one field: a half-open character range [From, To) plus links to its neighbours.
    /// </summary>
    public abstract class Section
    {
        public abstract string Text { get; }

        public virtual bool IsEdited { get; set; }

        public int Length { get { return To - From; } }
        public int From { get; set; }
        public int To { get; set; }
        public Section Previous { get; set; }
        public Section Next { get; set; }

        /// <summary>
        /// True when exactly this section's fixed range is selected.
        /// </summary>
        public bool IsSelected(TextBox txt)
        {
            return txt.SelectionStart == From && txt.SelectionLength == To - From;
        }

        /// <summary>
        /// Also sets Previous.Next, so creating sections in order builds a doubly linked chain.
        /// </summary>
        protected void SetInitialValues(Section previous, int from, int to)
        {
            Previous = previous;
            if (Previous != null)
                Previous.Next = this;
            this.From = from;
            this.To = to;
        }

    }

    /// <summary>
    /// One-character section. The alternative character serves as the offset sign and the
    /// millisecond separator.
    /// </summary>
    public class SeparatorSection : Section
    {
        public bool ShowAlternativeSeparator { get; set; }
        public char Separator { get; set; }
        public char? AlternativeSeparator { get; set; }

        public override string Text
        {
            get
            {
                // A null AlternativeSeparator turns into an empty string.
                if (ShowAlternativeSeparator)
                    return AlternativeSeparator.ToString();
                return Separator.ToString();
            }
        }

        public SeparatorSection(NumericSection previous, char separator, char? altSeparator)
        {
            Separator = separator;
            AlternativeSeparator = altSeparator;

            // Always one character wide, placed directly after the previous field. previous must
            // not be null.
            SetInitialValues(previous, previous.To, previous.To + 1);
        }
    }

    public class NumericSection : Section
    {
        /// <summary>
        /// Setting this to true resets Value to 0, so typed digits start fresh and Text renders
        /// unpadded.
        /// </summary>
        public override bool IsEdited
        {
            get
            {
                return base.IsEdited;
            }
            set
            {
                base.IsEdited = value;
                if (value)
                    this.Value = 0;
            }
        }

        /// <summary>
        /// Characters currently shown: the unpadded digit count while edited, the fixed width
        /// otherwise.
        /// </summary>
        public int LengthCurrent { get { return IsEdited ? Value.ToString().Length : this.Length; } }

        public int Max { get; set; }
        public int Value { get; set; }

        public override string Text { get { return GetFormattedText(); } }

        public NumericSection(Section previous, int length, int value, int max)
        {
            // The first section starts at 0. Width is fixed by length regardless of the value.
            var start = previous?.To ?? 0;
            Max = max;
            Value = value;

            SetInitialValues(previous, start, start + length);
        }

        /// <summary>
        /// No wrap-around: out-of-range results are rejected and the value is kept. For example,
        /// hour 23 + 1 stays 23.
        /// </summary>
        public virtual void IncrementValue(int change)
        {
            ValidateAndSetValue(Value + change);
        }

        private string GetFormattedText()
        {
            if (IsEdited)
                return Value.ToString();
            return ValueWithPreceedingZeros(Value, Length);
        }

        /// <summary>
        /// Adds one '0' for each position beyond the digit count, so 7 with length 3 gives "007". A
        /// number wider than length is left as it is.
        /// </summary>
        private string ValueWithPreceedingZeros(int value, int length)
        {
            var res = string.Empty;
            var number = value.ToString();
            for (int i = 0; i < length; i++)
            {
                if (i < number.Length) continue;
                res += "0";
            }

            res += number;
            return res;
        }

        public bool ValidateAndSetValue(int value)
        {
            return ValidateAndSetValue(value.ToString());
        }

        /// <summary>
        /// Empty input counts as valid and sets 0. Otherwise the value must parse within 0..Max; on
        /// failure it is left unchanged and false is returned.
        /// </summary>
        public virtual bool ValidateAndSetValue(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                this.Value = 0;
                return true;
            }
            int newValue = 0;
            if (int.TryParse(value, out newValue) && newValue >= 0 && newValue <= Max)
            {
                this.Value = newValue;
                return true;
            }
            return false;
        }
    }

    public class OffsetHourSection : NumericSection
    {
        public OffsetHourSection(Section previous, int length, int value, int max) : base(previous, length, value, max) { }

        /// <summary>
        /// Works on the signed value. With sign '-', value 1 and change +2, the result is +01.
        /// </summary>
        public override void IncrementValue(int change)
        {
            var separator = this.Previous as SeparatorSection;
            var newValue = (separator.ShowAlternativeSeparator ? -Value : Value) + change;
            // The sign is updated before validation, even when the new magnitude is then rejected.
            separator.ShowAlternativeSeparator = newValue < 0;
            ValidateAndSetValue(Math.Abs(newValue));
        }

        public override bool ValidateAndSetValue(string value)
        {
            var valid = base.ValidateAndSetValue(value);
            if (!valid) return valid;
            // Next.Next is the offset minute field, reached across the ':' separator. Hour 14 is
            // accepted only when the minutes are 00; otherwise the hour is reset to 0 and false is
            // returned.
            var offsetMinuteSection = (Next.Next as OffsetMinuteSection);
            if (Value == Max && offsetMinuteSection.Value != 0)
            {
                Value = 0;
                return false;
            }
            return true;
        }
    }

    public class OffsetMinuteSection : NumericSection
    {
        public OffsetMinuteSection(Section previous, int length, int value, int max) : base(previous, length, value, max) { }

        public override bool ValidateAndSetValue(string value)
        {
            var valid = base.ValidateAndSetValue(value);
            if (!valid) return valid;
            // Mirror rule: nonzero minutes are rejected while the hour is at Max, which keeps the
            // offset within ±14:00.
            var offsetHourSection = (Previous.Previous as OffsetHourSection);
            if (offsetHourSection.Value == offsetHourSection.Max && Value != 0)
            {
                Value = 0;
                return false;
            }
            return true;
        }
    }
}
