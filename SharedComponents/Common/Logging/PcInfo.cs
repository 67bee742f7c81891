using Newtonsoft.Json;

namespace SharedComponents.Common.Logging
{
    /// <summary>
    /// Snapshot of machine and OS details serialized into PcInfoJson. The raw product key stays out
    /// of the JSON; only WindowsHash is written.
    /// </summary>
    public class PcInfo
    {
        public bool IsVirtualMachine { get; set; }

        public string BoardManufacturer { get; set; }

        public string BoardProductId { get; set; }

        public string BoardSerialNumber { get; set; }

        public string MachineName { get; set; }

        public string CpuName { get; set; }

        public string CpuMaxClock { get; set; }

        public string CpuCores { get; set; }

        public bool Is64BitOperatingSystem { get; set; }

        public string Memory { get; set; }        

        [JsonIgnore]
        public string WindowsProductKey { get; set; }

        public string WindowsHash { get; set; }

        public string Windows { get; set; }

        public string LoggedUser { get; set; }
    }
}
