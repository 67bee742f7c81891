using DataGenerator.Entities;
using DataGenerator.Entities.Generators;
using DataGenerator.Helpers;
using DataGenerator.Resources.Languages;
using DataGenerator.ViewModel.Columns;
using DataGenerator.ViewModel.Generators.Base;
using SharedComponents.Common.Enums;
using SharedComponents.WpfEntities;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace DataGenerator.ViewModel.Generators.DateTimeGen
{
	/// <summary>
	/// Draws a date part and a time part separately between MinValue and MaxValue, optionally
	/// limited to a daily time window and to weekdays. DateTimeOffset columns also get a random
	/// offset.
	/// </summary>
	public class DateTimeRandomGeneratorViewModel : RandomGeneratorViewModel<DateTimeViewModel, DateTimeRandomEntity>
	{
		#region Private properties

		/// <summary>
		/// Set by GetView. While it is null, ShowOnlyExistingOffsets returns false.
		/// </summary>
		private Views.Generators.DateTimeGen.DateTimeRandomGeneratorView _view;
		private readonly TimeSpan _oneDay = TimeSpan.FromDays(1);
		private List<DataGenerator.Common.Helper.OffsetHelper> _existingOffsets;

		#endregion

		#region Public properties

		#region Template

		/// <summary>
		/// Shows the template generator details for the specific generator
		/// </summary>
		public override GeneratorTemplate TemplateDetails => GetTemplateDetails(Languages.genDateTimeRandomDescription);

		#endregion

		#endregion

		#region Constructor

		public DateTimeRandomGeneratorViewModel(DateTimeViewModel columnDetailContentVM) : base(columnDetailContentVM)
		{
			InitializeDefaultValues();
		}

		#endregion

		#region Public Methods

		#region WPF/XAML

		/// <summary>
		/// Gets WPF view with set DataContext to current view model if not set previously
		/// </summary>
		/// <returns></returns>
		public override UserControl GetView()
		{
			_view = base.GetView() as Views.Generators.DateTimeGen.DateTimeRandomGeneratorView;
			return _view;
		}

		#endregion

		#region Get Average Record Size

		/// <summary>
		/// Gets the average size of the inserted value
		/// </summary>
		/// <returns></returns>
		public override AverageRecordSizeWpfEntity GetAverageRecordSizeInBytes()
		{
			var recordSize = ParentVM.CalculateAverageDateTimeRecordSizeIncludingPrecision();
			return CalculateAverageInsertSizeIncludingNullsAndDefaults(recordSize);
		}

		#endregion

		#region Generating values

		/// <summary>
		/// Generates new values
		/// </summary>
		public override List<string> GenerateValues(int numberOfRows)
		{
			var values = new List<string>(numberOfRows);
			var min = Data.MinValue.Value;
			var max = Data.MaxValue.Value;
			Func<int, ValueWithKey> generateRandomFunc;
			if (Column.Type == ColumnDataType.DateTimeOffset)
			{
				// Orders the two offsets so the range holds regardless of which bound has the
				// larger offset.
				var minOffset = min.Offset < max.Offset ? min.Offset : max.Offset;
				var maxOffset = min.Offset < max.Offset ? max.Offset : min.Offset;
				var offsets = GetAllowedOffsets(minOffset, maxOffset);
				// The checkbox state is read once per batch and applies to every row in it.
				var onlyExistingOffsets = ShowOnlyExistingOffsets();
				generateRandomFunc = i => new ValueWithKey(GenerateNewDateWithOffset(min, max, minOffset, maxOffset, offsets, onlyExistingOffsets));
			}
			else
			{
				generateRandomFunc = i => new ValueWithKey(GenerateNewDate(min, max));
			}

			AddValues(values, numberOfRows, generateRandomFunc);

			return values;
		}

		private bool ShowOnlyExistingOffsets()
		{
			var existing = false;
			// Controls can only be read on the UI thread, and Invoke waits for the result. Both
			// pickers must have the box ticked.
			Application.Current.Dispatcher.Invoke((Action)(() =>
			{
				if (_view == null) return;
				existing = _view.minDateTimePicker.timePickerPopup.chkShowOnlyExisting.IsChecked.Value &&
						   _view.maxDateTimePicker.timePickerPopup.chkShowOnlyExisting.IsChecked.Value;

			}), System.Windows.Threading.DispatcherPriority.Normal);
			return existing;
		}

		/// <summary>
		/// Should be used if _distinctValues is true. In other words, what is a total number of unique values available to generate
		/// </summary>
		public override int GetNumberOfUniqueValues()
		{
			var difference = GetTotalDifferenceBetweenDates();
			// Capped at int.MaxValue. For example, one year at Milliseconds precision is about
			// 31,536,000,000 values.
			if (difference > int.MaxValue)
			{
				return int.MaxValue;
			}
			return (int)difference;
		}

		#endregion

		#endregion

		#region Private methods

		#region Initialize

		/// <summary>
		/// Initializes default values
		/// </summary>
		private void InitializeDefaultValues()
		{
			Data.ExcludeWeekends = DefaultValues.DateTimeExcludeWeekends;
			Data.TimeRestrictions = DefaultValues.DateTimeTimeRestrictions;
			Data.MinValue = GetDefaultMinValue();
			Data.MaxValue = GetDefaultMaxValue();
			_existingOffsets = SharedComponents.Common.Helpers.Converter.GetExistingOffsets();
		}

		/// <summary>
		/// Gets the default maximal value based on the relationship and milliseconds
		/// </summary>
		private DateTimeOffset GetDefaultMaxValue()
		{
			// The default maximum stays one day below the column type's maximum.
			var calculatedMaxValue = ParentVM.GetMaxValue().Value.AddDays(-1);
			if (DefaultValues.DateTimeMaxValue > calculatedMaxValue)
			{
				return calculatedMaxValue;
			}
			return DefaultValues.DateTimeMaxValue;
		}

		/// <summary>
		/// Gets the default minimal value based on the relationship and milliseconds
		/// </summary>
		private DateTimeOffset GetDefaultMinValue()
		{
			var calculatedMinValue = ParentVM.GetMinValue().Value;
			if (DefaultValues.DateTimeMinValue < calculatedMinValue)
			{
				return calculatedMinValue;
			}
			return DefaultValues.DateTimeMinValue;
		}

		#region Offsets

		private List<DataGenerator.Common.Helper.OffsetHelper> GetAllowedOffsets(TimeSpan min, TimeSpan max)
		{
			DataGenerator.Common.Helper.OffsetHelper utc = null;
			var offsets = new List<DataGenerator.Common.Helper.OffsetHelper>();
			foreach (var o in _existingOffsets)
			{
				if (o.Offset == TimeSpan.Zero)
				{
					utc = o;
				}
				if (o.Offset >= min && o.Offset <= max)
				{
					offsets.Add(o);
				}
			}

			// If no known offset falls inside the range, the zero-offset entry is used so that
			// random picks have a list to draw from.
			if (offsets.Count == 0)
			{
				offsets.Add(utc);
			}
			return offsets;
		}

		#endregion

		/// <summary>
		/// Get the total number of values possible available based on <see cref="DateTimePrecision"/> precision
		/// </summary>
		private double GetTotalDifferenceBetweenDates()
		{
			var timeSpanBetweenDates = GetTimeSpanBetweenFromTo();
			switch (ParentVM.SelectedPrecision)
			{
				case DateTimePrecision.Milliseconds:
					return timeSpanBetweenDates.TotalMilliseconds;
				case DateTimePrecision.Seconds:
					return timeSpanBetweenDates.TotalSeconds;
				case DateTimePrecision.Minutes:
					return timeSpanBetweenDates.TotalMinutes;
				case DateTimePrecision.Hours:
					return timeSpanBetweenDates.TotalHours;
				case DateTimePrecision.Days:
					return timeSpanBetweenDates.TotalDays;
				default:
					return 0;
			}
		}

		/// <summary>
		/// Calculates time from min to max
		/// </summary>
		/// <returns></returns>
		private TimeSpan GetTimeSpanBetweenFromTo()
		{
			var excludedWeekendDays = GetExcludedWeekendDays();
			if (ShouldUseTimeRestrictions(Data.MinValue.Value, Data.MaxValue.Value))
			{
				// With a time window, only the daily window counts: its length times the whole
				// days, less the window on each excluded weekend day. For example, 09:00 to 17:00
				// over 10 days with 2 weekend days gives 8h × (10 − 2) = 64 hours.
				var differenceBetweenDates = Data.MaxValue.Value.Date - Data.MinValue.Value.Date;
				var timeSpanRange = GetTimeSpanRange(Data.MaxValue, Data.MinValue);
				var daysToSubtract = TimeSpan.FromMilliseconds(timeSpanRange.TotalMilliseconds * excludedWeekendDays.Days);
				timeSpanRange = TimeSpan.FromMilliseconds(timeSpanRange.TotalMilliseconds * differenceBetweenDates.Days);
				return timeSpanRange - daysToSubtract;
			}
			// Without a window, the full span counts, less 24 hours per excluded weekend day.
			return Data.MaxValue.Value - Data.MinValue.Value - excludedWeekendDays;
		}

		/// <summary>
		/// Gets number of weekend days between min and max dates if option is checked
		/// </summary>
		private TimeSpan GetExcludedWeekendDays()
		{
			if (!Data.ExcludeWeekends)
			{
				return TimeSpan.Zero;
			}
			var totalWeekendDays = 0;
			// Counts by calendar date from MinValue's date up to, but excluding, MaxValue's date.
			for (var dt = Data.MinValue.Value; dt.Date < Data.MaxValue.Value.Date; dt = dt.AddDays(1))
			{
				if (IsWeekendDay(dt))
				{
					totalWeekendDays++;
				}
			}
			return TimeSpan.FromDays(totalWeekendDays);
		}

		/// <summary>
		/// Returns true if weekend day, saturday or sunday
		/// </summary>
		private bool IsWeekendDay(DateTimeOffset date)
		{
			return date.DayOfWeek == DayOfWeek.Saturday || date.DayOfWeek == DayOfWeek.Sunday;
		}

		/// <summary>
		/// Calculates the total time span range based on time
		/// </summary>
		private TimeSpan GetTimeSpanRange(DateTimeOffset? maxDate, DateTimeOffset? minDate)
		{
			if (maxDate.Value.TimeOfDay > minDate.Value.TimeOfDay)
			{
				return maxDate.Value.TimeOfDay - minDate.Value.TimeOfDay;
			}
			// The window crosses midnight. For example, 22:00 to 02:00 gives 24h − 22h + 2h = 4
			// hours.
			return _oneDay - minDate.Value.TimeOfDay + maxDate.Value.TimeOfDay;
		}

		#endregion

		#region Generate new values

		private string GenerateNewDateWithOffset(DateTimeOffset min, DateTimeOffset max, TimeSpan minOffset, TimeSpan maxOffset,
			List<DataGenerator.Common.Helper.OffsetHelper> offsets, bool onlyExistingOffsets)
		{
			var newDate = GetNewValueWithTimeRestrictions(min, max);
			var newOffset = GetRandomOffset(minOffset, maxOffset, offsets, onlyExistingOffsets);
			// Keeps the generated clock fields and only replaces the offset, so the wall time is
			// kept rather than converted to the new offset.
			newDate = new DateTimeOffset(newDate.DateTime, newOffset);
			return SharedComponents.Common.Helpers.Converter.ParseUniversalDateTime(newDate, ParentVM.SelectedPrecision);
		}

		private string GenerateNewDate(DateTimeOffset min, DateTimeOffset max)
		{
			return SharedComponents.Common.Helpers.Converter.ParseUniversalDateTime(GetNewValueWithTimeRestrictions(min, max), ParentVM.SelectedPrecision);
		}

		/// <summary>
		/// Calculates date time based on weekend day settings or not
		/// </summary>
		private DateTimeOffset GetNewValueWithTimeRestrictions(DateTimeOffset min, DateTimeOffset max)
		{
			var newDatePart = GetNewDatePart(min, max);
			var newTimePart = GetNewTimePart(min, max);
			return GetNewDate(newDatePart, newTimePart);
		}

		/// <summary>
		/// Gets the new time part for the generated new value
		/// </summary>
		private TimeSpan GetNewTimePart(DateTimeOffset minDate, DateTimeOffset maxDate)
		{
			TimeSpan newTimePart;
			var minTime = minDate.TimeOfDay;
			var maxTime = maxDate.TimeOfDay;
			var rand = Rand.NextDouble();
			if (ShouldUseTimeRestrictions(minDate, maxDate))
			{
				if (maxTime > minTime)
				{
					newTimePart = TimeSpan.FromSeconds((maxTime - minTime).TotalSeconds * rand + minTime.TotalSeconds);
				}
				else
				{
					// The window wraps past midnight, so the draw is made within the window's
					// length and any draw past maxTime is shifted up by the gap. For example, with
					// 22:00 to 02:00 the window is 4h, and a draw of 03:00 becomes 23:00.
					newTimePart = TimeSpan.FromSeconds((_oneDay.TotalSeconds - (minTime - maxTime).TotalSeconds) * rand);
					if (newTimePart > maxTime)
					{
						newTimePart += (minTime - maxTime);
					}
				}
			}
			else
			{
				// Without a window, any time of day can be drawn.
				newTimePart = TimeSpan.FromSeconds(_oneDay.TotalSeconds * rand);
			}
			return newTimePart;
		}

		/// <summary>
		/// Gets the new date part for the generated new value
		/// </summary>
		private DateTime GetNewDatePart(DateTimeOffset min, DateTimeOffset max)
		{
			DateTime newDatePart;
			// Weekends are skipped only when a weekday can be drawn, because otherwise the retry
			// loop would never end.
			var excludeWeekends = Data.ExcludeWeekends && HasWeekdayInRange(min, max);
			do
			{
				var rand = Rand.NextDouble();
				// The draw is uniform over the span and then truncated to midnight. Since
				// NextDouble is below 1, the result stays before max.
				var diff = (max - min).TotalDays * rand;
				newDatePart = min.AddDays(diff).Date;
			} while (excludeWeekends && IsWeekendDay(newDatePart));
			return newDatePart;
		}

		/// <summary>
		/// Returns true if at least one non weekend day can be drawn between min and max
		/// </summary>
		private bool HasWeekdayInRange(DateTimeOffset min, DateTimeOffset max)
		{
			// Max is exclusive here, so a max at exactly midnight does not make its own day
			// drawable. When max is not after min, only min's date is checked.
			var last = max > min ? max.AddTicks(-1).Date : min.Date;
			for (var dt = min.Date; dt <= last; dt = dt.AddDays(1))
			{
				if (!IsWeekendDay(dt))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Combines generated new date and new time into a new value
		/// </summary>
		private DateTimeOffset GetNewDate(DateTime date, TimeSpan time)
		{
			// Built at zero offset from the two parts. Any fraction of the time part below a
			// millisecond is dropped.
			return new DateTimeOffset(date.Year, date.Month, date.Day, time.Hours, time.Minutes, time.Seconds, time.Milliseconds, TimeSpan.Zero);
		}

		/// <summary>
		/// Must be true if option is checked and min and max times are not the same
		/// </summary>
		private bool ShouldUseTimeRestrictions(DateTimeOffset min, DateTimeOffset max)
		{
			return Data.TimeRestrictions && (max.TimeOfDay != min.TimeOfDay);
		}

		private TimeSpan GetRandomOffset(TimeSpan minOffset, TimeSpan maxOffset, List<DataGenerator.Common.Helper.OffsetHelper> offsets, bool onlyExistingOffsets)
		{
			if (onlyExistingOffsets)
			{
				// Picks uniformly among the existing offsets inside the range.
				var randomOffset = Rand.Next(offsets.Count);
				return offsets[randomOffset].Offset;
			}
			var rand = Rand.NextDouble();
			var offsetResult = TimeSpan.FromSeconds((maxOffset - minOffset).TotalSeconds * rand + minOffset.TotalSeconds);
			// Seconds are dropped because a DateTimeOffset offset must be a whole number of
			// minutes.
			return new TimeSpan(offsetResult.Hours, offsetResult.Minutes, 0);
		}

		#endregion

		#region Validation

		/// <summary>
		/// Checks are done onchange backwards so to have it simpler there will be MinValue checkinng maxValue and maxValue chechking
		/// MinValue
		/// </summary>
		public override string this[string columnName]
		{
			get
			{
				if (columnName == "MinValue")
				{
					// Raising MaxValue here makes the UI re-run its check against the changed
					// MinValue.
					Data.OnPropertyChanged("MaxValue");
					return Check(columnName, true)
						.DateTime(ParentVM.GetMinValue(), ParentVM.GetMaxValue());
				}
				if (columnName == "MaxValue")
				{
					return Check(columnName, true)
						.DateTime(ParentVM.GetMinValue(), ParentVM.GetMaxValue())
						.BiggerDate(Data.MinValue, "MinValue");
				}
				return base[columnName];
			}
		}
		#endregion

		#endregion
	}
}
