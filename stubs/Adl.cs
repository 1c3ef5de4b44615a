// Stand-in for the AMD Display Library wrapper (AMDDisplayLibrary): only the members the program calls.
// Adapters come from the simulated machine's "gpus.adl" list; each entry gives its identity ("name", "deviceId" as
// "PCI_VEN_...&DEV_...&SUBSYS_...", "busNumber", "overdrive" version 7 or 8, "discrete") and its readings in plain units
// ("clock", "maxClock", "memoryClock" MHz, "voltage" mV, "temperature" °C, "utilization" %, "power" W, "fanRpm",
// "fanPercent", "fanRpmMin", "fanRpmMax"), which are handed out in the units the library uses.
using System.Linq;
using Newtonsoft.Json.Linq;
using Stubs;

namespace AMDDisplayLibrary
{
    public enum ADLResults { ADL_OK = 0, ADL_ERR = -1 }

    public enum ADLODNControlType { ADL_ODNCONTROL_TYPE_CURRENT = 0 }

    public enum ADLAsicFamilyType { Undefined = 0, Discrete = 1, Integrated = 2 }

    [System.Flags]
    public enum ODNFlags { ODNCAPABILITIES_SUPPORTS_FAN_SPEED_READ = 1, ODNCAPABILITIES_SUPPORTS_FAN_RPM_READ = 2 }

    [System.Flags]
    public enum ADLOD8EncodedParameterSupportFlags { OD8_FAN_SPEED = 1 }

    public enum ADLOD8SettingId { OD8_GFXCLK_FMAX = 1, OD8_FAN_MIN_SPEED = 2 }

    public enum ADLSensorType
    {
        PMLOG_CLK_GFXCLK = 1, PMLOG_CLK_MEMCLK, PMLOG_GFX_VOLTAGE, PMLOG_TEMPERATURE_EDGE, PMLOG_INFO_ACTIVITY_GFX,
        PMLOG_ASIC_POWER, PMLOG_FAN_PERCENTAGE, PMLOG_FAN_RPM
    }

    public struct AdapterInfo
    {
        public bool exist;
        public int vendorId;
        public int busNumber;
        public int adapterIndex;
        public string deviceId;
        public string adapterName;
    }

    public struct ADLODNParameterRange { public int min; public int max; public int step; }

    public struct ADLODNCapabilitiesX2
    {
        public ADLODNParameterRange engineClockRange;
        public ADLODNParameterRange vddcRange;
        public ADLODNParameterRange fanSpeed;
        public ODNFlags flag;
    }

    public struct ADLODNPerformanceLevelX2 { public int clock; }

    public struct ADLODNPerformanceLevelsX2 { public ADLODNPerformanceLevelX2[] levels; }

    public struct ADLODNPerformanceStatus { public int coreClock; public int memoryClock; public int vddc; public int gpuActivityPercent; }

    public struct ADLODNFanControl { public int currentFanSpeed; }

    public struct ADLOD8SingleInitSetting { public ADLOD8SettingId id; public int minValue; public int maxValue; }

    public struct ADLOD8InitSetting
    {
        public ADLOD8EncodedParameterSupportFlags overdrive8Capabilities;
        public ADLOD8SingleInitSetting[] od8SettingTable;
    }

    public struct ADLOD8CurrentSettingItem { public ADLOD8SettingId id; public int currentValue; }

    public struct ADLOD8CurrentSetting { public ADLOD8CurrentSettingItem[] od8SettingTable; }

    public struct ADLSingleSensorData { public ADLSensorType type; public bool supported; public int value; }

    public struct ADLPMLogDataOutput { public ADLSingleSensorData[] sensors; }

    public class Library
    {
        private static JArray Adapters => SimulatedMachine.Get("gpus.adl") as JArray;

        private static JToken Adapter(int adapterIndex) => Adapters?.ElementAtOrDefault(adapterIndex);

        private static int Value(JToken adapter, string name) => adapter?[name] == null ? 0 : (int)SimulatedMachine.Number(adapter[name]);

        public bool Initialize() => Adapters != null;

        public ADLResults Adapter_AdapterInfo_Get(out AdapterInfo[] info)
        {
            info = Adapters.Select((a, i) => new AdapterInfo
            {
                exist = true,
                vendorId = 1002,
                busNumber = Value(a, "busNumber"),
                adapterIndex = i,
                deviceId = (string)a["deviceId"],
                adapterName = (string)a["name"]
            }).ToArray();
            return ADLResults.ADL_OK;
        }

        public ADLResults Overdrive_Caps(int adapterIndex, out int supported, out int enabled, out int version)
        {
            supported = enabled = 1;
            version = Value(Adapter(adapterIndex), "overdrive");
            return ADLResults.ADL_OK;
        }

        public ADLResults Adapter_ASICFamilyType_Get(int adapterIndex, out ADLAsicFamilyType asicTypes, out int valids)
        {
            asicTypes = (bool?)Adapter(adapterIndex)?["discrete"] == true ? ADLAsicFamilyType.Discrete : ADLAsicFamilyType.Integrated;
            valids = 3;
            return ADLResults.ADL_OK;
        }

        public ADLResults OverdriveN_CapabilitiesX2_Get(int adapterIndex, out ADLODNCapabilitiesX2 caps)
        {
            var a = Adapter(adapterIndex);
            caps = new ADLODNCapabilitiesX2
            {
                engineClockRange = new ADLODNParameterRange { step = 100 },
                vddcRange = new ADLODNParameterRange { step = 5 },
                fanSpeed = new ADLODNParameterRange { min = Value(a, "fanRpmMin"), max = Value(a, "fanRpmMax") },
                flag = ODNFlags.ODNCAPABILITIES_SUPPORTS_FAN_RPM_READ
            };
            return ADLResults.ADL_OK;
        }

        public ADLResults OverdriveN_SystemClocksX2_Get(int adapterIndex, ADLODNControlType type, out ADLODNPerformanceLevelsX2 levels)
        {
            levels = new ADLODNPerformanceLevelsX2 { levels = new[] { new ADLODNPerformanceLevelX2 { clock = Value(Adapter(adapterIndex), "maxClock") * 100 } } };
            return ADLResults.ADL_OK;
        }

        public ADLResults OverdriveN_PerformanceStatus_Get(int adapterIndex, out ADLODNPerformanceStatus status)
        {
            var a = Adapter(adapterIndex);
            status = new ADLODNPerformanceStatus
            {
                coreClock = Value(a, "clock") * 100,
                memoryClock = Value(a, "memoryClock") * 100,
                vddc = Value(a, "voltage"),
                gpuActivityPercent = Value(a, "utilization")
            };
            return ADLResults.ADL_OK;
        }

        public ADLResults OverdriveN_Temperature_Get(int adapterIndex, int temperatureType, out int temperature)
        {
            temperature = Value(Adapter(adapterIndex), "temperature") * 1000;
            return ADLResults.ADL_OK;
        }

        public ADLResults Overdrive6_CurrentPower_Get(int adapterIndex, int powerType, out int power)
        {
            power = Value(Adapter(adapterIndex), "power") << 8;
            return ADLResults.ADL_OK;
        }

        public ADLResults OverdriveN_FanControl_Get(int adapterIndex, out ADLODNFanControl fan)
        {
            fan = new ADLODNFanControl { currentFanSpeed = Value(Adapter(adapterIndex), "fanRpm") };
            return ADLResults.ADL_OK;
        }

        public ADLResults Overdrive8_Init_Setting_Get(int adapterIndex, out ADLOD8InitSetting setting)
        {
            var a = Adapter(adapterIndex);
            setting = new ADLOD8InitSetting
            {
                overdrive8Capabilities = ADLOD8EncodedParameterSupportFlags.OD8_FAN_SPEED,
                od8SettingTable = new[] { new ADLOD8SingleInitSetting { id = ADLOD8SettingId.OD8_FAN_MIN_SPEED, minValue = Value(a, "fanRpmMin"), maxValue = Value(a, "fanRpmMax") } }
            };
            return ADLResults.ADL_OK;
        }

        public ADLResults Overdrive8_Current_Setting_Get(int adapterIndex, out ADLOD8CurrentSetting setting)
        {
            setting = new ADLOD8CurrentSetting { od8SettingTable = new[] { new ADLOD8CurrentSettingItem { id = ADLOD8SettingId.OD8_GFXCLK_FMAX, currentValue = Value(Adapter(adapterIndex), "maxClock") } } };
            return ADLResults.ADL_OK;
        }

        public ADLResults New_QueryPMLogData_Get(int adapterIndex, out ADLPMLogDataOutput data)
        {
            var a = Adapter(adapterIndex);
            ADLSingleSensorData Sensor(ADLSensorType type, string name) => new ADLSingleSensorData { type = type, supported = a?[name] != null, value = Value(a, name) };
            data = new ADLPMLogDataOutput
            {
                sensors = new[]
                {
                    Sensor(ADLSensorType.PMLOG_CLK_GFXCLK, "clock"), Sensor(ADLSensorType.PMLOG_CLK_MEMCLK, "memoryClock"),
                    Sensor(ADLSensorType.PMLOG_GFX_VOLTAGE, "voltage"), Sensor(ADLSensorType.PMLOG_TEMPERATURE_EDGE, "temperature"),
                    Sensor(ADLSensorType.PMLOG_INFO_ACTIVITY_GFX, "utilization"), Sensor(ADLSensorType.PMLOG_ASIC_POWER, "power"),
                    Sensor(ADLSensorType.PMLOG_FAN_PERCENTAGE, "fanPercent"), Sensor(ADLSensorType.PMLOG_FAN_RPM, "fanRpm")
                }
            };
            return ADLResults.ADL_OK;
        }
    }
}
