using System;
using System.Linq;

namespace OCControl.Services.Overclocking
{
    internal sealed class IntelGpuInfo : GpuInfo
    {
        private readonly LevelZeroAPI.Library _lib;

        private readonly LevelZeroAPI.ZesDeviceHandle _deviceHandle;

        private readonly LevelZeroAPI.ZesEngineHandle _engineHandle;

        private readonly LevelZeroAPI.ZesFanHandle _fanHandle;

        private readonly LevelZeroAPI.ZesFreqHandle _gpuFreqHandle;

        private readonly LevelZeroAPI.ZesFreqHandle _memFreqHandle;

        private readonly LevelZeroAPI.ZesPwrHandle _pwrHandle;

        private readonly LevelZeroAPI.ZesTempHandle _tempHandle;

        private (LevelZeroAPI.ZesEngineStats Stats, int Utilization, uint Tick) _lastEngine;

        private (LevelZeroAPI.ZesPowerEnergyCounter Counter, int Power, uint Tick) _lastPowerEnergy;

        private readonly (int Default, int Minimum, int Maximum) _powerLimit;

        private readonly (int Default, int Minimum, int Maximum) _thermalLimit;

        private readonly ((int Minimum, int Maximum) Rpm, (int Minimum, int Maximum) Percent) _fanSpeed;

        public IntelGpuInfo(LevelZeroAPI.Library lib, LevelZeroAPI.ZesDeviceHandle deviceHandle)
        {
            _lib = lib;
            _deviceHandle = deviceHandle;

            if (lib.ZesDeviceGetProperties(deviceHandle, out var props) == LevelZeroAPI.ZeResult.Success)
            {
                Name = props.core.name;
                Manufacturer = props.vendorName;

                if (string.IsNullOrEmpty(Manufacturer))
                    Manufacturer = "INTEL";

                DeviceId = string.Format("{0:X4} {1:X4} - {2:X4} {3:X4}", props.core.vendorId & 0xffff, props.core.deviceId & 0xffff, props.core.subdeviceId & 0xffff, (props.core.subdeviceId >> 16) & 0xffff);
            }

            if (lib.ZesDevicePciGetProperties(deviceHandle, out var pci) == LevelZeroAPI.ZeResult.Success)
            {
                BusNumber = (int)pci.address.bus;
            }

            if (lib.ZesDeviceEnumEngineGroups(deviceHandle, out var engines) == LevelZeroAPI.ZeResult.Success)
            {
                _engineHandle = engines.FirstOrDefault((LevelZeroAPI.ZesEngineHandle h) => lib.ZesEngineGetProperties(h, out var p) == LevelZeroAPI.ZeResult.Success && p.type == LevelZeroAPI.ZesEngineGroup.All);

                if (_lib.ZesEngineGetActivity(_engineHandle, out var stats) == LevelZeroAPI.ZeResult.Success)
                {
                    _lastEngine.Stats = stats;
                    _lastEngine.Utilization = 0;
                    _lastEngine.Tick = (uint)Environment.TickCount;
                }
            }

            if (lib.ZesDeviceEnumFans(deviceHandle, out var fans) == LevelZeroAPI.ZeResult.Success)
            {
                _fanHandle = fans.FirstOrDefault((LevelZeroAPI.ZesFanHandle h) => lib.ZesFanGetProperties(h, out var p) == LevelZeroAPI.ZeResult.Success);

                if (lib.ZesFanGetProperties(_fanHandle, out var prop) == LevelZeroAPI.ZeResult.Success)
                {
                    _fanSpeed.Rpm.Minimum = 0;
                    _fanSpeed.Rpm.Maximum = Math.Max(prop.maxRPM, 0);

                    _fanSpeed.Percent.Minimum = 0;
                    _fanSpeed.Percent.Maximum = 100;
                }
            }

            if (lib.ZesDeviceEnumFrequencyDomains(deviceHandle, out var freq) == LevelZeroAPI.ZeResult.Success)
            {
                _gpuFreqHandle = freq.FirstOrDefault((LevelZeroAPI.ZesFreqHandle h) => lib.ZesFrequencyGetProperties(h, out var p) == LevelZeroAPI.ZeResult.Success && p.type == LevelZeroAPI.ZesFreqDomain.GPU);
                _memFreqHandle = freq.FirstOrDefault((LevelZeroAPI.ZesFreqHandle h) => lib.ZesFrequencyGetProperties(h, out var p) == LevelZeroAPI.ZeResult.Success && p.type == LevelZeroAPI.ZesFreqDomain.Memory);
            }

            if (lib.ZesDeviceEnumPowerDomains(deviceHandle, out var pwr) == LevelZeroAPI.ZeResult.Success)
            {
                _pwrHandle = pwr.FirstOrDefault((LevelZeroAPI.ZesPwrHandle h) => lib.ZesPowerGetProperties(h, out var p) == LevelZeroAPI.ZeResult.Success);

                if (lib.ZesPowerGetProperties(_pwrHandle, out var prop) == LevelZeroAPI.ZeResult.Success)
                {
                    _powerLimit.Default = Math.Max(prop.defaultLimit, 0) / 1000;
                    _powerLimit.Minimum = Math.Max(prop.minLimit, 0) / 1000;
                    _powerLimit.Maximum = Math.Max(prop.maxLimit, 0) / 1000;
                }

                if (_lib.ZesPowerGetEnergyCounter(_pwrHandle, out var stats) == LevelZeroAPI.ZeResult.Success)
                {
                    _lastPowerEnergy.Counter = stats;
                    _lastPowerEnergy.Power = 0;
                    _lastPowerEnergy.Tick = (uint)Environment.TickCount;
                }
            }

            PowerUnit = "W";

            if (lib.ZesDeviceEnumTemperatureSensors(deviceHandle, out var temp) == LevelZeroAPI.ZeResult.Success)
            {
                _tempHandle = temp.FirstOrDefault((LevelZeroAPI.ZesTempHandle h) => lib.ZesTemperatureGetProperties(h, out var p) == LevelZeroAPI.ZeResult.Success && p.type == LevelZeroAPI.ZesTempSensors.Global);

                if (lib.ZesTemperatureGetProperties(_tempHandle, out var prop) == LevelZeroAPI.ZeResult.Success)
                {
                    _thermalLimit.Default = (int)prop.maxTemperature;
                    _thermalLimit.Minimum = 0;
                    _thermalLimit.Maximum = (int)prop.maxTemperature;
                }
            }
        }

        public override decimal MaxFrequency
        {
            get
            {
                if (_lib.ZesFrequencyGetState(_gpuFreqHandle, out var state) != LevelZeroAPI.ZeResult.Success)
                    return 0.0m;

                return (decimal)state.request;
            }
        }

        public override decimal Frequency
        {
            get
            {
                if (_lib.ZesFrequencyGetState(_gpuFreqHandle, out var state) != LevelZeroAPI.ZeResult.Success)
                    return 0.0m;

                return (decimal)state.actual;
            }
        }

        public override decimal Voltage
        {
            get
            {
                if (_lib.ZesFrequencyGetState(_gpuFreqHandle, out var state) != LevelZeroAPI.ZeResult.Success)
                    return 0.0m;

                return (decimal)state.currentVoltage;
            }
        }

        public override int Temperature
        {
            get
            {
                if (_lib.ZesTemperatureGetState(_tempHandle, out var temp) != LevelZeroAPI.ZeResult.Success)
                    return 0;

                return (int)temp;
            }
        }

        public override int Utilization
        {
            get
            {
                var now = (uint)Environment.TickCount;

                if (now - _lastEngine.Tick < 500u)
                    return _lastEngine.Utilization;

                _lastEngine.Tick = now;

                if (_lib.ZesEngineGetActivity(_engineHandle, out var stats) == LevelZeroAPI.ZeResult.Success)
                {
                    _lastEngine.Utilization = stats.activeTime > _lastEngine.Stats.activeTime && stats.timestamp > _lastEngine.Stats.timestamp ? (int)((stats.activeTime - _lastEngine.Stats.activeTime) * 100uL / (stats.timestamp - _lastEngine.Stats.timestamp)) : 0;
                    _lastEngine.Utilization = _lastEngine.Utilization > 100 ? 0 : _lastEngine.Utilization;
                    _lastEngine.Stats = stats;
                }
                else
                {
                    _lastEngine.Utilization = 0;
                }

                return _lastEngine.Utilization;
            }
        }

        public override int Power
        {
            get
            {
                var now = (uint)Environment.TickCount;

                if (now - _lastPowerEnergy.Tick < 500u)
                    return _lastPowerEnergy.Power;

                _lastPowerEnergy.Tick = now;

                if (_lib.ZesPowerGetEnergyCounter(_pwrHandle, out var counter) == LevelZeroAPI.ZeResult.Success)
                {
                    _lastPowerEnergy.Power = counter.energy > _lastPowerEnergy.Counter.energy && counter.timestamp > _lastPowerEnergy.Counter.timestamp ? (int)((counter.energy - _lastPowerEnergy.Counter.energy) / (counter.timestamp - _lastPowerEnergy.Counter.timestamp)) : 0;
                    _lastPowerEnergy.Counter = counter;
                }
                else
                {
                    _lastPowerEnergy.Power = 0;
                }

                return _lastPowerEnergy.Power;
            }
        }

        public override decimal MemoryFrequency
        {
            get
            {
                if (_lib.ZesFrequencyGetState(_memFreqHandle, out var state) != LevelZeroAPI.ZeResult.Success)
                    return 0.0m;

                return (decimal)state.actual;
            }
        }

        public override int FanSpeedPercent
        {
            get
            {
                if (_lib.ZesFanGetState(_fanHandle, LevelZeroAPI.ZesFanSpeedUnits.Percent, out var pc) != LevelZeroAPI.ZeResult.Success)
                    return 0;

                return pc;
            }
        }

        public override int FanSpeedRpm
        {
            get
            {
                if (_lib.ZesFanGetState(_fanHandle, LevelZeroAPI.ZesFanSpeedUnits.RotationalPerMin, out var rpm) != LevelZeroAPI.ZeResult.Success)
                    return 0;

                return rpm;
            }
        }

        public override void GetFanSpeedInfo(out int rpmMin, out int rpmMax, out int percentMin, out int percentMax)
        {
            (rpmMin, rpmMax) = _fanSpeed.Rpm;
            (percentMin, percentMax) = _fanSpeed.Percent;
        }
    }
}
