namespace SharedComponents.Common.Enums
{
    /// <summary>
    /// How a related table references the table
    /// </summary>
    public enum ReferenceType
    {
        Dependant,
        Child,
        Self
    }
}
