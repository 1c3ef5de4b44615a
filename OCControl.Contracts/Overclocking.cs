/*
 * Declares the WCF data contracts and the single service contract through which a client and a
 * service exchange profiles, hardware info, tuning ranges, system state flags and live status
 * readings. Every serialized member carries an explicit snake_case wire name, so the C# property
 * names can change without changing the wire format. The `IOverclockingControl` interface ties the
 * types together: `Get*` operations return one of the contract types paired with a `bool`, while
 * profile and test operations take `Profile`, `ProfileId` or the nested per-device data as
 * arguments. Two properties hold a private enum field but travel as strings, parsing with an
 * `Auto` or `Unspecified` fallback.
 */
using System;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace OCControl.Contracts
{
    /// <summary>
    /// Static container only; every contract is a nested type here, so clients refer to them as
    /// `Overclocking.Profile`, `Overclocking.SystemInfo` and so on.
    /// </summary>
    public static class Overclocking
    {
        /// <summary>
        /// Base type carrying only the identifier. `RemoveProfile` and `ApplyProfile` declare this
        /// type, so a caller can send just an id, and because `Profile` derives from it and is
        /// registered as a service known type, a full profile can be passed there too.
        /// </summary>
        [DataContract]
        public class ProfileId
        {
            /// <summary>
            /// The initializer gives each object built in code a fresh Guid, so two new profiles
            /// never share an id unless `Id` is assigned. `DataContractSerializer` skips
            /// constructors and initializers, so a deserialized object keeps the wire value
            /// instead, or `Guid.Empty` when the member is absent.
            /// </summary>
            [DataMember(Name = "id")]
            public Guid Id { get; set; } = Guid.NewGuid();
        }

        /// <summary>
        /// The full profile sent to `AddProfile` and `UpdateProfile` and returned by `GetProfiles`.
        /// The initializers give an object built in code non-null nested data and an empty `Gpus`
        /// array; they do not run during deserialization.
        /// </summary>
        [DataContract]
        public sealed class Profile : ProfileId
        {            
            [DataMember(Name = "name")]
            public string Name { get; set; } = String.Empty;
            [DataMember(Name = "default")]
            public bool IsDefault { get; set; }
            [DataMember(Name = "readonly")]
            public bool IsReadOnly { get; set; }            
            [DataMember(Name = "cpu")]
            public CpuData Cpu { get; set; } = new CpuData();
            [DataMember(Name = "gpus")]
            public GpuData[] Gpus { get; set; } = new GpuData[0];
            [DataMember(Name = "memory")]
            public MemoryData Memory { get; set; } = new MemoryData();

            [DataContract]
            public sealed class CpuData
            {
                /// <summary>
                /// Backs only the private field below; the enum itself is never a data member, so
                /// the wire carries the string form from `VoltageMode`.
                /// </summary>
                [DataContract]
                public enum VoltageModes
                {
                    [EnumMember]
                    Auto = 0,
                    [EnumMember]
                    Manual
                }

                /// <summary>
                /// Defaults to true for an object built in code, unlike `MemoryData.IsEnabled`,
                /// which defaults to false.
                /// </summary>
                [DataMember(Name = "enabled")]
                public bool IsEnabled { get; set; } = true;
                [DataMember(Name = "frequency")]
                public decimal Frequency { get; set; }
                [DataMember(Name = "voltage")]
                public decimal Voltage { get; set; }
                [DataMember(Name = "voltage_offset")]
                public decimal VoltageOffset { get; set; }

                /// <summary>
                /// Not a data member; it starts as `Auto` (value 0) and stays so when
                /// deserialization never calls the `VoltageMode` setter.
                /// </summary>
                private VoltageModes _voltageMode;

                /// <summary>
                /// Serialized form of `_voltageMode`. The getter lowercases the enum name, so
                /// `Manual` goes out as "manual", while the setter accepts any casing.
                /// </summary>
                [DataMember(Name = "voltage_mode")]
                public string VoltageMode
                {
                    get => _voltageMode.ToString().ToLowerInvariant();
                    // `TryParse` ignores case, so "MANUAL" gives `Manual`, while null, empty or
                    // unknown text such as "turbo" falls back to `Auto`. Numeric text also parses:
                    // "1" gives `Manual`, and "7" is stored as the undefined value 7, which the
                    // getter then returns as "7".
                    set => _voltageMode = Enum.TryParse(value, true, out VoltageModes mode) ? mode : VoltageModes.Auto;
                }

                [DataMember(Name = "auto_overclocking_level")]
                public decimal AutoOverclockingLevel { get; set; }

                /// <summary>
                /// Computed from the field and not data members, so they never appear on the wire.
                /// For an undefined numeric value both return false.
                /// </summary>
                public bool IsVoltageModeAuto => _voltageMode == VoltageModes.Auto;
                public bool IsVoltageModeManual => _voltageMode == VoltageModes.Manual;
            }

            /// <summary>
            /// Per-GPU settings, one entry per element of `Profile.Gpus`. A single instance is also
            /// sent on its own to `GpuStressTest` together with an integer index.
            /// </summary>
            [DataContract]
            public class GpuData
            {
                [DataMember(Name = "enabled")]
                public bool IsEnabled { get; set; } = true;
                [DataMember(Name = "gpu_clock_offset")]
                public int GpuClockOffset { get; set; }
                [DataMember(Name = "memory_clock_offset")]
                public int MemClockOffset { get; set; }
                [DataMember(Name = "power_limit")]
                public int PowerLimit { get; set; }
                [DataMember(Name = "thermal_limit")]
                public int ThermalLimit { get; set; }
            }

            /// <summary>
            /// Unlike the CPU and GPU data, `IsEnabled` here has no initializer and so defaults to
            /// false.
            /// </summary>
            [DataContract]
            public sealed class MemoryData
            {
                [DataMember(Name = "enabled")]
                public bool IsEnabled { get; set; }
                [DataMember(Name = "index")]
                public int Index { get; set; }
            }
        }

        /// <summary>
        /// Read-only description of the machine returned by `GetSystemInfo`. The nested arrays
        /// default to empty for objects built in code, so a count of zero rather than null is what
        /// such an object reports.
        /// </summary>
        [DataContract]
        public class SystemInfo
        {
            [DataMember(Name = "service_version")]
            public int ServiceVersion { get; set; }
            [DataMember(Name = "name")]
            public string Name { get; set; } = String.Empty;
            [DataMember(Name = "manufacturer")]
            public string Manufacturer { get; set; } = String.Empty;
            [DataMember(Name = "max_profiles")]
            public int MaxProfiles { get; set; }
            [DataMember(Name = "memory_overclockable")]
            public bool IsMemoryOverclockable { get; set; }
            [DataMember(Name = "num_memory_profiles")]
            public int MemoryProfileCount { get; set; }
            [DataMember(Name = "cpu")]
            public CpuInfo Cpu { get; set; } = new CpuInfo();
            [DataMember(Name = "gpus")]
            public GpuInfo[] Gpus { get; set; } = new GpuInfo[0];
            [DataMember(Name = "xmps")]
            public XmpInfo[] Xmps { get; set; } = new XmpInfo[0];           

            /// <summary>
            /// CPU capabilities. The step members are decimals like the matching `Profile.CpuData`
            /// values, and `VoltageValues` defaults to an empty array.
            /// </summary>
            [DataContract]
            public sealed class CpuInfo
            {
                [DataMember(Name = "name")]
                public string Name { get; set; } = String.Empty;
                [DataMember(Name = "manufacturer")]
                public string Manufacturer { get; set; } = String.Empty;
                [DataMember(Name = "num_cores")]
                public int CoreCount { get; set; }
                [DataMember(Name = "num_enabled_core")]
                public int EnabledCoreCount { get; set; }
                [DataMember(Name = "num_logical_processors")]
                public int LogicalProcessorCount { get; set; }
                [DataMember(Name = "overclockable")]
                public bool IsOverclockable { get; set; }
                [DataMember(Name = "ryzen_pbo_supported")]
                public bool IsRyzenPboSupported { get; set; }
                [DataMember(Name = "tunable")]
                public bool IsTunable { get; set; }
                [DataMember(Name = "max_frequency")]
                public decimal MaxFrequency { get; set; }
                [DataMember(Name = "frequency_step")]
                public decimal FrequencyStep { get; set; }
                [DataMember(Name = "voltage_step")]
                public decimal VoltageStep { get; set; }
                [DataMember(Name = "voltage_offset_step")]
                public decimal VoltageOffsetStep { get; set; }
                [DataMember(Name = "voltage_values")]
                public decimal[] VoltageValues { get; set; } = new decimal[0];
            }

            /// <summary>
            /// GPU capabilities; its `*Step` members are integers, matching the integer offsets and
            /// limits in `Profile.GpuData`.
            /// </summary>
            [DataContract]
            public sealed class GpuInfo
            {
                [DataMember(Name = "name")]
                public string Name { get; set; } = String.Empty;
                [DataMember(Name = "manufacturer")]
                public string Manufacturer { get; set; } = String.Empty;
                [DataMember(Name = "device_id")]
                public string DeviceId { get; set; } = String.Empty;
                [DataMember(Name = "num_cores")]
                public int CoreCount { get; set; }
                [DataMember(Name = "overclockable")]
                public bool IsOverclockable { get; set; }
                [DataMember(Name = "max_frequency")]
                public decimal MaxFrequency { get; set; }
                [DataMember(Name = "gpu_clock_offset_step")]
                public int GpuClockStep { get; set; }
                [DataMember(Name = "memory_clock_offset_step")]
                public int MemClockStep { get; set; }
                [DataMember(Name = "power_limit_step")]
                public int PowerLimitStep { get; set; }
                [DataMember(Name = "thermal_limit_step")]
                public int ThermalLimitStep { get; set; }
                [DataMember(Name = "min_fan_speed_rpm")]
                public int MinFanSpeedRpm { get; set; }
                [DataMember(Name = "max_fan_speed_rpm")]
                public int MaxFanSpeedRpm { get; set; }
                [DataMember(Name = "min_fan_speed_percent")]
                public int MinFanSpeedPercent { get; set; }
                [DataMember(Name = "max_fan_speed_percent")]
                public int MaxFanSpeedPercent { get; set; }
            }

            /// <summary>
            /// One entry per element of `SystemInfo.Xmps`; each member name matches its wire name
            /// exactly.
            /// </summary>
            [DataContract]
            public sealed class XmpInfo
            {
                [DataMember(Name = "frequency")]
                public decimal Frequency { get; set; }
                [DataMember(Name = "voltage")]
                public decimal Voltage { get; set; }
                [DataMember(Name = "tCL")]
                public int tCL { get; set; }
                [DataMember(Name = "tRCD")]
                public int tRCD { get; set; }
                [DataMember(Name = "tRP")]
                public int tRP { get; set; }
                [DataMember(Name = "tRAS")]
                public int tRAS { get; set; }
            }
        }

        /// <summary>
        /// Snapshot of flags and progress returned by `GetSystemState`. Seven flags have a `Clear*`
        /// operation named after them in the interface (BIOS reset, failsafe, invalid custom
        /// profile, invalid OC mode, CPU changed, GPU changed, undersized power adapter); the
        /// reboot, BIOS UI, invalid predefined profile and manual mode flags have none.
        /// </summary>
        [DataContract]
        public class SystemState
        {
            /// <summary>
            /// Progress of a stress test started by `CpuStressTest` or `GpuStressTest`, with a
            /// result flag and a nested error object that is non-null for objects built in code.
            /// </summary>
            [DataContract]
            public sealed class TestState
            {
                [DataContract]
                public sealed class Error
                {
                    [DataMember(Name = "user_abort")]
                    public bool IsUserAbort { get; set; }
                    [DataMember(Name = "incompatible_mode")]
                    public bool IsIncompatibleMode { get; set; }
                }

                [DataMember(Name = "progress")]
                public int Progress { get; set; }
                [DataMember(Name = "result")]
                public bool Result { get; set; }
                [DataMember(Name = "errors")]
                public Error Errors { get; set; } = new Error();
            }

            /// <summary>
            /// Same progress and result pair as `TestState`, but without an error object.
            /// </summary>
            [DataContract]
            public sealed class DownloadState
            {
                [DataMember(Name = "progress")]
                public int Progress { get; set; }
                [DataMember(Name = "result")]
                public bool Result { get; set; }
            }

            [DataMember(Name = "reboot_required")]
            public bool IsRebootRequired { get; set; }
            [DataMember(Name = "bios_reset_triggered")]
            public bool IsBiosReset { get; set; }
            [DataMember(Name = "bios_oc_ui_enabled")]
            public bool IsBiosUiEnabled { get; set; }
            [DataMember(Name = "failsafe_triggered")]
            public bool IsFailsafeTriggered { get; set; }
            [DataMember(Name = "invalid_predefined_profile")]
            public bool IsInvalidPredefinedProfile { get; set; }
            [DataMember(Name = "invalid_custom_profile")]
            public bool IsInvalidCustomProfile { get; set; }
            [DataMember(Name = "invalid_oc_mode")]
            public bool IsInvalidOcMode { get; set; }
            [DataMember(Name = "manual_mode_disabled")]
            public bool IsManualModeDisabled { get; set; }
            [DataMember(Name = "cpu_changed")]
            public bool IsCpuChanged { get; set; }
            [DataMember(Name = "gpu_changed")]
            public bool IsGpuChanged { get; set; }
            [DataMember(Name = "undersized_power_adapter")]
            public bool IsUndersizedPowerAdapter { get; set; }
            [DataMember(Name = "testing")]
            public TestState Testing { get; set; } = new TestState();
            [DataMember(Name = "downloading")]
            public DownloadState Downloading { get; set; } = new DownloadState();
            /// <summary>
            /// Held as a string while `ProfileId.Id` is a Guid, so matching it against a profile
            /// requires converting one side. The empty-string default never equals a formatted
            /// Guid.
            /// </summary>
            [DataMember(Name = "active_profile")]
            public string ActiveProfileId { get; set; } = String.Empty;
        }

        /// <summary>
        /// Live CPU readings returned by `GetCpuStatus`; frequency and voltage are decimals, while
        /// temperature, utilization and power are integers.
        /// </summary>
        [DataContract]
        public sealed class CpuStatus
        {
            [DataMember(Name = "name")]
            public string Name { get; set; } = String.Empty;
            [DataMember(Name = "max_frequency")]
            public decimal MaxFrequency { get; set; }
            [DataMember(Name = "frequency")]
            public decimal Frequency { get; set; }
            [DataMember(Name = "avg_frequency")]
            public decimal AvgFrequency { get; set; }
            [DataMember(Name = "voltage")]
            public decimal Voltage { get; set; }
            [DataMember(Name = "temperature")]
            public int Temperature { get; set; }
            [DataMember(Name = "utilization")]
            public int Utilization { get; set; }
            [DataMember(Name = "power")]
            public int Power { get; set; }            
        }

        /// <summary>
        /// Live readings for one GPU; `GetGpuStatus` returns an array of these.
        /// </summary>
        [DataContract]
        public sealed class GpuStatus
        {
            /// <summary>
            /// Backs only `_devicePowerState`. `Unspecified` is value 0 and therefore both the
            /// field's default and the parse fallback.
            /// </summary>
            [DataContract]
            public enum DevicePowerStates
            {
                [EnumMember]
                Unspecified = 0,
                [EnumMember]
                D0,
                [EnumMember]
                D1,
                [EnumMember]
                D2,
                [EnumMember]
                D3,
                
            }

            [DataMember(Name = "name")]
            public string Name { get; set; } = String.Empty;
            [DataMember(Name = "device_id")]
            public string DeviceId { get; set; } = String.Empty;
            [DataMember(Name = "max_frequency")]
            public decimal MaxFrequency { get; set; }
            [DataMember(Name = "frequency")]
            public decimal Frequency { get; set; }
            [DataMember(Name = "voltage")]
            public decimal Voltage { get; set; }
            [DataMember(Name = "temperature")]
            public int Temperature { get; set; }
            [DataMember(Name = "utilization")]
            public int Utilization { get; set; }
            [DataMember(Name = "power")]
            public int Power { get; set; }
            /// <summary>
            /// `PowerUnit` travels with the reading and defaults to "W" for objects built in code;
            /// a deserialized object keeps whatever the wire carries, or null when the member is
            /// missing.
            /// </summary>
            [DataMember(Name = "power_unit")]
            public string PowerUnit { get; set; } = "W";
            [DataMember(Name = "memory_frequency")]
            public decimal MemoryFrequency { get; set; }
            [DataMember(Name = "fan_speed_percent")]
            public int FanSpeedPercent { get; set; }
            [DataMember(Name = "fan_speed_rpm")]
            public int FanSpeedRpm { get; set; }

            private DevicePowerStates _devicePowerState;

            /// <summary>
            /// Unlike `Profile.CpuData.VoltageMode`, the getter returns the enum name unchanged, so
            /// `D3` goes out as "D3", not "d3".
            /// </summary>
            [DataMember(Name = "device_power_state")]
            public string DevicePowerState
            {
                get => _devicePowerState.ToString();
                // Case-insensitive parse: "d0" gives `D0`, while null, empty or unknown text gives
                // `Unspecified`. Numeric text such as "4" parses to 4, which is the `D3` member,
                // because `Unspecified` occupies 0 and shifts `D0` to 1.
                set => _devicePowerState = Enum.TryParse(value, true, out DevicePowerStates mode) ? mode : DevicePowerStates.Unspecified;
            }
        }

        /// <summary>
        /// Memory readings returned by `GetMemoryStatus`. Its `tCL` is a decimal here, while
        /// `XmpInfo.tCL` is an int, so copying between the two needs a conversion.
        /// </summary>
        [DataContract]
        public sealed class MemoryStatus
        {
            [DataMember(Name = "max_frequency")]
            public decimal MaxFrequency { get; set; }
            [DataMember(Name = "frequency")]
            public decimal Frequency { get; set; }
            [DataMember(Name = "voltage")]
            public decimal Voltage { get; set; }
            [DataMember(Name = "tCL")]
            public decimal tCL { get; set; }
            [DataMember(Name = "tRCD")]
            public int tRCD { get; set; }
            [DataMember(Name = "tRP")]
            public int tRP { get; set; }
            [DataMember(Name = "tRAS")]
            public int tRAS { get; set; }
            [DataMember(Name = "utilization")]
            public int Utilization { get; set; }
            /// <summary>
            /// The byte counts are longs because an int would cap them at 2,147,483,647, which is
            /// just under 2 GiB.
            /// </summary>
            [DataMember(Name = "total_bytes")]
            public long TotalBytes { get; set; }
            [DataMember(Name = "available_bytes")]
            public long AvailableBytes { get; set; }           
        }

        /// <summary>
        /// One entry per element of the array returned by `GetDiskStatus`; sizes are longs for the
        /// same reason as the memory byte counts.
        /// </summary>
        [DataContract]
        public sealed class DiskStatus
        {
            [DataMember(Name = "name")]
            public string Name { get; set; } = String.Empty;
            [DataMember(Name = "volume_label")]
            public string VolumeLabel { get; set; } = String.Empty;
            [DataMember(Name = "total_size")]
            public long TotalSize { get; set; }
            [DataMember(Name = "total_free_space")]
            public long TotalFreeSpace { get; set; }
        }

        /// <summary>
        /// Groups the tuning range contracts. `GetCpuConfig` returns one `Cpu` and `GetGpuConfig`
        /// returns an array of `Gpu`.
        /// </summary>
        public static class OcSettings
        {
            [DataContract]
            public class Cpu
            {
                /// <summary>
                /// Each element is a `RiskRange` subclass that adds its own voltage settings to the
                /// range.
                /// </summary>
                [DataMember(Name = "frequency")]
                public FrequencySetting[] Frequency { get; set; } = new FrequencySetting[0];

                /// <summary>
                /// A decimal span from `Begin` to `End` with a risk value. It is not sealed because
                /// `FrequencySetting` extends it, and it is also the element type of the `Voltage`
                /// and `VoltageOffset` arrays below.
                /// </summary>
                [DataContract]
                public class RiskRange
                {
                    [DataMember(Name = "begin")]
                    public decimal Begin { get; set; }
                    [DataMember(Name = "end")]
                    public decimal End { get; set; }
                    [DataMember(Name = "risk")]
                    public decimal Risk { get; set; }
                }

                /// <summary>
                /// Inherits `Begin`, `End` and `Risk` and adds per-range voltage settings and a
                /// voltage mode. The service contract lists this class as a known type, so an
                /// instance may also be serialized where `RiskRange` is the declared type.
                /// </summary>
                [DataContract]
                public sealed class FrequencySetting : RiskRange
                {
                    /// <summary>
                    /// This enum is a separate type from `Profile.CpuData.VoltageModes` even though
                    /// the members match, so values cross between the two only through the string
                    /// property or the boolean helpers.
                    /// </summary>
                    [DataContract]
                    public enum VoltageModes
                    {
                        [EnumMember]
                        Auto = 0,
                        [EnumMember]
                        Manual
                    }

                    /// <summary>
                    /// The C# name `Voltage` differs from the wire name "voltage_range"; renaming
                    /// the property leaves the wire format intact, but changing `Name` does not.
                    /// </summary>
                    [DataMember(Name = "voltage_range")]
                    public VoltageSetting Voltage { get; set; } = new VoltageSetting();
                    [DataMember(Name = "voltage_offset_range")]
                    public VoltageSetting VoltageOffset { get; set; } = new VoltageSetting();

                    private VoltageModes _voltageMode;

                    [DataMember(Name = "voltage_mode")]
                    public string VoltageMode
                    {
                        get => _voltageMode.ToString().ToLowerInvariant();
                        // Same parsing as `Profile.CpuData.VoltageMode`: case-insensitive, with
                        // null or unknown text falling back to `Auto` and the getter emitting the
                        // lowercased name.
                        set => _voltageMode = Enum.TryParse(value, true, out VoltageModes mode) ? mode : VoltageModes.Auto;
                    }

                    /// <summary>
                    /// One voltage span with its default value; a `FrequencySetting` holds one for
                    /// absolute voltage and one for voltage offset.
                    /// </summary>
                    [DataContract]
                    public sealed class VoltageSetting
                    {
                        [DataMember(Name = "begin")]
                        public decimal Begin { get; set; }
                        [DataMember(Name = "end")]
                        public decimal End { get; set; }
                        [DataMember(Name = "default")]
                        public decimal Default { get; set; }
                    }

                    /// <summary>
                    /// Computed and not serialized; both return false if a numeric string stored an
                    /// undefined enum value.
                    /// </summary>
                    public bool IsVoltageModeAuto => _voltageMode == VoltageModes.Auto;
                    public bool IsVoltageModeManual => _voltageMode == VoltageModes.Manual;
                }

                /// <summary>
                /// A single offset with its risk value rather than a span; this is the element type
                /// of `AutoOverclockingLevels`.
                /// </summary>
                [DataContract]
                public sealed class RiskLevel
                {
                    [DataMember(Name = "offset")]
                    public decimal Offset { get; set; }
                    [DataMember(Name = "risk")]
                    public decimal Risk { get; set; }
                }

                /// <summary>
                /// The same wire names "voltage_range" and "voltage_offset_range" hold
                /// `VoltageSetting` objects inside `FrequencySetting`, but arrays of `RiskRange` at
                /// this level.
                /// </summary>
                [DataMember(Name = "voltage_range")]
                public RiskRange[] Voltage { get; set; } = new RiskRange[0];
                [DataMember(Name = "voltage_offset_range")]
                public RiskRange[] VoltageOffset { get; set; } = new RiskRange[0];
                [DataMember(Name = "auto_overclocking_levels")]
                public RiskLevel[] AutoOverclockingLevels { get; set; } = new RiskLevel[0];
            }

            /// <summary>
            /// Tuning ranges and defaults for one GPU, with `DisplayName` carried alongside. Its
            /// values are integers throughout, matching `Profile.GpuData`.
            /// </summary>
            [DataContract]
            public sealed class Gpu
            {
                /// <summary>
                /// Integer counterpart of `OcSettings.Cpu.RiskRange` and a distinct type, so ranges
                /// of the two kinds cannot be mixed in one array.
                /// </summary>
                [DataContract]
                public sealed class RiskRange
                {
                    [DataMember(Name = "begin")]
                    public int Begin { get; set; }
                    [DataMember(Name = "end")]
                    public int End { get; set; }
                    [DataMember(Name = "risk")]
                    public int Risk { get; set; }
                }

                [DataMember(Name = "display_name")]
                public string DisplayName { get; set; } = String.Empty;
                [DataMember(Name = "gpu_clock_offset_default")]
                public int GpuClockOffsetDefault { get; set; }
                [DataMember(Name = "memory_clock_offset_default")]
                public int MemClockOffsetDefault { get; set; }
                [DataMember(Name = "power_limit_default")]
                public int PowerLimitDefault { get; set; }
                [DataMember(Name = "thermal_limit_default")]
                public int ThermalLimitDefault { get; set; }
                [DataMember(Name = "gpu_clock_offset_range")]
                public RiskRange[] GpuClockOffsetRange { get; set; } = new RiskRange[0];
                [DataMember(Name = "memory_clock_offset_range")]
                public RiskRange[] MemClockOffsetRange { get; set; } = new RiskRange[0];
                [DataMember(Name = "power_limit_range")]
                public RiskRange[] PowerLimitRange { get; set; } = new RiskRange[0];
                [DataMember(Name = "thermal_limit_range")]
                public RiskRange[] ThermalLimitRange { get; set; } = new RiskRange[0];
            }
        }

        /// <summary>
        /// Each operation returns either a `bool` alone or a `bool` paired with its payload in a
        /// value tuple. The two `ServiceKnownType` attributes let a `Profile` travel where
        /// `ProfileId` is declared and a `FrequencySetting` travel where `RiskRange` is declared.
        /// </summary>
        [ServiceContract]
        [ServiceKnownType(typeof(Profile))]
        [ServiceKnownType(typeof(OcSettings.Cpu.FrequencySetting))]
        public interface IOverclockingControl
        {
            #region Info
            [OperationContract]
            (bool, SystemInfo) GetSystemInfo();
            [OperationContract]
            (bool, OcSettings.Cpu) GetCpuConfig();
            [OperationContract]
            (bool, OcSettings.Gpu[]) GetGpuConfig();
            [OperationContract]
            (bool, SystemState) GetSystemState();
            /// <summary>
            /// Each `Clear*` operation takes no argument and is named after one `SystemState` flag;
            /// see that class for the flags that have no such operation.
            /// </summary>
            [OperationContract]
            bool ClearBiosResetState();
            [OperationContract]
            bool ClearFailsafeState();
            [OperationContract]
            bool ClearInvalidCustomProfileState();
            [OperationContract]
            bool ClearInvalidOcModeState();
            [OperationContract]
            bool ClearCpuChangedState();
            [OperationContract]
            bool ClearGpuChangedState();
            [OperationContract]
            bool ClearUndersizedPowerAdapterState();
            [OperationContract]
            bool Reboot();
            #endregion

            #region Profiles
            /// <summary>
            /// Returns the profile list alongside the flag; `DownloadProfiles` and
            /// `RefreshProfiles` below return only a `bool`, and `SystemState.Downloading` exposes
            /// download progress.
            /// </summary>
            [OperationContract]
            (bool, Profile[]) GetProfiles();
            [OperationContract]
            bool DownloadProfiles();
            [OperationContract]
            bool RefreshProfiles();
            /// <summary>
            /// Both operations take the full `Profile`, including `Id`; a profile built in code
            /// carries a fresh Guid unless `Id` is set to an existing value.
            /// </summary>
            [OperationContract]
            bool AddProfile(Profile profile);
            [OperationContract]
            bool UpdateProfile(Profile profile);
            /// <summary>
            /// Declared with the base type, so a plain `ProfileId` carrying only the id is enough.
            /// </summary>
            [OperationContract]
            bool RemoveProfile(ProfileId profile);
            /// <summary>
            /// Returns two booleans; the shown code gives no names for their meaning, so callers
            /// rely on the position in the tuple.
            /// </summary>
            [OperationContract]
            (bool, bool) ApplyProfile(ProfileId profile);
            #endregion

            #region Tests
            /// <summary>
            /// Takes only the CPU part of a profile, not a whole `Profile`.
            /// </summary>
            [OperationContract]
            bool CpuStressTest(Profile.CpuData data);
            /// <summary>
            /// Takes one GPU's settings plus an integer index, rather than the whole `Profile.Gpus`
            /// array.
            /// </summary>
            [OperationContract]
            bool GpuStressTest(Profile.GpuData data, int gpuIndex);
            /// <summary>
            /// Takes no argument, so it names neither a CPU nor a GPU test.
            /// </summary>
            [OperationContract]
            bool CancelStressTest();
            #endregion

            #region Monitoring
            /// <summary>
            /// Monitoring reads that return live status paired with a flag; GPU and disk readings
            /// come back as arrays, CPU and memory as single objects.
            /// </summary>
            [OperationContract]
            (bool, CpuStatus) GetCpuStatus();
            [OperationContract]
            (bool, GpuStatus[]) GetGpuStatus();
            [OperationContract]
            (bool, MemoryStatus) GetMemoryStatus();
            [OperationContract]
            (bool, DiskStatus[]) GetDiskStatus();
            #endregion
        }
    }
}
