namespace SharedComponents.Common.Enums
{
    /// <summary>
    /// Where the random string generator puts whitespace
    /// </summary>
    public enum WhitespaceUsage
    {
        None,
        First,
        All,
        AllLongWords
    }
}
