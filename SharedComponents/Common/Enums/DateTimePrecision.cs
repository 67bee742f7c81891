namespace SharedComponents.Common.Enums
{
    /// <summary>
    /// Precision of generated date and time values, from the finest to the coarsest
    /// (Milliseconds to Days line up with DateTimeIntervalType)
    /// </summary>
    public enum DateTimePrecision
    {
        /// <summary>
        /// Declared order gives 0 to 8. Reordering Milliseconds to Days breaks the match with
        /// DateTimeIntervalType.
        /// </summary>
        OneHundredNanoseconds,
        Microseconds,
        Milliseconds,
        Seconds,
        Minutes,
        Hours,
        Days,
        MinutesBeginning,
        DateBeginning
    }
}
