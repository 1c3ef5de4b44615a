/*
 * Declares plain value types and int-backed enums describing GPU chipset, cooler, power, thermal,
 * voltage, clock, utilization and performance-state data, with no methods or layout attributes.
 * Variable-length parts are held as managed arrays and strings rather than fixed buffers, so a
 * default instance leaves them null. Copying one of these structs copies only the array
 * references, so both copies share and change the same elements. Info and status structs for a
 * feature use the same id and class enums, so entries from both can be paired by id.
 */
using System;

namespace NvAPI
{
    /// <summary>
    /// The four string fields are null in a default instance until assigned, so code that reads
    /// names must handle null.
    /// </summary>
    public struct NvChipsetInfo
    {
        public uint vendorId;
        public uint deviceId;
        public string vendorName;
        public string chipsetName;
        public uint subSysVendorId;
        public uint subSysDeviceId;
        public string subSysVendorName;
        public uint hostBridgeVendorId;
        public uint hostBridgeDeviceId;
        public uint hostBridgeSubSysVendorId;
        public uint hostBridgeSubSysDeviceId;
    }

    /// <summary>
    /// Zero is None, so a cooler entry left at its default reports no cooler rather than Gpu0.
    /// </summary>
    public enum NvGpuClientFanCoolersCoolerId
        : int
    {
        None = 0,
        Gpu0 = 1,
        Gpu1 = 2
    }

    public struct NvGpuClientFanCoolersCoolerInfo
    {
        public NvGpuClientFanCoolersCoolerId coolerId;
        public bool tachometerSupported;
        public uint rpmMin;
        public uint rpmMax;
    }

    public struct NvGpuClientFanCoolersCoolerStatus
    {
        public NvGpuClientFanCoolersCoolerId coolerId;
        public uint rpmCurrent;
        /// <summary>
        /// The level and rpm fields are independent uints: nothing here keeps levelMin &lt;=
        /// levelTarget &lt;= levelMax, or rpmCurrent within the info struct's rpmMin..rpmMax.
        /// </summary>
        public uint levelMin;
        public uint levelMax;
        public uint levelTarget;
    }

    /// <summary>
    /// A default instance has supported false and coolers null, so callers must check both before
    /// indexing the array.
    /// </summary>
    public struct NvGpuClientFanCoolersInfo
    {
        public bool supported;
        public NvGpuClientFanCoolersCoolerInfo[] coolers;
    }

    public struct NvGpuClientFanCoolersStatus
    {
        public NvGpuClientFanCoolersCoolerStatus[] coolers;
    }

    public struct NvGpuClientPowerPoliciesInfo
    {
        public bool supported;
        public NvGpuClientPowerPoliciesPolicyInfo[] policies;
    }

    public enum NvGpuClientPowerPoliciesPolicyClass
        : int
    {
        Base = 0,
        Pff = 1
    }

    public enum NvGpuClientPowerPoliciesPolicyId
        : int
    {
        TotalGpuPower = 0
    }

    /// <summary>
    /// The three limits are separate readings with no ordering enforced between min, default and
    /// max.
    /// </summary>
    public struct NvGpuClientPowerPoliciesPolicyInfo
    {
        public NvGpuClientPowerPoliciesPolicyId policyId;
        public NvGpuClientPowerPoliciesPolicyClass policyClass;
        public NvGpuClientPowerTopologyChannelId channelId;
        public NvGpuClientPowerReading powerLimitMin;
        public NvGpuClientPowerReading powerLimitDefault;
        public NvGpuClientPowerReading powerLimitMax;
    }

    public struct NvGpuClientPowerPoliciesPolicyStatus
    {
        public NvGpuClientPowerPoliciesPolicyId policyId;
        public NvGpuClientPowerPoliciesPolicyClass policyClass;
        public NvGpuClientPowerReading powerLimit;
    }

    public struct NvGpuClientPowerPoliciesStatus
    {
        public NvGpuClientPowerPoliciesPolicyStatus[] policies;
    }

    /// <summary>
    /// The flag and the two counters are independent fields, and nothing in the struct ties
    /// milliWattValid to whether mW holds a value.
    /// </summary>
    public struct NvGpuClientPowerReading
    {
        public bool milliWattValid;
        public uint mp;
        public uint mW;
    }

    public enum NvGpuClientPowerTopologyChannelId
        : int
    {
        TotalGpuPower = 0,
        NormalizedTotalPower = 1
    }

    public struct NvGpuClientPowerTopologyChannelStatus
    {
        public NvGpuClientPowerTopologyChannelId channelId;
        public NvGpuClientPowerReading power;
    }

    public struct NvGpuClientPowerTopologyStatus
    {
        public NvGpuClientPowerTopologyChannelStatus[] channels;
    }

    public struct NvGpuClientThermalPoliciesInfo
    {
        public bool supported;
        public NvGpuClientThermalPoliciesPolicyInfo[] policies;
    }

    public enum NvGpuClientThermalPoliciesPolicyClass
        : int
    {
        Base = 0,
        Pff = 1
    }

    public enum NvGpuClientThermalPoliciesPolicyId
        : int
    {
        Gps = 0,
        Acoustic = 1
    }

    public struct NvGpuClientThermalPoliciesPolicyInfo
    {
        public NvGpuClientThermalPoliciesPolicyId policyId;
        public NvGpuClientThermalPoliciesPolicyClass policyClass;
        public NvGpuClientThermalReadingId channelId;
        /// <summary>
        /// Thermal limits are signed ints, unlike the uint power readings, so negative values can
        /// be stored; min &lt;= default &lt;= max is not enforced.
        /// </summary>
        public int thermalLimitMin;
        public int thermalLimitDefault;
        public int thermalLimitMax;
        public bool acousticPreferenceAvailable;
    }

    public struct NvGpuClientThermalPoliciesPolicyStatus
    {
        public NvGpuClientThermalPoliciesPolicyId policyId;
        public NvGpuClientThermalPoliciesPolicyClass policyClass;
        public int thermalLimit;
        public bool preferAcoustics;
    }

    public struct NvGpuClientThermalPoliciesStatus
    {
        public NvGpuClientThermalPoliciesPolicyStatus[] policies;
    }

    public enum NvGpuClientThermalReadingId
        : int
    {
        GpuAvg = 0,
        GpuMax = 1,
        Board = 2,
        Memory = 3,
        PowerSupply = 4
    }

    public enum NvGpuClientVoltDomainId
        : int
    {
        Core = 0,
        /// <summary>
        /// MaxEntries is itself a member whose value 1 equals the count of entries before it (Core
        /// only), so a switch over this enum can receive it as a value.
        /// </summary>
        MaxEntries = 1
    }

    public struct NvGpuClientVoltRailsStatus
    {
        public NvGpuClientVoltRailsStatus.Rail[] rails;

        public struct Rail
        {
            public NvGpuClientVoltDomainId railId;
            public uint currVoltuV;
        }
    }

    public struct NvGpuClockFrequencies
    {
        public NvGpuClockFrequenciesClockType clockType;
        public NvGpuClockFrequencies.Domain[] domain;

        public struct Domain
        {
            public NvGpuPublicClockId clockId;
            public uint frequency;
        }
    }

    public enum NvGpuClockFrequenciesClockType
        : int
    {
        CurrentFrequency = 0,
        BaseClock = 1,
        BoostClock = 2,
        /// <summary>
        /// ClockTypeNum is 3, the count of the three members 0 to 2 before it, so a loop from 0
        /// while less than ClockTypeNum visits each real clock type once; it is still a valid enum
        /// value itself.
        /// </summary>
        ClockTypeNum = 3
    }

    public struct NvGpuDynamicPstatesInfoEx
    {
        public uint flags;
        public NvGpuDynamicPstatesInfoEx.Utilization[] utilization;

        public struct Utilization
        {
            public NvGpuUtilizationDomainId domainId;
            public uint percentage;
        }
    }

    public struct NvGpuInfo
    {
        public bool externalGpu;
        public ulong pdi;
        public uint rayTracingCores;
        public uint tensorCores;
    }

    public struct NvGpuPState20BaseVoltageEntry
    {
        public NvGpuPerfVoltageInfoDomainId domainId;
        public bool editable;
        public uint volt_uV;
        public NvGpuPerfPStates20ParamDelta voltDelta_uV;
    }

    public struct NvGpuPState20ClockEntry
    {
        public NvGpuPublicClockId domainId;
        public NvGpuPerfPState20ClockTypeId typeId;
        public bool editable;
        public NvGpuPerfPStates20ParamDelta freqDelta_kHz;
        /// <summary>
        /// For a default entry, domainId reads as Graphics and typeId as Single, because both enums
        /// map those names to zero.
        /// </summary>
        public NvGpuPState20ClockEntry.Data data;

        /// <summary>
        /// Both the single and the range variant are stored side by side rather than overlapped, so
        /// setting one leaves the other at its old value, and typeId is not checked against either.
        /// </summary>
        public struct Data
        {
            public NvGpuPState20ClockEntry.Data.Single single;
            public NvGpuPState20ClockEntry.Data.Range range;

            public struct Range
            {
                public uint minFreq_kHz;
                public uint maxFreq_kHz;
                public NvGpuPerfVoltageInfoDomainId domainId;
                public uint minVoltage_uV;
                public uint maxVoltage_uV;
            }

            public struct Single
            {
                public uint freq_kHz;
            }
        }
    }

    public enum NvGpuPerfPState20ClockTypeId
        : int
    {
        Single = 0,
        Range = 1
    }

    public struct NvGpuPerfPStates20Info
    {
        public bool editable;
        public NvGpuPerfPStates20Info.PState[] pstates;
        public NvGpuPerfPStates20Info.OV ov;

        public struct OV
        {
            public NvGpuPState20BaseVoltageEntry[] voltages;
        }

        public struct PState
        {
            public NvGpuPerfPStateId pstateId;
            public bool editable;
            public NvGpuPState20ClockEntry[] clocks;
            public NvGpuPState20BaseVoltageEntry[] baseVoltages;
        }
    }

    public struct NvGpuPerfPStates20ParamDelta
    {
        /// <summary>
        /// Nothing clamps value into valueRange; for example value 50 with min -100 and max 40 is
        /// stored as is.
        /// </summary>
        public int value;
        public NvGpuPerfPStates20ParamDelta.Range valueRange;

        public struct Range
        {
            public int min;
            public int max;
        }
    }

    public enum NvGpuPerfVoltageInfoDomainId
        : int
    {
        Core = 0,
        /// <summary>
        /// Undefined is 16, not zero, so a zero-initialized domainId reads as Core rather than
        /// Undefined.
        /// </summary>
        Undefined = 16
    }

    /// <summary>
    /// The values 0, 4, 7, 8 and 32 are sparse, so they cannot be used directly as array indexes: a
    /// five-element array indexed by (int)Processor, which is 7, throws.
    /// </summary>
    public enum NvGpuPublicClockId
        : int
    {
        Graphics = 0,
        Memory = 4,
        Processor = 7,
        Video = 8,
        Undefined = 32
    }

    public struct NvGpuThermalSettings
    {
        public NvGpuThermalSettings.Sensor[] sensor;

        public struct Sensor
        {
            public NvThermalController controller;
            public int defaultMinTemp;
            public int defaultMaxTemp;
            public int currentTemp;
            public NvThermalTarget target;
        }
    }

    /// <summary>
    /// Zero is GpuUnknown, so an unset type reads as unknown rather than as an integrated or
    /// discrete GPU.
    /// </summary>
    public enum NvGpuType
        : int
    {
        GpuUnknown = 0,
        IGpu = 1,
        DGpu = 2
    }

    public enum NvGpuUtilizationDomainId
        : int
    {
        /// <summary>
        /// With no other zero member, a default utilization entry reads as the Gpu domain.
        /// </summary>
        Gpu = 0,
        FrameBuffer = 1,
        Video = 2,
        Bus = 3
    }

    public struct NvGpuVoltageDomainsStatus
    {
        public NvGpuVoltageDomainsStatus.Domain[] domains;

        /// <summary>
        /// This domain uses NvGpuPerfVoltageInfoDomainId while the rail status above uses
        /// NvGpuClientVoltDomainId; both name Core as zero but are distinct types, so moving an id
        /// between them needs an explicit cast.
        /// </summary>
        public struct Domain
        {
            public NvGpuPerfVoltageInfoDomainId domainId;
            public uint voltageuV;
        }
    }
}
