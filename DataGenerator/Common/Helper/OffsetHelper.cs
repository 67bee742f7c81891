/*
 * Pairs a time-zone label with a UTC offset and renders the offset as signed hours and minutes.
 * For example, −5:30 gives "-05:30" and +1:00 gives "01:00".
 */
using System;

namespace DataGenerator.Common.Helper
{
    public class OffsetHelper
    {
        public String TimeZones { get; set; }

        public TimeSpan Offset { get; set; }

        public String Text
        {
            get
            {
                return (Offset < TimeSpan.Zero ? "-" : string.Empty) + String.Format("{0:00}:{1:00}", Math.Abs(Offset.Hours), Math.Abs(Offset.Minutes));
            }
        }

        public override string ToString()
        {
            return Text;
        }
    }
}
