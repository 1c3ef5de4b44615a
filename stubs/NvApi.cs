// Stand-in for the NvAPI wrapper's library class and the status and enums that the service's NvAPI/NvAPI.cs lacks: only the members
// the program calls. It needs NvAPI.cs's structs, so it is compiled beside them into the service (not into Stubs).
// GPUs come from the simulated machine's "gpus.nvidia" list; each entry gives its identity ("name", "pciId" as
// device << 16 | vendor, "subSystemId", "busNumber", "coreCount", "external", "integrated"), whether its clocks,
// power and thermal limits are adjustable ("overclocking"), and its readings in plain units ("clock", "maxClock",
// "memoryClock" MHz, "voltage" mV, "temperature" °C, "utilization" %, "power" % of the default limit, "fanRpm",
// "fanPercent", "fanRpmMin", "fanRpmMax"). Settings written are logged.
using System.Linq;
using Newtonsoft.Json.Linq;
using Stubs;

namespace NvAPI
{
    public enum NvAPIStatus { OK = 0, Error = -1, NvidiaDeviceNotFound = -3 }

    public enum NvGpuPerfPStateId { P0 = 0 }

    public enum NvThermalController { Unknown = -1 }

    public enum NvThermalTarget { None = 0, GpuDefault = 1 }

    public class Library
    {
        private static JArray Gpus => SimulatedMachine.Get("gpus.nvidia") as JArray;

        private static JToken Gpu(int index) => Gpus?.ElementAtOrDefault(index);

        private static uint Value(JToken gpu, string name) => gpu?[name] == null ? 0 : (uint)SimulatedMachine.Number(gpu[name]);

        private static bool Flag(int index, string name) => (bool?)Gpu(index)?[name] == true;

        private static NvAPIStatus Answer(int index) => Gpu(index) != null ? NvAPIStatus.OK : NvAPIStatus.NvidiaDeviceNotFound;

        public bool Initialize() => Gpus != null;

        public int GetPhysicalGpuCount() => Gpus?.Count ?? 0;

        public NvAPIStatus GPU_GetGPUInfo(int index, out NvGpuInfo info)
        {
            info = new NvGpuInfo { externalGpu = Flag(index, "external") };
            return Answer(index);
        }

        public NvAPIStatus GPU_GetGPUType(int index, out NvGpuType type)
        {
            type = Flag(index, "integrated") ? NvGpuType.IGpu : NvGpuType.DGpu;
            return Answer(index);
        }

        public NvAPIStatus GPU_GetFullName(int index, out string name)
        {
            name = (string)Gpu(index)?["name"];
            return Answer(index);
        }

        public NvAPIStatus GPU_GetPCIIdentifiers(int index, out uint deviceId, out uint subSystemId, out uint revisionId, out uint extDeviceId)
        {
            deviceId = extDeviceId = Value(Gpu(index), "pciId");
            subSystemId = Value(Gpu(index), "subSystemId");
            revisionId = 0xA1;
            return Answer(index);
        }

        public NvAPIStatus GPU_GetBusId(int index, out uint busId)
        {
            busId = Value(Gpu(index), "busNumber");
            return Answer(index);
        }

        public NvAPIStatus GPU_GetGpuCoreCount(int index, out uint count)
        {
            count = Value(Gpu(index), "coreCount");
            return Answer(index);
        }

        public NvAPIStatus GPU_GetPstates20(int index, out NvGpuPerfPStates20Info info)
        {
            var editable = Flag(index, "overclocking");
            NvGpuPState20ClockEntry Clock(NvGpuPublicClockId id, int range) => new NvGpuPState20ClockEntry
            {
                domainId = id,
                typeId = NvGpuPerfPState20ClockTypeId.Range,
                editable = editable,
                freqDelta_kHz = new NvGpuPerfPStates20ParamDelta { valueRange = new NvGpuPerfPStates20ParamDelta.Range { min = editable ? -range : 0, max = editable ? range : 0 } }
            };
            info = new NvGpuPerfPStates20Info
            {
                editable = editable,
                pstates = new[] { new NvGpuPerfPStates20Info.PState { pstateId = NvGpuPerfPStateId.P0, editable = editable, clocks = new[] { Clock(NvGpuPublicClockId.Graphics, 200000), Clock(NvGpuPublicClockId.Memory, 500000) } } }
            };
            return Answer(index);
        }

        public NvAPIStatus GPU_SetPstates20(int index, NvGpuPerfPStates20Info info)
        {
            SimulatedMachine.Log($"NVAPI {index} SetPstates20 {string.Join(" ", info.pstates.SelectMany(p => p.clocks).Select(c => $"{c.domainId}={c.freqDelta_kHz.value}kHz"))}");
            return Answer(index);
        }

        public NvAPIStatus GPU_ClientPowerPoliciesGetInfo(int index, out NvGpuClientPowerPoliciesInfo info)
        {
            var editable = Flag(index, "overclocking");
            info = new NvGpuClientPowerPoliciesInfo
            {
                supported = editable,
                policies = new[]
                {
                    new NvGpuClientPowerPoliciesPolicyInfo
                    {
                        policyId = NvGpuClientPowerPoliciesPolicyId.TotalGpuPower,
                        channelId = NvGpuClientPowerTopologyChannelId.TotalGpuPower,
                        powerLimitMin = new NvGpuClientPowerReading { mp = editable ? 50000u : 100000u },
                        powerLimitDefault = new NvGpuClientPowerReading { mp = 100000 },
                        powerLimitMax = new NvGpuClientPowerReading { mp = editable ? 115000u : 100000u }
                    }
                }
            };
            return Answer(index);
        }

        public NvAPIStatus GPU_ClientPowerPoliciesSetStatus(int index, NvGpuClientPowerPoliciesStatus status)
        {
            SimulatedMachine.Log($"NVAPI {index} SetPowerLimit {string.Join(" ", status.policies.Select(p => $"{p.policyId}={p.powerLimit.mp}mp"))}");
            return Answer(index);
        }

        public NvAPIStatus GPU_ClientPowerTopologyGetStatus(int index, out NvGpuClientPowerTopologyStatus status)
        {
            status = new NvGpuClientPowerTopologyStatus
            {
                channels = new[] { new NvGpuClientPowerTopologyChannelStatus { channelId = NvGpuClientPowerTopologyChannelId.TotalGpuPower, power = new NvGpuClientPowerReading { mp = Value(Gpu(index), "power") * 1000 } } }
            };
            return Answer(index);
        }

        public NvAPIStatus GPU_ClientThermalPoliciesGetInfo(int index, out NvGpuClientThermalPoliciesInfo info)
        {
            var editable = Flag(index, "overclocking");
            info = new NvGpuClientThermalPoliciesInfo
            {
                supported = editable,
                policies = new[]
                {
                    new NvGpuClientThermalPoliciesPolicyInfo
                    {
                        policyId = NvGpuClientThermalPoliciesPolicyId.Gps,
                        channelId = NvGpuClientThermalReadingId.GpuAvg,
                        thermalLimitMin = (editable ? 65 : 87) << 8,
                        thermalLimitDefault = 87 << 8,
                        thermalLimitMax = (editable ? 90 : 87) << 8
                    }
                }
            };
            return Answer(index);
        }

        public NvAPIStatus GPU_ClientThermalPoliciesGetStatus(int index, out NvGpuClientThermalPoliciesStatus status)
        {
            status = new NvGpuClientThermalPoliciesStatus { policies = new[] { new NvGpuClientThermalPoliciesPolicyStatus { policyId = NvGpuClientThermalPoliciesPolicyId.Gps, thermalLimit = 87 << 8 } } };
            return Answer(index);
        }

        public NvAPIStatus GPU_ClientThermalPoliciesSetStatus(int index, NvGpuClientThermalPoliciesStatus status)
        {
            SimulatedMachine.Log($"NVAPI {index} SetThermalLimit {string.Join(" ", status.policies.Select(p => $"{p.policyId}={p.thermalLimit >> 8}C"))}");
            return Answer(index);
        }

        public NvAPIStatus GPU_ClientFanCoolersGetInfo(int index, out NvGpuClientFanCoolersInfo info)
        {
            var gpu = Gpu(index);
            info = new NvGpuClientFanCoolersInfo
            {
                supported = true,
                coolers = new[] { new NvGpuClientFanCoolersCoolerInfo { coolerId = NvGpuClientFanCoolersCoolerId.Gpu0, tachometerSupported = true, rpmMin = Value(gpu, "fanRpmMin"), rpmMax = Value(gpu, "fanRpmMax") } }
            };
            return Answer(index);
        }

        public NvAPIStatus GPU_ClientFanCoolersGetStatus(int index, out NvGpuClientFanCoolersStatus status)
        {
            var gpu = Gpu(index);
            status = new NvGpuClientFanCoolersStatus
            {
                coolers = new[] { new NvGpuClientFanCoolersCoolerStatus { coolerId = NvGpuClientFanCoolersCoolerId.Gpu0, rpmCurrent = Value(gpu, "fanRpm"), levelMin = 0, levelMax = 100, levelTarget = Value(gpu, "fanPercent") } }
            };
            return Answer(index);
        }

        public NvAPIStatus GPU_GetAllClockFrequencies(int index, NvGpuClockFrequenciesClockType type, out NvGpuClockFrequencies clocks)
        {
            var gpu = Gpu(index);
            NvGpuClockFrequencies.Domain Domain(NvGpuPublicClockId id, string name) => new NvGpuClockFrequencies.Domain { clockId = id, frequency = Value(gpu, name) * 1000 };
            clocks = new NvGpuClockFrequencies
            {
                clockType = type,
                domain = new[] { Domain(NvGpuPublicClockId.Graphics, type == NvGpuClockFrequenciesClockType.CurrentFrequency ? "clock" : "maxClock"), Domain(NvGpuPublicClockId.Memory, "memoryClock") }
            };
            return Answer(index);
        }

        public NvAPIStatus GPU_ClientVoltRailsGetStatus(int index, out NvGpuClientVoltRailsStatus status)
        {
            status = new NvGpuClientVoltRailsStatus { rails = new[] { new NvGpuClientVoltRailsStatus.Rail { railId = NvGpuClientVoltDomainId.Core, currVoltuV = Value(Gpu(index), "voltage") * 1000 } } };
            return Answer(index);
        }

        public NvAPIStatus GPU_GetThermalSettings(int index, out NvGpuThermalSettings settings)
        {
            settings = new NvGpuThermalSettings { sensor = new[] { new NvGpuThermalSettings.Sensor { target = NvThermalTarget.GpuDefault, currentTemp = (int)Value(Gpu(index), "temperature"), defaultMaxTemp = 87 } } };
            return Answer(index);
        }

        public NvAPIStatus GPU_GetDynamicPstatesInfoEx(int index, out NvGpuDynamicPstatesInfoEx info)
        {
            info = new NvGpuDynamicPstatesInfoEx { flags = 1, utilization = new[] { new NvGpuDynamicPstatesInfoEx.Utilization { domainId = NvGpuUtilizationDomainId.Gpu, percentage = Value(Gpu(index), "utilization") } } };
            return Answer(index);
        }
    }
}
