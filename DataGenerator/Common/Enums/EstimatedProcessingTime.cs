namespace DataGenerator.Common.Enums
{
    /// <summary>
    /// Estimated time to check a proposed foreign key, from the shortest to the longest
    /// </summary>
    public enum EstimatedProcessingTime
    {
        /// <summary>
        /// Declared shortest first, so comparing the numeric values orders the durations.
        /// </summary>
        Short,
        Medium,
        Long,
        VeryLong
    }
}
