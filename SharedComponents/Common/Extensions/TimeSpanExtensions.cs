using System;

namespace SharedComponents.Common.Extensions
{
    public static class TimeSpanExtensions
    {
        /// <summary>
        /// Time as hours:mm:ss.fff (hours can exceed 24)
        /// </summary>
        public static string Format(this TimeSpan time)
        {
            // TotalHours is truncated and includes the days: 1 day 2 h 3 min 4.005 s gives
            // 26:03:04.005.
            return string.Format("{0}:{1:00}:{2:00}.{3:000}", (int)time.TotalHours, time.Minutes, time.Seconds, time.Milliseconds);
        }
    }
}
