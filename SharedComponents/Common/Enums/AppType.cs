namespace SharedComponents.Common.Enums
{
    /// <summary>
    /// Application that activates a licence, logs the client key and checks for a new version
    /// </summary>
    public enum AppType
    {
        /// <summary>
        /// The sole value, so it is also the default of an unset AppType.
        /// </summary>
        DataGenerator
    }
}
