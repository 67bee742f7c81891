namespace SharedComponents.Common.Enums
{
    /// <summary>
    /// Section of the shared components a telemetry event or logged exception belongs to
    /// </summary>
    public enum TelemetryGroupExt
    {
        /// <summary>
        /// Names are sent as text as the Section property, so renaming changes reports.
        /// </summary>
        Activation,
        DataLoaderException,
        Delete,
        Error,
        UnknownError,
        ValidationError
    }
}
