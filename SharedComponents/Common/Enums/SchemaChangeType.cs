namespace SharedComponents.Common.Enums
{
    /// <summary>
    /// Change of an element between two schemas
    /// </summary>
    public enum SchemaChangeType
    {
        Create,
        Change,
        Delete
    }
}
