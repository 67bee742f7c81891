namespace SharedComponents.Common.Enums
{
    /// <summary>
    /// Distribution of the values of the numeric range custom generator
    /// </summary>
    public enum DataDistribution
    {
        /// <summary>
        /// Uniform is 0 and so the default.
        /// </summary>
        Uniform,
        Normal,
        LeftTail,
        RightTail
    }
}
