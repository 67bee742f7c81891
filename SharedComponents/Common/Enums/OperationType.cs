namespace SharedComponents.Common.Enums
{
    /// <summary>
    /// Statement that writes a cell value
    /// </summary>
    public enum OperationType
    {
        Insert,
        Update
    }
}
