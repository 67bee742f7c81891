namespace SharedComponents.Common.Enums
{
    /// <summary>
    /// Kind of message shown in the footer
    /// </summary>
    public enum FooterInfoType
    {
        /// <summary>
        /// Info is 0, the default of an unset value.
        /// </summary>
        Info,
        WARNING,
        Error,
        JustWait
    }
}
