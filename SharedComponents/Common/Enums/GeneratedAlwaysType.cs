namespace SharedComponents.Common.Enums
{
    /// <summary>
    /// sys.columns.generated_always_type of a column (0 when it is not generated)
    /// </summary>
    public enum GeneratedAlwaysType
    {
        /// <summary>
        /// Only 0 is named. Other values cast from sys.columns are still valid, just unnamed.
        /// </summary>
        None = 0
    }
}
