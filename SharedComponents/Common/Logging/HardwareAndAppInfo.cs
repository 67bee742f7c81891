using Newtonsoft.Json;
using System;
using System.Management;
using System.Reflection;
using System.Security.AccessControl;
using System.Security.Principal;

namespace SharedComponents.Common.Logging
{
    public static class HardwareAndAppInfo
    {
        private static bool _isInitialized = false;

        public static string AppVersion { get; private set; }
        public static string AppPath { get; private set; }

        public static PcInfo PcInfo { get; private set; }
        public static string PcInfoJson { get; private set; }

        public static string VsVersion { get; set; }

        /// <summary>
        /// Initialization runs lazily on the first call. If any hardware query throws, the catch
        /// returns whatever was added so far plus an "Error" entry, and the next call retries the
        /// full initialization.
        /// </summary>
        public static TelemetryData GetBaseTelemetryData(Type typeFromStartUpProject)
        {
            var baseData = new TelemetryData();

            try
            {
                if (!_isInitialized)
                {
                    InitializeData(typeFromStartUpProject);
                }

                // Add skips null values and false flags by default, so unset fields such as
                // VsVersion produce no key at all.
                baseData.Add("VsVersion", VsVersion);
                baseData.Add("CpuCores", PcInfo.CpuCores);
                baseData.Add("CpuMaxClock", PcInfo.CpuMaxClock);
                baseData.Add("CpuName", PcInfo.CpuName);
                baseData.Add("Is64BitOS", PcInfo.Is64BitOperatingSystem);
                baseData.Add("IsVM", PcInfo.IsVirtualMachine);
                baseData.Add("Memory", PcInfo.Memory);
                baseData.Add("Win", PcInfo.Windows);
                baseData.Add("AppVersion", AppVersion);
                baseData.Add("Data", PcInfo.BoardSerialNumber);
            }
            catch (Exception ex)
            {
                baseData.Add("Error", "Getting Hardware Info");
            }

            return baseData;
        }

        private static void InitializeData(Type typeFromStartUpProject)
        {
            // The Get* helpers below write into PcInfo, so it must exist before any of them runs.
            PcInfo = new PcInfo();
            PcInfo.MachineName = Environment.MachineName;
            PcInfo.LoggedUser = Environment.UserName;
            PcInfo.Is64BitOperatingSystem = Environment.Is64BitOperatingSystem;
            PcInfo.CpuCores = Environment.ProcessorCount.ToString();

            AppPath = AppDomain.CurrentDomain.BaseDirectory;

            GetProcessorInfo();
            CheckVirtualMachine();
            GetBoardInfo();
            GetPhysicalMemory();
            GetOSFriendlyName();
            GetAppVersion(typeFromStartUpProject);

            // WindowsProductKey is excluded from this JSON by its JsonIgnore attribute; only its
            // hash is serialized.
            PcInfoJson = JsonConvert.SerializeObject(PcInfo);
            // This is set last, so a failure in any earlier step leaves it false and the whole
            // sequence runs again on the next call.
            _isInitialized = true;
        }

        private static void GetAppVersion(Type typeFromStartUpProject)
        {
            AppVersion = Assembly.GetAssembly(typeFromStartUpProject).GetName().Version.ToString();
        }

        private static void GetBoardInfo()
        {
            using (var mbs = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_BaseBoard"))
            {
                using (var moc = mbs.Get())
                {
                    // With several baseboard rows the last one wins. With none, the board fields
                    // stay null.
                    foreach (var o in moc)
                    {
                        var returnObject = (ManagementObject)o;
                        PcInfo.BoardManufacturer = returnObject.GetPropertyValue("Manufacturer")?.ToString();
                        PcInfo.BoardProductId = returnObject.GetPropertyValue("Product")?.ToString();
                        PcInfo.BoardSerialNumber = returnObject.GetPropertyValue("SerialNumber")?.ToString();
                    }
                }
            }
        }

        /// <summary>
        /// PcInfo must already be set; a call made before InitializeData dereferences null.
        /// </summary>
        public static void GetPhysicalMemory()
        {
            var scope = new ManagementScope();

            var q = new ObjectQuery(
                "SELECT Capacity FROM Win32_PhysicalMemory");

            using (var searcher = new ManagementObjectSearcher(scope, q))
            {
                using (var results = searcher.Get())
                {
                    // Capacity is in bytes and summed over all modules, then reduced to MiB by
                    // integer division. Example: two modules of 8589934592 bytes give 17179869184
                    // / 1024 / 1024 = 16384, stored as "16384MB". No rows give "0MB".
                    Int64 lTotMemSize = 0;
                    Int64 lGetCap = 0;

                    foreach (ManagementObject result in results)
                    {
                        lGetCap = Convert.ToInt64(result["Capacity"]);
                        lTotMemSize = lTotMemSize + lGetCap;
                    }

                    lTotMemSize = (lTotMemSize / 1024 / 1024);
                    PcInfo.Memory = lTotMemSize.ToString() + "MB";
                }
            }
        }

        public static void GetOSFriendlyName()
        {
            using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_OperatingSystem"))
            {
                using (var information = searcher.Get())
                {
                    foreach (ManagementObject mo in searcher.Get())
                    {
                        PcInfo.Windows = mo["Caption"]?.ToString();
                        PcInfo.WindowsProductKey = mo["SerialNumber"]?.ToString();

                        // A missing or empty serial leaves WindowsHash unset.
                        if (!string.IsNullOrEmpty(PcInfo.WindowsProductKey))
                        {
                            PcInfo.WindowsHash = Helpers.CryptoHelper.HashData(PcInfo.WindowsProductKey);
                            PcInfo.WindowsHash = Helpers.Converter.FormatToNumbers(PcInfo.WindowsHash);
                        }
                    }
                }
            }
        }

        private static void CheckVirtualMachine()
        {
            using (var searcher = new ManagementObjectSearcher("Select * from Win32_ComputerSystem"))
            {
                using (ManagementObjectCollection information = searcher.Get())
                {
                    string manufacturer;
                    string model;

                    foreach (var o in information)
                    {
                        var res = (ManagementObject)o;

                        // The manufacturer is lowercased and the model uppercased before the
                        // Hyper-V check, while "VirtualBox" must match exactly, including case.
                        manufacturer = res["Manufacturer"]?.ToString().ToLower() ?? string.Empty;
                        model = res["Model"]?.ToString() ?? string.Empty;

                        if ((manufacturer == "microsoft corporation" && model.ToUpperInvariant().Contains("VIRTUAL"))
                            || manufacturer.Contains("vmware") || model.ToString() == "VirtualBox")
                        {
                            // The flag is only ever set to true here, never reset.
                            PcInfo.IsVirtualMachine = true;
                        }
                    }
                }
            }
        }

        private static void GetProcessorInfo()
        {
            using (var searcher = new ManagementObjectSearcher("Select * from Win32_Processor"))
            {
                using (ManagementObjectCollection information = searcher.Get())
                {
                    // On multi-socket machines the last processor's values win.
                    foreach (var o in information)
                    {
                        var res = (ManagementObject)o;

                        PcInfo.CpuName = res["Name"]?.ToString();
                        PcInfo.CpuMaxClock = res["MaxClockSpeed"]?.ToString();
                    }
                }
            }
        }
    }
}
