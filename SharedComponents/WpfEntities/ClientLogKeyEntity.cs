/*
 * Plain data carrying a client key, application type, licence and application version.
 */
using SharedComponents.Common.Enums;

namespace SharedComponents.WpfEntities
{
    public class ClientLogKeyEntity
    {
        public string ClientKey { get; set; }
        public AppType AppType { get; set; }
        public LicenceVersion Licence { get; set; }
        public string AppVersion { get; set; }
    }
}
