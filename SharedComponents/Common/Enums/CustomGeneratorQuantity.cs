namespace SharedComponents.Common.Enums
{
    /// <summary>
    /// Unit in which a custom generator's start and number of rows are given
    /// </summary>
    public enum CustomGeneratorQuantity
    {
        /// <summary>
        /// Percent is 0 and so the default.
        /// </summary>
        Percent,
        Rows
    }
}
