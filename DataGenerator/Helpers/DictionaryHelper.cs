/*
 * Tracks the smallest and largest value of a dictionary of sample column values, stored as strings
 * in Min and Max. Each public entry point picks converters by the column's data type and hands
 * them to a generic worker. Integers, decimals and doubles compare as numbers, text by character
 * length, times and dates as TimeSpan and DateTimeOffset, binary values by byte size and file
 * content by the size of the file on disk. Adding or updating widens the bounds directly, while
 * removing or replacing a value that sat on a bound triggers a full rescan of the dictionary's
 * Values. Bit and unique identifier columns have no ordering and are skipped.
 */
using DataGenerator.DataAccess.Helpers;
using DataGenerator.DataAccess.Models;
using SharedComponents.Common.Enums;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace DataGenerator.Helpers
{
    public static class DictionaryHelper
    {
        /// <summary>
        /// Return list of data types that dictionaries are supported
        /// </summary>
        /// <returns>List of data types</returns>
        public static List<ColumnDataType> GetSupportedDictionaryTypes()
        {
            // A new list is built on every call, so a caller may add to or remove from it without
            // affecting later callers.
            return new List<ColumnDataType>
            {
                ColumnDataType.Unknown,
                ColumnDataType.VarChar,
                ColumnDataType.UniqueIdentifier,
                ColumnDataType.SmallInt,
                ColumnDataType.Decimal,
                ColumnDataType.Float,
                ColumnDataType.DateTimeOffset,
                ColumnDataType.SmallDateTime,
                ColumnDataType.DateTime2,
                ColumnDataType.DateTime,
                ColumnDataType.Date,
                ColumnDataType.Time,
                ColumnDataType.TinyInt,
                ColumnDataType.BigInt,
                ColumnDataType.Int,
                ColumnDataType.Money,
                ColumnDataType.SmallMoney,
                ColumnDataType.Numeric,
                ColumnDataType.Real,
                ColumnDataType.Text,
                ColumnDataType.Char,
                ColumnDataType.NChar,
                ColumnDataType.NText,
                ColumnDataType.NVarChar,
                ColumnDataType.FileContent,
                ColumnDataType.Bit
            };
        }

        /// <summary>
        /// Change min and max of dictionary based on new value.
        /// </summary>
        /// <param name="oldValue">Old value of dictionary item</param>
        /// <param name="newValue">New value of dictionary item</param>
        /// <param name="dict">Dictionary (with or without values)</param>
        /// <returns>Is it changed (true) or did stay the same (false)</returns>
        public static bool ChangeMinMaxOnUpdate(string oldValue, string newValue, Dictionary dict)
        {
            // The first converter parses the item values and the second parses the stored Min and
            // Max. For text the two differ: items are measured by length, while Min and Max
            // already hold lengths as integers, so "hello" becomes 5 and is compared with a stored
            // "3" parsed as 3.
            if (IsInteger(dict.DataType))
                return ChangeMinMaxOnUpdate(oldValue, newValue, dict, ConvertLong, ConvertLong);
            else if (IsDecimal(dict.DataType))
                return ChangeMinMaxOnUpdate(oldValue, newValue, dict, ConvertDecimal, ConvertDecimal);
            else if (IsDouble(dict.DataType))
                return ChangeMinMaxOnUpdate(oldValue, newValue, dict, ConvertDouble, ConvertDouble);
            else if (IsString(dict.DataType))
                return ChangeMinMaxOnUpdate(oldValue, newValue, dict, ConvertStringLength, ConvertInt);
            else if (dict.DataType == ColumnDataType.Time)
                return ChangeMinMaxOnUpdate(oldValue, newValue, dict, ConvertTime, ConvertTime);
            else if (IsDateTime(dict.DataType))
                return ChangeMinMaxOnUpdate(oldValue, newValue, dict, ConvertDateTimeOffset, ConvertDateTimeOffset);
            else if (IsBinary(dict.DataType))
                return ChangeMinMaxOnUpdate(oldValue, newValue, dict, ConvertToBinarySize, ConvertLong);
            else if (IsNotComparableType(dict.DataType))
                return false;
            else if (dict.DataType == ColumnDataType.FileContent)
                return ChangeMinMaxOnUpdate(oldValue, newValue, dict, ConvertToBinarySizeFromFilePath, ConvertLong);
            // Any data type that matches none of the categories above ends up here.
            throw new NotSupportedException("Not supported");
        }

        /// <summary>
        /// Change min and max of dictionary based on new value.
        /// </summary>
        /// <param name="oldValue">Old value of dictionary item</param>
        /// <param name="dict">Dictionary (with or without values)</param>
        /// <returns>Is it changed (true) or did stay the same (false)</returns>
        public static bool ChangeMinMaxOnDelete(string oldValue, Dictionary dict)
        {
            // The converters are paired the same way as in ChangeMinMaxOnUpdate; only the removed
            // value is examined, and the bounds are recomputed when it sat on one of them.
            if (IsInteger(dict.DataType))
                return ChangeMinMaxOnDelete(oldValue, dict, ConvertLong, ConvertLong);
            else if (IsDecimal(dict.DataType))
                return ChangeMinMaxOnDelete(oldValue, dict, ConvertDecimal, ConvertDecimal);
            else if (IsDouble(dict.DataType))
                return ChangeMinMaxOnDelete(oldValue, dict, ConvertDouble, ConvertDouble);
            else if (IsString(dict.DataType))
                return ChangeMinMaxOnDelete(oldValue, dict, ConvertStringLength, ConvertInt);
            else if (dict.DataType == ColumnDataType.Time)
                return ChangeMinMaxOnDelete(oldValue, dict, ConvertTime, ConvertTime);
            else if (IsDateTime(dict.DataType))
                return ChangeMinMaxOnDelete(oldValue, dict, ConvertDateTimeOffset, ConvertDateTimeOffset);
            else if (IsBinary(dict.DataType))
                return ChangeMinMaxOnDelete(oldValue, dict, ConvertToBinarySize, ConvertLong);
            else if (IsNotComparableType(dict.DataType))
                return false;
            else if (dict.DataType == ColumnDataType.FileContent)
                return ChangeMinMaxOnDelete(oldValue, dict, ConvertToBinarySizeFromFilePath, ConvertLong);
            else
                throw new NotSupportedException("Not supported");
        }

        /// <summary>
        /// Check that dictionary itmem is within range
        /// </summary>
        /// <param name="min">Dictionaty info: min</param>
        /// <param name="max">Dictionaty info: max</param>
        /// <param name="dict">Dictionaty info</param>
        /// <returns>Is it within range</returns>
        public static bool IsDictionaryWithinMinMaxRange(string min, string max, DictionaryInfoWpfEntity dict)
        {
            // Only one converter is passed because both sides being compared are already bounds,
            // so text and binary bounds are compared as plain integer lengths or sizes.
            if (IsInteger(dict.DataType))
                return IsDictionaryWithinMinMaxRange(min, max, dict, ConvertLong);
            else if (IsDecimal(dict.DataType))
                return IsDictionaryWithinMinMaxRange(min, max, dict, ConvertDecimal);
            else if (IsDouble(dict.DataType))
                return IsDictionaryWithinMinMaxRange(min, max, dict, ConvertDouble);
            else if (IsString(dict.DataType))
                return IsDictionaryWithinMinMaxRange(min, max, dict, ConvertInt);
            else if (dict.DataType == ColumnDataType.Time)
                return IsDictionaryWithinMinMaxRange(min, max, dict, ConvertTime);
            else if (IsDateTime(dict.DataType))
                return IsDictionaryWithinMinMaxRange(min, max, dict, ConvertDateTimeOffset);
            else if (IsBinary(dict.DataType))
                return IsDictionaryWithinMinMaxRange(min, max, dict, ConvertLong);
            else if (IsNotComparableType(dict.DataType))
                return true;
            else if (dict.DataType == ColumnDataType.FileContent)
                return IsDictionaryWithinMinMaxRange(min, max, dict, ConvertLong);
            throw new NotSupportedException("Not supported");
        }

        /// <summary>
        /// Update dict min and max after adding new value
        /// </summary>
        /// <param name="value">New value</param>
        /// <param name="dict">Dictionary info</param>   
        /// <returns>Is min or max changed</returns>
        public static bool ChangeMinMaxOnAdd(DictionaryValue value, DictionaryInfoWpfEntity dict)
        {
            // Only the Value text of the added item is used; the item itself is not stored in the
            // dictionary here.
            if (IsInteger(dict.DataType))
                return ChangeMinMaxOnAdd(value.Value, dict, ConvertLong, ConvertLong);
            else if (IsDecimal(dict.DataType))
                return ChangeMinMaxOnAdd(value.Value, dict, ConvertDecimal, ConvertDecimal);
            else if (IsDouble(dict.DataType))
                return ChangeMinMaxOnAdd(value.Value, dict, ConvertDouble, ConvertDouble);
            else if (IsString(dict.DataType))
                return ChangeMinMaxOnAdd(value.Value, dict, ConvertStringLength, ConvertInt);
            else if (dict.DataType == ColumnDataType.Time)
                return ChangeMinMaxOnAdd(value.Value, dict, ConvertTime, ConvertTime);
            else if (IsDateTime(dict.DataType))
                return ChangeMinMaxOnAdd(value.Value, dict, ConvertDateTimeOffset, ConvertDateTimeOffset);
            else if (IsBinary(dict.DataType))
                return ChangeMinMaxOnAdd(value.Value, dict, ConvertToBinarySize, ConvertLong);
            else if (IsNotComparableType(dict.DataType))
                return false;
            else if (dict.DataType == ColumnDataType.FileContent)
                return ChangeMinMaxOnAdd(value.Value, dict, ConvertToBinarySizeFromFilePath, ConvertLong);
            else
                throw new NotSupportedException("Not supported");
        }

        /// <summary>
        /// Min and Max from all values
        /// </summary>
        /// <param name="dict">Dictionary type</param>
        public static void FillDictionaryWithMinAndMax(Dictionary dict)
        {
            // Text, binary and file dictionaries store lengths or byte sizes in Min and Max, not
            // actual values, and later comparisons rely on that.
            if (IsInteger(dict.DataType))
                FillDictionaryMinMax(dict, ConvertLong);
            else if (IsDecimal(dict.DataType))
                FillDictionaryMinMax(dict, ConvertDecimal);
            else if (IsDouble(dict.DataType))
                FillDictionaryMinMax(dict, ConvertDouble);
            else if (IsString(dict.DataType))
                FillDictionaryMinMax(dict, ConvertStringLength);
            else if (dict.DataType == ColumnDataType.Time)
                FillDictionaryMinMax(dict, ConvertTime);
            else if (IsDateTime(dict.DataType))
                FillDictionaryMinMax(dict, ConvertDateTimeOffset);
            else if (IsBinary(dict.DataType))
                FillDictionaryMinMax(dict, ConvertToBinarySize);
            else if (IsNotComparableType(dict.DataType))
                return;
            else if (dict.DataType == ColumnDataType.FileContent)
                FillDictionaryMinMax(dict, ConvertToBinarySizeFromFilePath);
            else
                throw new NotSupportedException("Not supported");
        }

        /// <summary>
        /// Convert file path to file size
        /// </summary>
        /// <param name="path">File path</param>
        /// <returns>File size</returns>
        private static long? ConvertToBinarySizeFromFilePath(string path)
        {
            // Returning null makes every caller ignore the value rather than treat it as size
            // zero.
            if (string.IsNullOrEmpty(path))
                return null;
            try
            {
                // Length reads the file from disk, so the result depends on the file existing at
                // call time.
                var fileInfo = new FileInfo(path);
                return fileInfo.Length;
            }
            catch (Exception)
            {
                // A missing file, bad path or denied access all end up here and become null.
                return null;
            }
        }

        /// <summary>
        /// Convert binary value to length. If it contains other chars that 0 and 1 then length of string is converted instead
        /// </summary>
        /// <param name="value">Binary value</param>
        /// <returns>Convert to long</returns>
        private static long? ConvertToBinarySize(string value)
        {
            if (string.IsNullOrEmpty(value))
                return null;
            // Text containing anything other than 0 and 1 is measured in characters, so "ABCD"
            // gives 4.
            if (value.Any(x => x != '0' && x != '1'))
                return value.Length;
            // A string of bits is counted in whole bytes, rounding up: "101010101" has 9 bits, 9 /
            // 8 = 1.125, so the result is 2.
            return (long)Math.Ceiling(value.Length / 8d);
        }

        /// <summary>
        /// Returns null for text that does not parse, which callers treat as no value.
        /// </summary>
        private static DateTimeOffset? ConvertDateTimeOffset(string value)
        {
            if (DateTimeOffset.TryParse(value, out DateTimeOffset parsed))
                return parsed;
            return null;
        }

        /// <summary>
        /// Parses with TimeSpan's default format, so "01:30:00" gives 1 hour 30 minutes and
        /// non-matching text gives null.
        /// </summary>
        private static TimeSpan? ConvertTime(string value)
        {
            if (TimeSpan.TryParse(value, out TimeSpan parsed))
                return parsed;
            return null;
        }

        private static int? ConvertStringLength(string value)
        {
            // Null gives null, so the value is skipped; an empty string gives 0 and takes part in
            // the comparison.
            return value?.Length;
        }

        private static long? ConvertLong(string value)
        {
            if (long.TryParse(value, out long parsed))
                return parsed;
            return null;
        }

        /// <summary>
        /// Used only for stored Min and Max of text, which hold lengths written by
        /// ConvertStringLength.
        /// </summary>
        private static int? ConvertInt(string value)
        {
            if (int.TryParse(value, out int parsed))
                return parsed;
            return null;
        }

        private static decimal? ConvertDecimal(string value)
        {
            if (decimal.TryParse(value, out decimal parsed))
                return parsed;
            return null;
        }

        private static double? ConvertDouble(string value)
        {
            if (double.TryParse(value, out double parsed))
                return parsed;
            return null;
        }

        /// <summary>
        /// Both converters must produce the same type so the new value can be compared with the
        /// stored bounds.
        /// </summary>
        private static bool ChangeMinMaxOnUpdate<T>(string oldValue, string newValue, Dictionary dict, Func<string, T?> valueConvertMethod, Func<string, T?> minMaxConvertMethod) where T : struct, IComparable<T>
        {
            T? oldValueNumber = valueConvertMethod(oldValue);
            T? newValueNumber = valueConvertMethod(newValue);
            T? minInDict = minMaxConvertMethod(dict.Min);
            T? maxInDict = minMaxConvertMethod(dict.Max);
            bool isDictChanged = false;
            // A missing or unparsable Min counts as no lower bound, so any parsable new value
            // becomes the minimum.
            if (newValueNumber != null && (minInDict == null || newValueNumber.Value.CompareTo(minInDict.Value) < 0))
            {
                // Bounds are written back in T's own string form, which the Min/Max converter
                // reads again on the next call.
                dict.Min = newValueNumber.ToString();
                isDictChanged = true;
            }
            if (newValueNumber != null && (maxInDict == null || newValueNumber.Value.CompareTo(maxInDict.Value) > 0))
            {
                dict.Max = newValueNumber.ToString();
                isDictChanged = true;
            }
            // Once the new value has widened a bound, the old value is not checked, because the
            // widened bound already covers it.
            if (isDictChanged)
                return true;
            // Example: Min 3, Max 12, and 12 is replaced by 5. The value 5 widens nothing, but the
            // old 12 equals Max, so the bounds are rebuilt. The rescan reads dict.Values, so it
            // reflects the change only if that collection already holds the new value.
            if (oldValueNumber != null && (minInDict == null || maxInDict == null || oldValueNumber.Value.CompareTo(minInDict.Value) == 0 || oldValueNumber.Value.CompareTo(maxInDict.Value) == 0))
            {
                FillDictionaryWithMinAndMax(dict);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Example: Min 3 and Max 12. Deleting 7 returns false, while deleting 12 triggers a rescan
        /// of dict.Values for the new bounds.
        /// </summary>
        private static bool ChangeMinMaxOnDelete<T>(string oldValue, Dictionary dict, Func<string, T?> valueConvertMethod, Func<string, T?> minMaxConvertMethod) where T : struct, IComparable<T>
        {
            T? oldValueNumber = valueConvertMethod(oldValue);
            // A value that cannot be parsed could never have set a bound, so nothing needs
            // recomputing.
            if (oldValueNumber == null)
                return false;
            T? minInDict = minMaxConvertMethod(dict.Min);
            T? maxInDict = minMaxConvertMethod(dict.Max);
            if (oldValueNumber.Value.CompareTo(minInDict.Value) == 0 || oldValueNumber.Value.CompareTo(maxInDict.Value) == 0)
            {
                FillDictionaryWithMinAndMax(dict);
                return true;
            }
            return false;
        }

        private static bool IsDictionaryWithinMinMaxRange<T>(string min, string max, DictionaryInfoWpfEntity dict, Func<string, T?> minMaxConvertMethod) where T : struct, IComparable<T>
        {
            // An empty limit means no lower limit is requested, and that side is not checked.
            if (!string.IsNullOrEmpty(min))
            {
                T? minNum = minMaxConvertMethod(min);
                T? minInDict = minMaxConvertMethod(dict.Min);
                // Fails only when both sides parse and the dictionary's minimum is below the
                // requested one, for example requested min "5" against a dictionary Min of "3".
                if (minNum != null && minInDict != null && minInDict.Value.CompareTo(minNum.Value) < 0)
                    return false;
            }
            if (!string.IsNullOrEmpty(max))
            {
                T? maxNum = minMaxConvertMethod(max);
                T? maxInDict = minMaxConvertMethod(dict.Max);
                // Works the same way for the upper side: a dictionary Max of "20" against a
                // requested max of "15" returns false.
                if (maxNum != null && maxInDict != null && maxInDict.Value.CompareTo(maxNum.Value) > 0)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Example: Min "3" and Max "12"; adding "20" sets Max to "20" and returns true, while
        /// adding "8" changes nothing and returns false.
        /// </summary>
        private static bool ChangeMinMaxOnAdd<T>(string newValue, DictionaryInfoWpfEntity dict, Func<string, T?> valueConvertMethod, Func<string, T?> minMaxConvertMethod) where T : struct, IComparable<T>
        {
            T? value = valueConvertMethod(newValue);
            // An unparsable value, or null text, is ignored and leaves the bounds untouched.
            if (value == null)
                return false;
            bool changed = false;
            T? min = minMaxConvertMethod(dict.Min);
            T? max = minMaxConvertMethod(dict.Max);
            // With no stored bounds, for example an empty dictionary, the first value becomes both
            // Min and Max.
            if (min == null || value.Value.CompareTo(min.Value) < 0)
            {
                dict.Min = value.ToString();
                changed = true;
            }
            if (max == null || value.Value.CompareTo(max.Value) > 0)
            {
                dict.Max = value.ToString();
                changed = true;
            }
            return changed;
        }

        private static void FillDictionaryMinMax<T>(Dictionary dict, Func<string, T?> convertMethod) where T : struct, IComparable<T>
        {
            // Both bounds start null so that the first value that converts sets both of them.
            T? min = null;
            T? max = null;
            foreach (DictionaryValue dictValue in dict.Values)
            {
                T? number = convertMethod(dictValue.Value);
                // Values that do not convert are left out entirely. Example: values "7", "x", "3"
                // and "12" give Min 3 and Max 12.
                if (number == null)
                    continue;
                if (max == null || (number.HasValue && number.Value.CompareTo(max.Value) > 0))
                    max = number;
                if (min == null || number.HasValue && number.Value.CompareTo(min.Value) < 0)
                    min = number;
            }
            // If no value converts, including when Values is empty, both bounds are cleared to
            // null.
            dict.Min = min != null ? min.Value.ToString() : null;
            dict.Max = max != null ? max.Value.ToString() : null;
        }

        /// <summary>
        /// These types have no meaningful ordering, so every public method stops before any
        /// conversion is attempted.
        /// </summary>
        private static bool IsNotComparableType(ColumnDataType dataType)
        {
            return dataType == ColumnDataType.Bit || dataType == ColumnDataType.UniqueIdentifier;
        }
    

        /// <summary>
        /// Values of these types are measured by ConvertToBinarySize as byte counts, not by their
        /// contents.
        /// </summary>
        private static bool IsBinary(ColumnDataType dataType)
        {
            return dataType == ColumnDataType.Binary || dataType == ColumnDataType.Image || dataType == ColumnDataType.TimeStamp || dataType == ColumnDataType.VarBinary;
        }

        /// <summary>
        /// This is the only category check that is public.
        /// </summary>
        public static bool IsString(ColumnDataType dataType)
        {
            return dataType == ColumnDataType.Char || dataType == ColumnDataType.NChar || dataType == ColumnDataType.NText || dataType == ColumnDataType.NVarChar || dataType == ColumnDataType.Text || dataType == ColumnDataType.VarChar;
        }

        private static bool IsDouble(ColumnDataType dataType)
        {
            // Float and Real are compared as double, while the exact decimal types below use
            // decimal.
            return dataType == ColumnDataType.Float || dataType == ColumnDataType.Real;
        }

        private static bool IsDecimal(ColumnDataType dataType)
        {
            // Money types are grouped with Decimal and Numeric so they are compared exactly as
            // decimal.
            return dataType == ColumnDataType.Decimal || dataType == ColumnDataType.Numeric || dataType == ColumnDataType.Money || dataType == ColumnDataType.SmallMoney;
        }

        private static bool IsInteger(ColumnDataType dataType)
        {
            // Every integer width is parsed as long, so one comparison covers all four types.
            return dataType == ColumnDataType.Int || dataType == ColumnDataType.BigInt || dataType == ColumnDataType.SmallInt || dataType == ColumnDataType.TinyInt;
        }

        private static bool IsDateTime(ColumnDataType dataType)
        {
            // Time is not in this group and is handled separately as a TimeSpan.
            return dataType == ColumnDataType.Date || dataType == ColumnDataType.DateTime || dataType == ColumnDataType.DateTime2 || dataType == ColumnDataType.DateTimeOffset || dataType == ColumnDataType.SmallDateTime;
        }
    }
}
