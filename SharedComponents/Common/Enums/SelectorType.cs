namespace SharedComponents.Common.Enums
{
    /// <summary>
    /// Which existing values the from-column generator reads
    /// </summary>
    public enum SelectorType
    {
        DISTINCT,
        Random,
        EveryNthRecord
    }
}
