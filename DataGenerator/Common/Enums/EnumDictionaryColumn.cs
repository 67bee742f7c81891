namespace DataGenerator.Common.Enums
{
    /// <summary>
    /// Column of a dictionary loaded from an enum
    /// </summary>
    public enum EnumDictionaryColumn
    {
        /// <summary>
        /// Numbered 0, 1, 2 in declaration order, so reordering changes these values.
        /// </summary>
        Id,
        Value,
        Description
    }
}
