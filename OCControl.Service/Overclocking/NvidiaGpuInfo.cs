using System.Linq;
using System.Threading;

using NvAPI;

namespace OCControl.Services.Overclocking
{
    internal sealed class NvidiaGpuInfo : GpuInfo
    {
        private readonly Library _lib;
        private readonly int _physicalGpuIndex;
        private readonly (int min, int max) _gpuOffset, _memOffset;
        private readonly (int def, int min, int max) _powerLimit, _thermalLimit;
        private readonly ((int min, int max) rpm, (int min, int max) percent) _fanSpeed;

        public NvidiaGpuInfo(Library lib, int physicalGpuIndex)
        {
            _lib = lib;
            _physicalGpuIndex = physicalGpuIndex;
            lib.GPU_ClientPowerTopologyGetStatus(physicalGpuIndex, out var topology);
            
            for (var i = 0; i < 30; ++i)
            {
                if (lib.GPU_GetFullName(physicalGpuIndex, out var gpuName) == NvAPIStatus.OK)
                {
                    Name = gpuName;
                    break;
                }
                Thread.Sleep(100);
            }
            
            Manufacturer = "NVIDIA";
            if (lib.GPU_GetPCIIdentifiers(physicalGpuIndex, out var deviceId, out var subSystemId, out var _, out var _) == NvAPIStatus.OK)
            {
                var devA = deviceId & 0xFFFF;
                var devB = deviceId >> 16 & 0xFFFF;
                var subA = subSystemId & 0xFFFF;
                var subB = subSystemId >> 16 & 0xFFFF;
                DeviceId = $"{devA:X4} {devB:X4} - {subA:X4} {subB:X4}";
            }
            
            if (lib.GPU_GetBusId(physicalGpuIndex, out var busNumber) == NvAPIStatus.OK)
            {
                BusNumber = (int)busNumber;
            }
            
            PowerUnit = "%";
            if (lib.GPU_GetGpuCoreCount(physicalGpuIndex, out var coreCount) == NvAPIStatus.OK)
            {
                CoreCount = (int)coreCount;
            }
            
            if (lib.GPU_GetPstates20(physicalGpuIndex, out var pstates) == NvAPIStatus.OK)
            {
                var pState = pstates.pstates.FirstOrDefault(p => p.pstateId == NvGpuPerfPStateId.P0);
                var core = pState.clocks.FirstOrDefault(c => c.domainId == NvGpuPublicClockId.Graphics && c.typeId == NvGpuPerfPState20ClockTypeId.Range);
                _gpuOffset.min = core.freqDelta_kHz.valueRange.min / 1000;
                _gpuOffset.max = core.freqDelta_kHz.valueRange.max / 1000;
                var mem = pState.clocks.FirstOrDefault(c => c.domainId == NvGpuPublicClockId.Memory && c.typeId == NvGpuPerfPState20ClockTypeId.Range);
                _memOffset.min = mem.freqDelta_kHz.valueRange.min / 1000;
                _memOffset.max = mem.freqDelta_kHz.valueRange.max / 1000;
                IsOverclockable |= core.editable || mem.editable;
            }
            
            if (lib.GPU_ClientPowerPoliciesGetInfo(physicalGpuIndex, out var powerInfo) == NvAPIStatus.OK)
            {
                var power = powerInfo.policies.FirstOrDefault(p => p.policyId == NvGpuClientPowerPoliciesPolicyId.TotalGpuPower && p.channelId == NvGpuClientPowerTopologyChannelId.TotalGpuPower);
                _powerLimit.def = (int)power.powerLimitDefault.mp / 1000;
                _powerLimit.min = (int)power.powerLimitMin.mp / 1000;
                _powerLimit.max = (int)power.powerLimitMax.mp / 1000;
                IsOverclockable |= powerInfo.supported;
            }
            
            if (lib.GPU_ClientThermalPoliciesGetInfo(physicalGpuIndex, out var thermalInfo) == NvAPIStatus.OK && lib.GPU_ClientThermalPoliciesGetStatus(physicalGpuIndex, out var thermalStatus) == NvAPIStatus.OK)
            {
                var gpu = thermalInfo.policies.FirstOrDefault(p => p.policyId == thermalStatus.policies[0].policyId && p.channelId == NvGpuClientThermalReadingId.GpuAvg);
                _thermalLimit.def = gpu.thermalLimitDefault >> 8;
                _thermalLimit.min = gpu.thermalLimitMin >> 8;
                _thermalLimit.max = gpu.thermalLimitMax >> 8;
                IsOverclockable |= thermalInfo.supported;
            }
            
            if (lib.GPU_ClientFanCoolersGetInfo(physicalGpuIndex, out var fanInfo) == NvAPIStatus.OK && fanInfo.supported)
            {
                var fan = fanInfo.coolers.FirstOrDefault(c => c.coolerId == NvGpuClientFanCoolersCoolerId.Gpu0);
                if (fan.tachometerSupported)
                {
                    _fanSpeed.rpm.min = (int)fan.rpmMin;
                    _fanSpeed.rpm.max = (int)fan.rpmMax;
                }
            }
            
            if (lib.GPU_ClientFanCoolersGetStatus(physicalGpuIndex, out var fanStatus) == NvAPIStatus.OK)
            {
                var fan = fanStatus.coolers.FirstOrDefault(c => c.coolerId == NvGpuClientFanCoolersCoolerId.Gpu0);
                _fanSpeed.percent.min = (int)fan.levelMin;
                _fanSpeed.percent.max = (int)fan.levelMax;
            }
            
            IsOverclockable &= Cyberel.IsGpuOverclockable(Cyberel.Platform.Name);
        }

        public override decimal MaxFrequency
        {
            get
            {
                if (_lib.GPU_GetAllClockFrequencies(_physicalGpuIndex, NvGpuClockFrequenciesClockType.BoostClock, out var clocks) != NvAPIStatus.OK) return 0.0m;
                var domain = clocks.domain.FirstOrDefault(f => f.clockId == NvGpuPublicClockId.Graphics);
                return domain.frequency / 1000.0m;
            }
        }

        public override decimal Frequency
        {
            get
            {
                if (_lib.GPU_GetAllClockFrequencies(_physicalGpuIndex, NvGpuClockFrequenciesClockType.CurrentFrequency, out var clocks) != NvAPIStatus.OK) return 0.0m;
                var domain = clocks.domain.FirstOrDefault(f => f.clockId == NvGpuPublicClockId.Graphics);
                return domain.frequency / 1000.0m;
            }
        }

        public override decimal Voltage
        {
            get
            {
                if (_lib.GPU_ClientVoltRailsGetStatus(_physicalGpuIndex, out var rails) != NvAPIStatus.OK) return 0.0m;
                var rail = rails.rails.FirstOrDefault(r => r.railId == NvGpuClientVoltDomainId.Core);
                return rail.currVoltuV / 1000000.0m;
            }
        }

        public override int Temperature
        {
            get
            {
                if (_lib.GPU_GetThermalSettings(_physicalGpuIndex, out var thermal) != NvAPIStatus.OK) return 0;
                var temp = thermal.sensor.FirstOrDefault(t => t.target == NvThermalTarget.GpuDefault);
                return temp.currentTemp;
            }
        }

        public override int Utilization
        {
            get
            {
                if (_lib.GPU_GetDynamicPstatesInfoEx(_physicalGpuIndex, out var pstatesInfo) != NvAPIStatus.OK) return 0;
                var util = pstatesInfo.utilization.FirstOrDefault(u => u.domainId == NvGpuUtilizationDomainId.Gpu);
                return (int)util.percentage;
            }
        }

        public override int Power
        {
            get
            {
                if (_lib.GPU_ClientPowerTopologyGetStatus(_physicalGpuIndex, out var topology) != NvAPIStatus.OK) return 0;
                var power = topology.channels.FirstOrDefault(s => s.channelId == NvGpuClientPowerTopologyChannelId.TotalGpuPower);
                return (int)power.power.mp / 1000;
            }
        }

        public override decimal MemoryFrequency
        {
            get
            {
                if (_lib.GPU_GetAllClockFrequencies(_physicalGpuIndex, NvGpuClockFrequenciesClockType.CurrentFrequency, out var clocks) != NvAPIStatus.OK) return 0.0m;
                var domain = clocks.domain.FirstOrDefault(f => f.clockId == NvGpuPublicClockId.Memory);
                return domain.frequency / 1000.0m;
            }
        }

        public override int FanSpeedPercent
        {
            get
            {
                if (_lib.GPU_ClientFanCoolersGetStatus(_physicalGpuIndex, out var fan) != NvAPIStatus.OK) return 0;
                var cooler = fan.coolers.FirstOrDefault(c => c.coolerId == NvGpuClientFanCoolersCoolerId.Gpu0);
                return (int)cooler.levelTarget;
            }
        }

        public override int FanSpeedRpm
        {
            get
            {
                if (_lib.GPU_ClientFanCoolersGetStatus(_physicalGpuIndex, out var fan) != NvAPIStatus.OK) return 0;
                var cooler = fan.coolers.FirstOrDefault(c => c.coolerId == NvGpuClientFanCoolersCoolerId.Gpu0);
                return (int)cooler.rpmCurrent;
            }
        }

        public override void GetGpuClockInfo(out int offsetMin, out int offsetMax)
        {
            (offsetMin, offsetMax) = _gpuOffset;
        }

        public override void GetMemClockInfo(out int offsetMin, out int offsetMax)
        {
            (offsetMin, offsetMax) = _memOffset;
        }

        public override void GetPowerLimitInfo(out int limitDefault, out int limitMin, out int limitMax)
        {
            (limitDefault, limitMin, limitMax) = _powerLimit;
        }

        public override void GetThermalLimitInfo(out int limitDefault, out int limitMin, out int limitMax)
        {
            (limitDefault, limitMin, limitMax) = _thermalLimit;
        }

        public override void GetFanSpeedInfo(out int rpmMin, out int rpmMax, out int percentMin, out int percentMax)
        {
            (var rpm, var percent) = _fanSpeed;
            (rpmMin, rpmMax) = rpm;
            (percentMin, percentMax) = percent;
        }
    }
}
