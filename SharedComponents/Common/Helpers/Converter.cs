using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using DataGenerator.Common.Helper;
using SharedComponents.Common.Enums;

namespace SharedComponents.Common.Helpers
{
    public static class Converter
    {
        /// <summary>
        /// Global: setting it changes ParseBytes, ParseString and FormatToNumbers everywhere. It is
        /// UTF-8 until set.
        /// </summary>
        public static Encoding ConverterEncoding { get; set; }

        /// <summary>
        /// Filled on the first GetExistingOffsets call and never refreshed.
        /// </summary>
        private static List<OffsetHelper> _existingOffsets;

        static Converter()
        {
            ConverterEncoding = Encoding.UTF8;
        }

        public static Visibility ParseVisibility(bool? condition)
        {
            // Null and false both give Collapsed, which also frees the layout space.
            if (!condition.HasValue)
                return Visibility.Collapsed;

            if (condition.Value)
                return Visibility.Visible;

            return Visibility.Collapsed;
        }

        public static byte[] ParseBytes(string value)
        {
            // Null or empty gives an empty array, never null.
            if (string.IsNullOrEmpty(value)) return new byte[0];

            return ConverterEncoding.GetBytes(value);
        }
        public static string ParseString(byte[] bytes)
        {
            if (bytes == null || bytes.Length == 0) return string.Empty;

            return ConverterEncoding.GetString(bytes);
        }

        public static string FormatByteArrayValuesToString(byte[] array)
        {
            var operationBuilder = new StringBuilder();

            if (array != null)
            {
                for (var i = 0; i < array.Length; i++)
                {
                    // Three decimal digits per byte: {7, 200} gives 007200, which
                    // UnFormatStringToByteArray reads back. Null gives an empty string.
                    operationBuilder.Append(array[i].ToString().PadLeft(3, '0'));
                }
            }

            return operationBuilder.ToString();
        }

        public static byte[] UnFormatStringToByteArray(string value)
        {
            // Empty gives null here, while ParseBytes gives an empty array.
            if (string.IsNullOrEmpty(value)) return null;

            // Only whole groups of three are read, so trailing characters are ignored: 0072 gives
            // {7}. A group above 255 throws OverflowException.
            var length = value.Length / 3;

            var byteArray = new byte[length];

            for (var i = 0; i < length; i++)
            {
                byteArray[i] = byte.Parse(value.Substring(i * 3, 3));
            }

            return byteArray;
        }

        /// <summary>
        /// Bytes of a binary value written as hex ("0x1F..."), as bits ("0101...") or as Base64
        /// </summary>
        public static byte[] ConvertBinaryStringRepresentationToByteArray(string value)
        {
            // Hex is tested first, so text with a 0x prefix is never read as bits.
            if (value.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
            {
                var hex = value.Substring(2);
                // An odd digit count gets a leading zero: 0xABC gives {0x0A, 0xBC}. Non-hex digits
                // throw FormatException.
                return Convert.FromHexString(hex.PadLeft(hex.Length + hex.Length % 2, '0'));
            }

            // Text made only of 0 and 1 is read as bits even when it is also valid Base64, e.g.
            // 0101.
            if (value.All(x => x == '0' || x == '1'))
            {
                // Padded on the left to whole bytes: 101 becomes 00000101, which gives {5}.
                var bits = value.PadLeft((value.Length + 7) / 8 * 8, '0');
                return Enumerable.Range(0, bits.Length / 8).Select(i => Convert.ToByte(bits.Substring(i * 8, 8), 2)).ToArray();
            }

            // Any other text must be Base64, or FormatException is thrown.
            return Convert.FromBase64String(value);
        }

        public static int GetMinimalValue(int first, int second)
        {
            return Math.Min(first, second);
        }

        /// <summary>
        /// UTC offsets of the system time zones (with the zones' names), read once
        /// </summary>
        public static List<OffsetHelper> GetExistingOffsets()
        {
            // Grouped by BaseUtcOffset, so daylight saving is ignored. Groups are sorted from the
            // most negative offset, with zone names joined by newlines.
            return _existingOffsets ??= TimeZoneInfo.GetSystemTimeZones()
                .GroupBy(x => x.BaseUtcOffset)
                .OrderBy(x => x.Key)
                .Select(x => new OffsetHelper { Offset = x.Key, TimeZones = string.Join(Environment.NewLine, x.Select(z => z.DisplayName)) })
                .ToList();
        }

        public static string FormatToNumbers(string value)
        {
            // The text becomes ConverterEncoding bytes, then three digits per byte: A in UTF-8
            // gives 065.
            return FormatByteArrayValuesToString(ParseBytes(value));
        }

        public static string ParseUniversalDateTime(string value, DateTimePrecision precision)
        {
            // Parsed with the current culture. Text without an offset gets the local zone's
            // offset, which is then written unless it is zero.
            if (DateTimeOffset.TryParse(value, out var witOffset))
            {
                return ParseUniversalDateTime(witOffset, precision);
            }

            // Unparseable text is returned unchanged, not rejected.
            return value;
        }

        public static string ParseUniversalDateTime(DateTimeOffset datetime, DateTimePrecision precision)
        {
            // Writes the clock time of datetime with its own offset; nothing is converted to UTC.
            return GetDateInUniversalFormat(datetime.DateTime, datetime.Offset, precision);
        }

        public static string ParseUniversalDateTime(DateTime datetime, DateTimePrecision precision)
        {
            // DateTime.Kind is ignored and no offset is written.
            return GetDateInUniversalFormat(datetime, null, precision);
        }

        private static string GetFormattedOffset(TimeSpan? offset)
        {
            // No offset or a zero offset writes nothing; +05:30 gives +5:30.
            if (!offset.HasValue || (offset.Value.Hours == 0 && offset.Value.Minutes == 0))
                return null;

            var sign = offset < TimeSpan.Zero ? '-' : '+';

            return $"{sign}{Math.Abs(offset.Value.Hours)}:{Math.Abs(offset.Value.Minutes)}";
        }

        public static string ParseToShortestTimeNotation(string timespanAsString, DateTimePrecision precision)
        {
            // Parsed with the current culture; unparseable text is returned unchanged.
            if (TimeSpan.TryParse(timespanAsString, out var timeSpanObject))
            {
                return ParseToShortestTimeNotation(timeSpanObject, precision);
            }

            return timespanAsString;
        }

        private static string GetDateInUniversalFormat(DateTime date, TimeSpan? offset, DateTimePrecision precision)
        {
            // Lower parts are passed as zero, so FormatTime drops them. An unknown precision
            // throws NotSupportedException.
            switch (precision)
            {
                case DateTimePrecision.Milliseconds:
                    return FormatDate(date, offset, date.Hour, date.Minute, date.Second, date.Millisecond);
                case DateTimePrecision.Seconds:
                    return FormatDate(date, offset, date.Hour, date.Minute, date.Second, 0);
                case DateTimePrecision.Minutes:
                    return FormatDate(date, offset, date.Hour, date.Minute, 0, 0);
                case DateTimePrecision.Hours:
                    return FormatDate(date, offset, date.Hour, 0, 0, 0);
                case DateTimePrecision.Days:
                    return FormatDate(date, offset, 0, 0, 0, 0);
                default:
                    throw new NotSupportedException();
            }
        }

        private static string FormatTime(int day, int hour, int minute, int second, int miliSecond)
        {
            // The lowest non-zero part decides how many parts are written: 2 h 30 min gives 2:30,
            // and 5 ms alone gives 0:0:0:5. All zero gives null.
            string timePart = null;
            if (miliSecond != 0)
            {
                timePart = $"{hour}:{minute}:{second}:{miliSecond}";
            }
            else if (second != 0)
            {
                timePart = $"{hour}:{minute}:{second}";
            }
            else if (minute != 0 || hour != 0)
            {
                timePart = $"{hour}:{minute:0}";
            }

            if (day == 0)
                return timePart;

            // A day count with no time gives just the days; 1 day 2 h gives 1.2:0.
            return timePart == null ? $"{day}" : $"{day}.{timePart}";
        }

        private static string FormatDate(DateTime date, TimeSpan? offset, int hour, int minute, int second, int millisecond)
        {
            var formattedOffset = GetFormattedOffset(offset);

            // Day is passed as 0, so a date never gets a day count.
            var timePart = FormatTime(0, hour, minute, second, millisecond);
            if (!string.IsNullOrEmpty(timePart))
            {
                // The date is yyyyMMdd without separators, followed by a space only when there is
                // a time part, then the offset.
                return $"{date.Year:0000}{date.Month:00}{date.Day:00} {timePart}{formattedOffset}";
            }
            
            return $"{date.Year:0000}{date.Month:00}{date.Day:00}{formattedOffset}";
        }

        public static string ParseToShortestTimeNotation(TimeSpan time, DateTimePrecision precision)
        {
            // Days are kept at every precision: 1.02:03:04.005 at Minutes gives 1.2:3.
            switch (precision)
            {
                case DateTimePrecision.Milliseconds:
                    return FormatTime(time.Days, time.Hours, time.Minutes, time.Seconds, time.Milliseconds);
                case DateTimePrecision.Seconds:
                    return FormatTime(time.Days, time.Hours, time.Minutes, time.Seconds, 0);
                case DateTimePrecision.Minutes:
                    return FormatTime(time.Days, time.Hours, time.Minutes, 0, 0);
                case DateTimePrecision.Hours:
                    return FormatTime(time.Days, time.Hours, 0, 0, 0);
                case DateTimePrecision.Days:
                    return FormatTime(time.Days, 0, 0, 0, 0);
                default:
                    throw new NotSupportedException();
            }
        }
    }
}
