namespace SharedComponents.Common.Enums
{
    /// <summary>
    /// Activated licence; a feature needs at least the licence LicenceManager names for it
    /// </summary>
    public enum LicenceVersion
    {
        /// <summary>
        /// Order matters: CheckLicence compares with &gt;=, so Standard &lt; Donor &lt; Community.
        /// </summary>
        Standard,
        Donor,
        Community
    }
}
