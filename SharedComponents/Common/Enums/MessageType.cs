namespace SharedComponents.Common.Enums
{
    /// <summary>
    /// Severity of a validation message
    /// </summary>
    public enum MessageType
    {
        Error,
        Warning
    }
}
