/*
 * Pairs an application type with a version string. The empty constructor leaves both unset, and
 * the other constructor sets both at once.
 */
using SharedComponents.Common.Enums;
using System.Diagnostics;

namespace SharedComponents.DataContainers.Common
{
    [DebuggerDisplay("{AppType}|{Version}")]
    public class CheckVersionEntity
    {
        public CheckVersionEntity()
        {
        }

        public CheckVersionEntity(AppType appType, string version)
        {
            AppType = appType;
            Version = version;
        }

        public AppType AppType { get; set; }
        public string Version { get; set; }
    }
}
