namespace SharedComponents.Common.Enums
{
    /// <summary>
    /// Order in which the selected generators (or dictionary values) are used
    /// </summary>
    public enum GeneratorOrder
    {
        Ordered,
        Random
    }
}
