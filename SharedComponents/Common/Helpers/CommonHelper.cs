using System;
using System.Security.Cryptography;
using System.Text;

namespace SharedComponents.Common.Helpers
{
    public static class CommonHelper
    {
        /// <summary>
        /// Random shared by the whole application (thread safe), used to seed generators
        /// </summary>
        public static Random SharedRandom => Random.Shared;

        /// <summary>
        /// SQL binary literal of the bytes: 0x + hex digits
        /// </summary>
        public static string ByteArrayToHexViaLookup32(byte[] bytes)
        {
            // Uppercase digits with no separators: {0x1F, 0xA0} gives 0x1FA0, and an empty array
            // gives 0x.
            return "0x" + Convert.ToHexString(bytes);
        }

        /// <summary>
        /// Throws an exception with the formatted message
        /// </summary>
        public static void Exception(string message, params object[] parameters)
        {
            // Always throws, but as a void method its callers still need their own return or
            // assignment after the call. Literal braces in message must be doubled, or
            // string.Format throws FormatException.
            throw new Exception(string.Format(message, parameters));
        }

        /// <summary>
        /// Throws an exception with the formatted message and ex as inner exception
        /// </summary>
        public static void Exception(this Exception ex, string message, params object[] parameters)
        {
            // ex becomes the InnerException, so its stack trace is kept.
            throw new Exception(string.Format(message, parameters), ex);
        }

        /// <summary>
        /// SHA-256 hash of the text (hex pairs separated by '-'), null for null text
        /// </summary>
        public static string GetStringSha256Hash(string text)
        {
            if (text == null)
            {
                return null;
            }

            // Hex pairs joined by '-' give 95 characters for 32 bytes. This differs from
            // CryptoHelper.HashData, so the two results never compare equal.
            return BitConverter.ToString(SHA256.HashData(Encoding.UTF8.GetBytes(text)));
        }

        /// <summary>
        /// Random number from min (inclusive) to max (exclusive)
        /// </summary>
        public static long LongRandom(long min, long max, Random rand)
        {
            // max is exclusive; min == max returns min, and min > max throws
            // ArgumentOutOfRangeException.
            return rand.NextInt64(min, max);
        }

        /// <summary>
        /// Greatest integer part a numeric(precision, scale) holds: 10^(precision - scale) - 1
        /// </summary>
        public static long GetMaxIntValueForNumeric(int precision, int scale)
        {
            int digits = precision - scale;
            // numeric(5, 2) gives 999 and numeric(4, 4) gives 0. 10^19 exceeds long, so more than
            // 18 integer digits clamp to long.MaxValue; 10^18 is exact in double.
            return digits > 18 ? long.MaxValue : (long)Math.Pow(10, digits) - 1;
        }

        /// <summary>
        /// Text at index starts with tag
        /// </summary>
        public static bool IsMatchingTag(string text, int index, string tag)
        {
            // The comparison is ordinal and case-sensitive. When text ends before the tag does,
            // the shorter part is compared and the result is not a match.
            return string.CompareOrdinal(text, index, tag, 0, tag.Length) == 0;
        }

        /// <summary>
        /// Value of an XML attribute written as Name="value"
        /// </summary>
        public static string GetAttributeValue(string attribute)
        {
            int start = attribute.IndexOf('"') + 1;
            // Takes everything between the first and last double quote, so Name="a"b" gives a"b.
            // Fewer than two quotes give a negative length and Substring throws.
            return attribute.Substring(start, attribute.LastIndexOf('"') - start);
        }
    }
}
