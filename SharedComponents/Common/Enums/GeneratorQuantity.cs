namespace SharedComponents.Common.Enums
{
    /// <summary>
    /// Unit in which the number of rows of each column generator is given
    /// </summary>
    public enum GeneratorQuantity
    {
        Number,
        Percent
    }
}
