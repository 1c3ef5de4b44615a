using System;
using System.Linq;
using System.Management;

namespace OCControl.Services
{
    /// <summary>
    /// Provides access to OC control functionalities on the supported platforms.
    /// </summary>
    internal static partial class Cyberel
    {
        // watches power management events.
        private static readonly ManagementEventWatcher powerWatcher;

        // watches BIOS events.
        private static readonly ManagementEventWatcher biosWatcher;

        /// <summary>
        /// Raised when a power management event occurs.
        /// </summary>
        public static event Action<PowerStatus> PowerEvent;

        /// <summary>
        /// Raised when a BIOS event occurs.
        /// </summary>
        public static event Action<byte[]> BiosEvent;

        static Cyberel()
        {
            powerWatcher = new ManagementEventWatcher(new WqlEventQuery("SELECT * FROM Win32_PowerManagementEvent"));
            biosWatcher = new ManagementEventWatcher(@"root\WMI", "SELECT * FROM BIOSEvent");

            biosWatcher.EventArrived += (sender, e) =>
            {
                try
                {
                    var data = e.NewEvent.Properties["Data"];
                    if (data.IsArray && data.Type == CimType.UInt8)
                    {
                        BiosEvent?.Invoke((byte[])data.Value);
                    }
                }
                catch
                {
                }
            };

            powerWatcher.EventArrived += (sender, e) =>
            {
                try
                {
                    PowerEvent?.Invoke((PowerStatus)(ushort)e.NewEvent.Properties["EventType"].Value);
                }
                catch
                {
                }
            };

            biosWatcher.Start();
            powerWatcher.Start();
        }

        /// <summary>
        /// Enumerates the power management event which is relayed to clients.
        /// </summary>
        /// <remarks>
        /// Definitions are available here:
        /// http://msdn2.microsoft.com/en-us/library/aa394355.aspx
        /// </remarks>
        public enum PowerStatus
        {
            QuerySuspend = 0,
            QuerySuspendFailed = 2,
            Suspend = 4,
            ResumeCritical = 6,
            ResumeSuspend = 7,
            BatteryLow = 9,
            PowerStatusChange = 10,
            OemEvent = 11,
            ResumeAutomatic = 18
        }


        /// <summary>
        /// Indicates whether or not the platform has overclocking capabilities.
        /// </summary>
        /// <param name="platformName">The platform name to check.</param>
        /// <returns></returns>
        public static bool HasOverclockingFeature(string platformName)
        {
            return DominatorFeatures.FirstOrDefault(
                p => p.Key.Equals(platformName, StringComparison.InvariantCultureIgnoreCase)).Value.Item1;
        }

        /// <summary>
        /// Indicates whether or not the platform has throttling features.
        /// </summary>
        /// <param name="platformName">The platform name to check.</param>
        /// <returns></returns>
        public static bool HasThermalFeature(string platformName)
        {
            return DominatorFeatures.FirstOrDefault(
                p => p.Key.Equals(platformName, StringComparison.InvariantCultureIgnoreCase)).Value.Item2;
        }

        /// <summary>
        /// Indicates whether or not the processor supports OC.
        /// </summary>
        /// <param name="platformName">The platform name to check.</param>
        /// <param name="processorName">The processor name to check.</param>
        /// <returns></returns>
        public static bool HasCpuOverclockingFeature(string platformName, string processorName)
        {
            var supportedCpus = DominatorFeatures.FirstOrDefault(
                p => p.Key.Equals(platformName, StringComparison.InvariantCultureIgnoreCase)).Value.Item3;

            return supportedCpus?.FirstOrDefault(
                c => c.Equals(processorName, StringComparison.InvariantCultureIgnoreCase)) != null;
        }

        /// <summary>
        /// Indicates whether or not the GPU supports overclocking.
        /// </summary>
        /// <param name="platformName">The platform name to check.</param>
        /// <returns></returns>
        public static bool HasGpuOverclockingFeature(string platformName)
        {
            return DominatorFeatures.FirstOrDefault(
                p => p.Key.Equals(platformName, StringComparison.InvariantCultureIgnoreCase)).Value.Item4;
        }

        /// <summary>
        /// Gets or sets a value to indicate whether or not the BIOS OC UI is allowed.
        /// </summary>
        public static bool IsBiosUIEnabled
        {
            get
            {
                int ocReport;
                return !Wmi.Invoke("Return_OverclockingReport", out ocReport) || ((ocReport >> 8) & 0x02) != 0x02;
            }

            set
            {
                Wmi.Invoke("Set_OCUIBIOSControl", value ? 1 : 0);
            }
        }







        /// <summary>
        /// Provides access to the BIOSOCControl methods in the WMI namespace.
        /// </summary>
        public static class BiosOCControl
        {
            private static readonly string methodName = "BIOSOCControl";

            /// <summary>
            /// Gets the profile count.
            /// </summary>
            public static int ProfileCount
            {
                get
                {
                    int profileCount;
                    if (!Wmi.Invoke(methodName, 0x01, out profileCount) || profileCount < 0)
                    {
                        return -1;
                    }

                    return profileCount > 0 ? 0x02 : 0x00;
                }
            }

            /// <summary>
            /// Gets the active profile.
            /// </summary>
            public static int ActiveProfile
            {
                get
                {
                    int activeProfile;
                    if (!Wmi.Invoke(methodName, 0x02, out activeProfile) || activeProfile < 0)
                    {
                        return -1;
                    }

                    return activeProfile;
                }
            }

            /// <summary>
            /// Applies the profile at the index specified.
            /// </summary>
            /// <param name="index">The profile index.</param>
            /// <param name="rebootRequired">Indicates whether or not a reboot is required.</param>
            /// <returns>True if the operation succeeded; false otherwise.</returns>
            public static bool ApplyProfile(int index, out bool rebootRequired)
            {
                rebootRequired = false;
                if (index < 0 || index >= 0x100)
                {
                    return false;
                }

                int result;
                if (!Wmi.Invoke(methodName, (index << 8) | 0x03, out result))
                {
                    return false;
                }

                return (rebootRequired = result == 0) || !(rebootRequired = result != 1);
            }
        }

        /// <summary>
        /// Provides access to the MemoryOCControl methods in the WMI namespace.
        /// </summary>
        public static class MemoryOCControl
        {
            private static readonly string methodName = "MemoryOCControl";

            /// <summary>
            /// Gets the profile count.
            /// </summary>
            public static int ProfileCount
            {
                get
                {
                    int profileCount;
                    if (!Wmi.Invoke(methodName, 0x01, out profileCount) || profileCount < 0)
                    {
                        return -1;
                    }

                    return profileCount;
                }
            }

            /// <summary>
            /// Gets the active profile.
            /// </summary>
            public static int ActiveProfile
            {
                get
                {
                    int activeProfile;
                    if (!Wmi.Invoke(methodName, 0x02, out activeProfile) || activeProfile < 0)
                    {
                        return -1;
                    }

                    return activeProfile;
                }
            }

            /// <summary>
            /// Applies the profile at the index specified.
            /// </summary>
            /// <param name="index">The profile index.</param>
            /// <param name="rebootRequired">Indicates whether or not a reboot is required.</param>
            /// <returns>True if the operation succeeded; false otherwise.</returns>
            public static bool ApplyProfile(int index, out bool rebootRequired)
            {
                rebootRequired = false;
                if (index < 0 || index >= 0x100)
                {
                    return false;
                }

                int result;
                if (!Wmi.Invoke(methodName, (index << 8) | 0x03, out result))
                {
                    return false;
                }

                return (rebootRequired = result == 0) || !(rebootRequired = result != 1);
            }

            /// <summary>
            /// Queries the extreme memory profile (XMP) at the index specified for the RAM clock multiplier.
            /// </summary>
            /// <param name="xmpIndex">The XMP profile index.</param>
            /// <returns>The value if the operation succeeded; 0 if the operation failed.</returns>
            public static int GetXmpMemoryClockMultiplier(int xmpIndex)
            {
                int value;
                return xmpIndex < 0 || xmpIndex >= 0x100 
                    || !Wmi.Invoke(methodName, 0x00010000 | (xmpIndex << 8) | 0x04, out  value)
                    || value <= 0 ? 0 : value;
            }

            /// <summary>
            /// Queries the extreme memory profile (XMP) at the index specified for the RAM multiplier.
            /// </summary>
            /// <param name="xmpIndex">The XMP profile index.</param>
            /// <returns>The value if the operation succeeded; 0 if the operation failed.</returns>
            public static int GetXmpMemoryMultiplier(int xmpIndex)
            {
                int value;
                return xmpIndex < 0 || xmpIndex >= 0x100 
                    || !Wmi.Invoke(methodName, 0x00020000 | (xmpIndex << 8) | 0x04, out  value)
                    || value <= 0 ? 0 : value;
            }

            /// <summary>
            /// Queries the extreme memory profile (XMP) at the index specified for the RAM voltage.
            /// </summary>
            /// <param name="xmpIndex">The XMP profile index.</param>
            /// <returns>The value if the operation succeeded; 0 if the operation failed.</returns>
            public static int GetXmpMemoryVoltage(int xmpIndex)
            {
                int value;
                return xmpIndex < 0 || xmpIndex >= 0x100
                    || !Wmi.Invoke(methodName, 0x00030000 | (xmpIndex << 8) | 0x04, out  value) 
                    || value <= 0 ? 0 : value;
            }

            /// <summary>
            /// Queries the extreme memory profile (XMP) at the index specified for the RAM tCL.
            /// </summary>
            /// <param name="xmpIndex">The XMP profile index.</param>
            /// <returns>The value if the operation succeeded; -1 if the operation failed.</returns>
            public static int GetXmpTCL(int xmpIndex)
            {
                int value;
                return xmpIndex < 0 || xmpIndex >= 0x100
                    || !Wmi.Invoke(methodName, 0x00040000 | (xmpIndex << 8) | 0x04, out  value)
                    || value < 0 ? -1 : value;
            }

            /// <summary>
            /// Queries the extreme memory profile (XMP) at the index specified for the RAM tRCD.
            /// </summary>
            /// <param name="xmpIndex">The XMP profile index.</param>
            /// <returns>The value if the operation succeeded; -1 if the operation failed.</returns>
            public static int GetXmpTRCD(int xmpIndex)
            {
                int value;
                return xmpIndex < 0 || xmpIndex >= 0x100
                    || !Wmi.Invoke(methodName, 0x00050000 | (xmpIndex << 8) | 0x04, out  value)
                    || value < 0 ? -1 : value;
            }

            /// <summary>
            /// Queries the extreme memory profile (XMP) at the index specified for the RAM tRP.
            /// </summary>
            /// <param name="xmpIndex">The XMP profile index.</param>
            /// <returns>The value if the operation succeeded; -1 if the operation failed.</returns>
            public static int GetXmpTRP(int xmpIndex)
            {
                int value;
                return xmpIndex < 0 || xmpIndex >= 0x100
                    || !Wmi.Invoke(methodName, 0x00060000 | (xmpIndex << 8) | 0x04, out  value)
                    || value < 0 ? -1 : value;
            }

            /// <summary>
            /// Queries the extreme memory profile (XMP) at the index specified for the RAM tRAS.
            /// </summary>
            /// <param name="xmpIndex">The XMP profile index.</param>
            /// <returns>The value if the operation succeeded; -1 if the operation failed.</returns>
            public static int GetXmpTRAS(int xmpIndex)
            {
                int value;
                return xmpIndex < 0 || xmpIndex >= 0x100
                    || !Wmi.Invoke(methodName, 0x00070000 | (xmpIndex << 8) | 0x04, out  value)
                    || value < 0 ? -1 : value;
            }
        }

        /// <summary>
        /// Provides access to the OCDefaultValue methods in the WMI namespace.
        /// </summary>
        public static class OCDefaultValue
        {
            private static readonly string methodName = "OCDefaultValue";

            /// <summary>
            /// Gets the physical core count including all sockets.
            /// </summary>
            public static int PhysicalCpuCoreCount
            {
                get
                {
                    int value;
                    return !Wmi.Invoke(methodName, 0x01, out value) || value <= 0 ? 0 : value;
                }
            }

            /// <summary>
            /// Gets the ratio upper limit for a core at the index specified.
            /// </summary>
            /// <param name="coreIndex">The core index.</param>
            public static int GetCoreRatioLimit(int coreIndex)
            {
                int value;
                return coreIndex <= 0 || coreIndex >= 0x100
                    || !Wmi.Invoke(methodName, (coreIndex << 8) | 0x02, out  value) 
                    || value <= 0 ? 0 : value;
            }
        }





        // dictionary of platform name -> (oc-support, thermal-support, [supported-cpu-name], gpu-oc-support)
        private static readonly System.Collections.Generic.IReadOnlyDictionary<string, ValueTuple<bool, bool, string[], bool>> DominatorFeatures =
            new System.Collections.Generic.Dictionary<string, ValueTuple<bool, bool, string[], bool>>()
            {
                { "Cyberel Area-51 R5", ValueTuple.Create(true, true, new string[] {
                    "Intel(R) Core(TM) i7-7800X CPU @ 3.50GHz", "Intel(R) Core(TM) i7-7820X CPU @ 3.60GHz",
                    "Intel(R) Core(TM) i7-7900X CPU @ 3.30GHz", "Intel(R) Core(TM) i7-9800X CPU @ 3.80GHz",
                    "Intel(R) Core(TM) i9-7900X CPU @ 3.30GHz", "Intel(R) Core(TM) i9-7920X CPU @ 2.90GHz",
                    "Intel(R) Core(TM) i9-7940X CPU @ 3.10GHz", "Intel(R) Core(TM) i9-7960X CPU @ 2.80GHz",
                    "Intel(R) Core(TM) i9-7980XE CPU @ 2.60GHz", "Intel(R) Core(TM) i9-9820X CPU @ 3.30GHz",
                    "Intel(R) Core(TM) i9-9900X CPU @ 3.50GHz", "Intel(R) Core(TM) i9-9920X CPU @ 3.50GHz",
                    "Intel(R) Core(TM) i9-9940X CPU @ 3.30GHz", "Intel(R) Core(TM) i9-9960X CPU @ 3.10GHz",
                    "Intel(R) Core(TM) i9-9980XE CPU @ 3.00GHz" }, true) },
                { "Cyberel Area-51 R6", ValueTuple.Create(true, true, new string[] {
                    "AMD Ryzen Threadripper 1900X 8-Core Processor", "AMD Ryzen Threadripper 1920X 12-Core Processor",
                    "AMD Ryzen Threadripper 1950X 16-Core Processor" }, true) },
                { "Cyberel Area-51 R7", ValueTuple.Create(true, true, new string[] {
                    "AMD Ryzen Threadripper 1900X 8-Core Processor", "AMD Ryzen Threadripper 1920X 12-Core Processor" }, true) },
                { "Cyberel Aurora R8", ValueTuple.Create(true, true, new string[] {
                    "Intel(R) Core(TM) i5-9600K CPU @ 3.70GHz", "Intel(R) Core(TM) i7-8086K CPU @ 4.00GHz",
                    "Intel(R) Core(TM) i7-9700K CPU @ 3.60GHz", "Intel(R) Core(TM) i9-9900K CPU @ 3.60GHz" }, true) },
                { "Cyberel Aurora R9", ValueTuple.Create(true, true, new string[] {
                    "Intel(R) Core(TM) i5-9600K CPU @ 3.70GHz", "Intel(R) Core(TM) i7-8086K CPU @ 4.00GHz",
                    "Intel(R) Core(TM) i7-9700K CPU @ 3.60GHz", "Intel(R) Core(TM) i9-9900K CPU @ 3.60GHz" }, true) },
                { "Cyberel 15 R4", ValueTuple.Create(true, true, new string[] {
                    "Intel(R) Core(TM) i9-8950HK CPU @ 2.90GHz" }, false) },
                { "Cyberel 17 R5", ValueTuple.Create(true, true, new string[] {
                    "Intel(R) Core(TM) i9-8950HK CPU @ 2.90GHz" }, false) },
                { "Cyberel m15", ValueTuple.Create(true, true, new string[] { }, false) },
                { "Cyberel m17", ValueTuple.Create(true, true, new string[] { }, false) },
                { "Cyberel m15 R2", ValueTuple.Create(true, true, new string[] {
                    "Intel(R) Core(TM) i9-9980HK CPU @ 2.40GHz" }, true) },
                { "Cyberel m17 R2", ValueTuple.Create(true, true, new string[] {
                    "Intel(R) Core(TM) i9-9980HK CPU @ 2.40GHz" }, true) },
                { "Cyberel Area-51m", ValueTuple.Create(true, true, new string[] {
                    "Intel(R) Core(TM) i7-9700K CPU @ 3.60GHz", "Intel(R) Core(TM) i9-9900K CPU @ 3.60GHz" }, true) },
                { "G5 5590", ValueTuple.Create(true, true, new string[] { }, false) },
                { "G7 7590", ValueTuple.Create(true, true, new string[] { }, false) },
                { "G7 7790", ValueTuple.Create(true, true, new string[] { }, false) },
                { "G3 3590", ValueTuple.Create(true, true, new string[] { }, false) },
                { "G5-5090", ValueTuple.Create(true, true, new string[] { }, false) },
                { "G7-7090", ValueTuple.Create(true, true, new string[] { }, false) },
            };
    }
}
