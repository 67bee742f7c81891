/*
 * Carries the details sent to activate a licence: the licence and client keys, the activation
 * time, the machine, the user, the application type and the version. ActivationTypeCode carries
 * JsonIgnore, so it is left out of the JSON form.
 */
using Newtonsoft.Json;
using SharedComponents.Common.Enums;
using System;

namespace SharedComponents.DataContainers.Common
{
    public class ActivationEntity
    {
        #region Properties

        public Guid LicenceKey { get; set; }
        public string ClientKey { get; set; }
        public DateTimeOffset ActivationDate { get; set; }
        public string PcInfo { get; set; }
        public string LoggedUser { get; set; }
        public string MachineName { get; set; }
        public AppType AppType { get; set; }
        public string AppVersion { get; set; }
        /// <summary>
        /// License type
        /// </summary>
        [JsonIgnore]
        public string ActivationTypeCode { get; set; }

        #endregion Properties

    }
}
