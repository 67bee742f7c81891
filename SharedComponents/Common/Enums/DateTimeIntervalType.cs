namespace SharedComponents.Common.Enums
{
    /// <summary>
    /// Unit of the interval added by the date time interval generator; the values line up with
    /// DateTimePrecision (DateTimeIntervalGeneratorViewModel casts and compares them)
    /// </summary>
    public enum DateTimeIntervalType
    {
        /// <summary>
        /// Starts at DateTimePrecision.Milliseconds (2), so Second to Day equal Seconds to Days (3
        /// to 6). Month and Year have no matching unit.
        /// </summary>
        Millisecond = (int)DateTimePrecision.Milliseconds,
        Second,
        Minute,
        Hour,
        Day,
        Month,
        Year
    }
}
