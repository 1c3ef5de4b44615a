using System;
using System.Linq;
using System.Management;

namespace OCControl.Services
{
    /// <summary>
    /// Provides access to OC control functionalities on the supported platforms.
    /// </summary>
    internal static class Cyberel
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
        /// Indicates whether or not the platform is supported by the service.
        /// </summary>
        /// <param name="platformName">The platform name to check support for.</param>
        /// <returns></returns>
        public static bool IsSupported(string platformName)
        {
            return DominatorFeatures.FirstOrDefault(p => p.Key.Equals(platformName, 
                StringComparison.InvariantCultureIgnoreCase)).Key != null;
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
        /// Gets a value to indicate whether or not the failsafe has been triggered.
        /// </summary>
        public static bool IsFailsafeTriggered
        {
            get
            {
                int ocReport;
                return (Wmi.Invoke("Return_OverclockingReport", out ocReport) && ((ocReport >> 16) & 0x01) == 0x01) || Software.IsFailsafeTriggered;
            }
        }

        /// <summary>
        /// Clears the failsafe state.
        /// </summary>
        public static void ClearFailsafeState()
        {
            Wmi.Invoke("Clear_OCFailSafeFlag");
            Software.ClearFailsafeState();
        }

        /// <summary>
        /// Gets the predefined profile IDs.
        /// </summary>
        public static readonly Guid[] PredefinedProfileIDs =
        {
            new Guid(@"92ba744b-4cf8-4281-a8de-f8f1d3524d8c"),
            new Guid(@"f6e1318b-9df4-4557-9d70-36586465fcd2"),
            new Guid(@"8f6e0d5e-e1fa-4518-8819-c04b8f7e3048"),
            new Guid(@"e3db209f-5d5c-4032-a43d-fa9fb01c155f"),
            new Guid(@"48116a65-e796-41fc-9443-6aa53bddb967"),
            new Guid(@"1d2d678a-0745-4a2f-8d6a-2a373ade7074"),
            new Guid(@"5bc75c64-8279-4590-a11b-44d9dd87a2fd"),
            new Guid(@"a7f35ab3-f028-4d08-8e07-8e82f2fe98d8"),
            new Guid(@"5738506c-c2e1-4736-a6ce-f500b12abf17")
        };

        /// <summary>
        /// Gets the archetype ID for GMODE profiles.
        /// </summary>
        public static readonly Guid GModeID = new Guid(@"144ae674-ffae-424b-8872-7da54b16630d");

        /// <summary>
        /// Provides access to the platform ID information.
        /// </summary>
        public static class Platform
        {
            static Platform()
            {
                Name = String.Empty;
                Manufacturer = String.Empty;
                try
                {
                    using (var hkeyLocalMachine = Microsoft.Win32.RegistryKey.OpenBaseKey(
                                Microsoft.Win32.RegistryHive.LocalMachine,
                                Microsoft.Win32.RegistryView.Registry64))
                    {
                        using (var subKey = hkeyLocalMachine.OpenSubKey(
                                    @"HARDWARE\DESCRIPTION\System\BIOS", false))
                        {
                            Name = subKey.GetValue("SystemProductName").ToString().TrimEnd(' ');
                            Manufacturer = subKey.GetValue("SystemManufacturer").ToString().TrimEnd(' ');
                        }
                    }
                }
                catch
                {
                }
            }

            /// <summary>
            /// Gets the platform name.
            /// </summary>
            public static string Name
            {
                get;
            }

            /// <summary>
            /// Gets the platform OEM.
            /// </summary>
            public static string Manufacturer
            {
                get;
            }
        }

        /// <summary>
        /// Provides access to the processor ID information.
        /// </summary>
        public static class Processor
        {
            static Processor()
            {
                Name = String.Empty;
                Manufacturer = String.Empty;
                try
                {
                    using (var hkeyLocalMachine = Microsoft.Win32.RegistryKey.OpenBaseKey(
                            Microsoft.Win32.RegistryHive.LocalMachine,
                            Microsoft.Win32.RegistryView.Registry64))
                    {
                        using (var subKey = hkeyLocalMachine.OpenSubKey(
                                    @"HARDWARE\DESCRIPTION\System\CentralProcessor\0", false))
                        {
                            Name = subKey.GetValue("ProcessorNameString").ToString().TrimEnd(' ');
                            Manufacturer = subKey.GetValue("VendorIdentifier").ToString().TrimEnd(' ');
                        }
                    }
                }
                catch
                {
                }
            }

            /// <summary>
            /// Gets the processor name.
            /// </summary>
            public static string Name
            {
                get;
            }

            /// <summary>
            /// Gets the processor vendor.
            /// </summary>
            public static string Manufacturer
            {
                get;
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

        /// <summary>
        /// Provides access to the SystemInformation methods in the WMI namespace.
        /// </summary>
        public static class SystemInformation
        {
            private static readonly string methodName = "SystemInformation";

            /// <summary>
            /// Gets the CPU base clock.
            /// </summary>
            public static int CpuFrequency
            {
                get
                {
                    int value;
                    return !Wmi.Invoke(methodName, 0x102, out  value) || value <= 0 ? 0 : value;
                }
            }

            /// <summary>
            /// Gets the CPU voltage.
            /// </summary>
            public static int CpuVoltage
            {
                get
                {
                    int value;
                    return !Wmi.Invoke(methodName, 0x103, out  value) || value <= 0 ? 0 : value;
                }
            }

            /// <summary>
            /// Gets the RAM clock.
            /// </summary>
            public static int MemoryFrequency
            {
                get
                {
                    int value;
                    return !Wmi.Invoke(methodName, 0x202, out  value) || value <= 0 ? 0 : value;
                }
            }

            /// <summary>
            /// Gets the RAM voltage.
            /// </summary>
            public static int MemoryVoltage
            {
                get
                {
                    int value;
                    return !Wmi.Invoke(methodName, 0x203, out  value) || value <= 0 ? 0 : value;
                }
            }
        }

        /// <summary>
        /// Provides access to the Power adapter information in the WMI namespace.
        /// </summary>
        public static class PowerInformation
        {
            private static readonly string methodName = "PowerInformation";

            /// <summary>
            /// Gets the number of power adapters available. 0 indicates no power adapter is available.
            /// </summary>
            public static int PowerAdapterCount
            {
                get
                {
                    int value;
                    return !Wmi.Invoke(methodName, 0x01, out value) || value < 0 ? -1 : value;
                }
            }

            /// <summary>
            /// Gets the power of the power adapter at the index specified.
            /// </summary>
            public static int PowerAdapterPower(int adapterIndex)
            {
                int value;
                return !Wmi.Invoke(methodName, adapterIndex << 8 | 0x02, out value) || value < 0 ? -1 : value;
            }

            /// <summary>
            /// Gets the power adapter initialization status.
            /// </summary>
            public static int PowerAdapterStatus
            {
                get
                {
                    int value;
                    return !Wmi.Invoke(methodName, 0x04, out value) || value <= 0 ? -1 : value;
                }
            }
        }

        /// <summary>
        /// Provides access to the BIOS methods.
        /// </summary>
        private static class Wmi
        {
            // used to access BIOS methods.
            private static readonly ManagementObject biosInstance = new ManagementObject(
               @"root\WMI",
               @"SOLRATRAWmiMethodFunction.InstanceName=""ACPI\\PNP0C14\\SOLRATRA_0""",
               null);

            /// <summary>
            /// Calls the method specified.
            /// </summary>
            /// <param name="methodName">The method to call.</param>
            /// <returns>True if the operation succeeded; false otherwise.</returns>
            public static bool Invoke(string methodName)
            {
                try
                {
                    biosInstance.InvokeMethod(methodName, null, null);
                    return true;
                }
                catch
                {
                    // do nothing
                }

                return false;
            }

            /// <summary>
            /// Calls the method specified.
            /// </summary>
            /// <param name="methodName">The method to call.</param>
            /// <param name="arg2">The argument passed to the method.</param>
            /// <returns>True if the operation succeeded; false otherwise.</returns>
            public static bool Invoke(string methodName, int arg2)
            {
                try
                {
                    var mpc = biosInstance.GetMethodParameters(methodName);
                    mpc["arg2"] = arg2;
                    biosInstance.InvokeMethod(methodName, mpc, null);

                    return true;
                }
                catch
                {
                    // do nothing
                }

                return false;
            }

            /// <summary>
            /// Calls the method specified to return the value specified.
            /// </summary>
            /// <param name="methodName">The method to call.</param>
            /// <param name="argr">The returned value.</param>
            /// <returns>True if the operation succeeded; false otherwise.</returns>
            public static bool Invoke(string methodName, out int argr)
            {
                argr = -1;
                try
                {
                    argr = Int32.Parse(biosInstance.InvokeMethod(methodName, null, null)["argr"].ToString());
                    return true;
                }
                catch
                {
                    // do nothing
                }

                return false;
            }

            /// <summary>
            /// Calls the method specified to return the value specified.
            /// </summary>
            /// <param name="methodName">The method to call.</param>
            /// <param name="arg2">The argument passed to the method.</param>
            /// <param name="argr">The returned value.</param>
            /// <returns>True if the operation succeeded; false otherwise.</returns>
            public static bool Invoke(string methodName, int arg2, out int argr)
            {
                argr = -1;
                try
                {
                    var mpc = biosInstance.GetMethodParameters(methodName);
                    mpc["arg2"] = arg2;
                    argr = Int32.Parse(biosInstance.InvokeMethod(methodName, mpc, null)["argr"].ToString());
                    return true;
                }
                catch
                {
                    // do nothing
                }

                return false;
            }
        }

        /// <summary>
        /// Provides access to the software (service) watchdog services.
        /// </summary>
        public static class Software
        {
            // the back channel used to detect if the service ended abruptly in the middle of an OC session.
            // software flags the settings as failed whenever the service begins
            // the service clears the flags only when the user has successfully applied the OC settings.
            private static readonly string key = @"SOFTWARE\Cyberel\OC Controls"; 

            /// <summary>
            /// Sets the watchdog flags indicating that the service is now running.
            /// </summary>
            public static void StartWatchDog()
            {
                try
                {
                    using (var subkey = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(key, true))
                    {
                        if (subkey.GetValue("ServiceRunning") != null)
                        {
                            // the service had crashed previously.
                            subkey.SetValue("Failsafe", "True", Microsoft.Win32.RegistryValueKind.String);
                        }

                        subkey.SetValue("ServiceRunning", "True", Microsoft.Win32.RegistryValueKind.String);
                    }
                }
                catch
                {
                }
            }

            /// <summary>
            /// Sets the watchdog flags indicating that the user has applied a set of valid OC parameters.
            /// </summary>
            public static void StopWatchDog()
            {
                try
                {
                    using (var subkey = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(key, true))
                    {
                        subkey.DeleteValue("ServiceRunning");
                    }
                }
                catch
                {
                }
            }

            /// <summary>
            /// Gets a value to indicate whether or not the safety feature has been triggered.
            /// The service puts in place a safety mechanism to manage unexpected terminations.
            /// </summary>
            public static bool IsFailsafeTriggered
            {
                get
                {
                    try
                    {
                        using (var subKey = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(key, false))
                        {
                            return subKey.GetValue("Failsafe") != null;
                        }
                    }
                    catch
                    {
                    }

                    return false;
                }
            }

            /// <summary>
            /// Clears the stats of the failsafe.
            /// </summary>
            public static void ClearFailsafeState()
            {
                try
                {
                    using (var subKey = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(key, true))
                    {
                        subKey.DeleteValue("Failsafe");
                    }
                }
                catch
                {
                }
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
