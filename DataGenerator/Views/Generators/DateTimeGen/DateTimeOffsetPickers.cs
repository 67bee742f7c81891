using System;
using System.Windows.Controls;
using DataGenerator.CustomControls;

namespace DataGenerator.Views.Generators.DateTimeGen
{
    /// <summary>
    /// Edits a DateTimeOffset value with a DatePicker (date) and a TimePicker (time and offset)
    /// </summary>
    internal class DateTimeOffsetPickers
    {
        private readonly DatePicker _datePicker;
        private readonly TimePicker _timePicker;
        private readonly Action<DateTimeOffset> _setValue;
        /// <summary>
        /// True while Show fills the pickers, so the change events it raises are not written back
        /// as edits.
        /// </summary>
        private bool _isShowing;

        public DateTimeOffsetPickers(DatePicker datePicker, TimePicker timePicker, Action<DateTimeOffset> setValue)
        {
            _datePicker = datePicker;
            _timePicker = timePicker;
            _setValue = setValue;
            _datePicker.SelectedDateChanged += (s, e) => PickersChanged();
            _timePicker.ValueChanged += (s, e) => PickersChanged();
        }

        public void Show(DateTimeOffset? value)
        {
            _isShowing = true;
            _datePicker.SelectedDate = value?.Date;
            // With a null value the date is cleared and both offset and time fall back to zero.
            _timePicker.Offset = value?.Offset ?? TimeSpan.Zero;
            _timePicker.Time = value?.TimeOfDay ?? TimeSpan.Zero;
            _isShowing = false;
        }

        private void PickersChanged()
        {
            // A time change without a selected date never writes a value.
            if (_isShowing || _datePicker.SelectedDate == null)
            {
                return;
            }
            // .Date drops any time part of the picker's date. Example: that day plus 13:30 with
            // offset +02:00 gives that day 13:30+02:00.
            _setValue(new DateTimeOffset(_datePicker.SelectedDate.Value.Date + _timePicker.Time, _timePicker.Offset));
        }
    }
}
