using System;
using System.Collections.Generic;
using System.Linq;

namespace SharedComponents.Common.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// Distinct non-empty items of a comma separated text, each changed by transform
        /// </summary>
        public static List<string> GetDistinctListFromCommaSeparated(this string text, Func<string, string> transform)
        {
            if (string.IsNullOrEmpty(text))
            {
                return new List<string>();
            }

            // Empty entries are removed before transform and duplicates after it: with Trim, "a,
            // a,,b" gives a and b. Whitespace-only entries stay, as "" after Trim.
            return text.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(transform).Distinct().ToList();
        }
    }
}
