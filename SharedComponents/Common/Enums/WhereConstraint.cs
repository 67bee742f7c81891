namespace SharedComponents.Common.Enums
{
    /// <summary>
    /// Comparison of a WHERE condition
    /// </summary>
    public enum WhereConstraint
    {
        Equals
    }
}
