/*
 * Holds the outcome of a licence activation, with validity, licence version, keys, activation type
 * and a message, for JSON exchange. Both JsonIgnore properties are skipped when serializing.
 */
using Newtonsoft.Json;
using SharedComponents.Common.Enums;
using System;
using System.Diagnostics;

namespace SharedComponents.DataContainers.Common
{
    [DebuggerDisplay("Valid:{IsValid}|{LicenceVersion}")]
    public class ActivationResultEntity
    {
        #region Constructors

        /// <summary>
        /// Chains to the version constructor, so a result built without an explicit version starts
        /// as LicenceVersion.Standard.
        /// </summary>
        public ActivationResultEntity() : this(LicenceVersion.Standard)
        {
            //For JSON Deserialize
        }

        public ActivationResultEntity(LicenceVersion version) => LicenceVersion = version;

        #endregion Constructors

        #region Properties

        public DateTime ActivationDate { get; set; }
        public LicenceVersion LicenceVersion { get; set; }
        public int ActivationType { get; set; }
        public Guid LicenceKey { get; set; }
        public string ClientKey { get; set; }
        public string Message { get; set; }
        public bool IsValid { get; set; }

        /// <summary>
        /// Text presentation of Activtion (Licence Key, Activation type)
        /// </summary>
        [JsonIgnore]
        public string ActivationResultKey { get; set; }

        /// <summary>
        /// An unset key, Guid.Empty, yields string.Empty instead of its formatted GUID text.
        /// </summary>
        [JsonIgnore]
        public string LicenceKeyAsString => LicenceKey != Guid.Empty ? LicenceKey.ToString() : string.Empty;

        #endregion Properties
    }
}
