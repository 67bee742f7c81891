using SharedComponents.Common.Enums;
using SharedComponents.Common.Logic;
using System.Windows;

namespace SharedComponents.Common.Helpers
{
    /// <summary>
    /// Licence each feature needs, checked against the activated licence (Standard without activation)
    /// </summary>
    public static class LicenceManager
    {
        /// <summary>
        /// Minimum licence per feature. All are Donor, so Standard gets none of them and Community,
        /// ordered above Donor, gets all.
        /// </summary>
        public static LicenceVersion DgTableAndIndexUsage => LicenceVersion.Donor;
        public static LicenceVersion DgMissingFkAnalyzers => LicenceVersion.Donor;
        public static LicenceVersion DgMissingIndexes => LicenceVersion.Donor;
        public static LicenceVersion DgProfiling => LicenceVersion.Donor;
        public static LicenceVersion DgParallelExecution => LicenceVersion.Donor;
        public static LicenceVersion DgSendTelemetry => LicenceVersion.Donor;

        /// <summary>
        /// The activated licence is at least the required one
        /// </summary>
        public static bool CheckLicence(LicenceVersion requiredVersion)
        {
            // Relies on the enum order Standard < Donor < Community; reordering LicenceVersion
            // changes every check.
            return LicenceActivator.LicenceVersion >= requiredVersion;
        }

        /// <summary>
        /// Visible when the licence allows the feature, otherwise the given visibility
        /// </summary>
        public static Visibility CheckLicenceVisibility(LicenceVersion requiredVersion, Visibility visibility)
        {
            // The given visibility applies only when the licence is too low, e.g. Collapsed to
            // hide the feature.
            return CheckLicence(requiredVersion) ? Visibility.Visible : visibility;
        }
    }
}
