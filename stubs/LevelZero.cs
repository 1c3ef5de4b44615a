// Stand-in for the Intel Level Zero wrapper (LevelZeroAPI) with its Sysman calls: only the members the program calls.
// Devices come from the simulated machine's "gpus.levelzero" list; each entry gives its identity ("name",
// "vendorId", "deviceId", "subdeviceId", "busNumber", "integrated") and its readings in plain units ("clock",
// "maxClock", "memoryClock" MHz, "voltage" V, "temperature" °C, "maxTemperature", "utilization" %, "power" W,
// "powerLimit", "fanRpm", "fanPercent", "fanRpmMax"). A handle is the device's position + 1 (0: no handle).
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Stubs;

namespace LevelZeroAPI
{
    public enum ZeResult { Success = 0, ErrorUninitialized = 0x78000001, ErrorInvalidArgument = 0x78000004 }

    public enum ZeDeviceType { GPU = 1, CPU = 2 }

    [Flags]
    public enum ZeDeviceProperty { None = 0, Integrated = 1 }

    public enum ZesEngineGroup { All = 0 }

    public enum ZesFreqDomain { GPU = 0, Memory = 1 }

    public enum ZesTempSensors { Global = 0 }

    public enum ZesFanSpeedUnits { RotationalPerMin = 0, Percent = 1 }

    public struct ZeDriverHandle { internal int Value; }

    public struct ZeDeviceHandle { internal int Value; }

    public struct ZesDeviceHandle
    {
        internal int Value;

        public static ZesDeviceHandle FromZeDeviceHandle(ZeDeviceHandle handle) => new ZesDeviceHandle { Value = handle.Value };
    }

    public struct ZesEngineHandle { internal int Value; }

    public struct ZesFanHandle { internal int Value; }

    public struct ZesFreqHandle { internal int Value; internal ZesFreqDomain Domain; }

    public struct ZesPwrHandle { internal int Value; }

    public struct ZesTempHandle { internal int Value; }

    public struct ZeDeviceProperties { public ZeDeviceType type; public ZeDeviceProperty flags; }

    public struct ZeCoreProperties { public string name; public uint vendorId; public uint deviceId; public uint subdeviceId; }

    public struct ZesDeviceProperties { public ZeCoreProperties core; public string vendorName; }

    public struct ZesPciAddress { public uint bus; }

    public struct ZesPciProperties { public ZesPciAddress address; }

    public struct ZesEngineProperties { public ZesEngineGroup type; }

    public struct ZesEngineStats { public ulong activeTime; public ulong timestamp; }

    public struct ZesFanProperties { public int maxRPM; }

    public struct ZesFreqProperties { public ZesFreqDomain type; }

    public struct ZesFreqState { public double request; public double actual; public double currentVoltage; }

    public struct ZesPowerProperties { public int defaultLimit; public int minLimit; public int maxLimit; }

    public struct ZesPowerEnergyCounter { public ulong energy; public ulong timestamp; }

    public struct ZesTempProperties { public ZesTempSensors type; public double maxTemperature; }

    public class Library
    {
        private static JArray Devices => SimulatedMachine.Get("gpus.levelzero") as JArray;

        private static JToken Device(int handle) => handle > 0 ? Devices?.ElementAtOrDefault(handle - 1) : null;

        private static double Value(JToken device, string name) => device?[name] == null ? 0 : (double)device[name];

        private static ulong Now => (ulong)(DateTime.UtcNow.Ticks / 10);

        private static ZeResult Answer(int handle) => Device(handle) != null ? ZeResult.Success : ZeResult.ErrorInvalidArgument;

        public bool Initialize() => Devices != null;

        public ZeResult ZeDriverGet(out ZeDriverHandle[] drivers)
        {
            drivers = new[] { new ZeDriverHandle { Value = 1 } };
            return ZeResult.Success;
        }

        public ZeResult ZeDeviceGet(ZeDriverHandle driver, out ZeDeviceHandle[] devices)
        {
            devices = Devices.Select((d, i) => new ZeDeviceHandle { Value = i + 1 }).ToArray();
            return ZeResult.Success;
        }

        public ZeResult ZeDeviceGetProperties(ZeDeviceHandle device, out ZeDeviceProperties props)
        {
            props = new ZeDeviceProperties { type = ZeDeviceType.GPU, flags = (bool?)Device(device.Value)?["integrated"] == true ? ZeDeviceProperty.Integrated : ZeDeviceProperty.None };
            return Answer(device.Value);
        }

        public ZeResult ZesDeviceGetProperties(ZesDeviceHandle device, out ZesDeviceProperties props)
        {
            var d = Device(device.Value);
            props = new ZesDeviceProperties
            {
                core = new ZeCoreProperties
                {
                    name = (string)d?["name"],
                    vendorId = d?["vendorId"] == null ? 0x8086u : (uint)SimulatedMachine.Number(d["vendorId"]),
                    deviceId = d?["deviceId"] == null ? 0 : (uint)SimulatedMachine.Number(d["deviceId"]),
                    subdeviceId = d?["subdeviceId"] == null ? 0 : (uint)SimulatedMachine.Number(d["subdeviceId"])
                },
                vendorName = (string)d?["vendorName"]
            };
            return Answer(device.Value);
        }

        public ZeResult ZesDevicePciGetProperties(ZesDeviceHandle device, out ZesPciProperties props)
        {
            props = new ZesPciProperties { address = new ZesPciAddress { bus = (uint)Value(Device(device.Value), "busNumber") } };
            return Answer(device.Value);
        }

        public ZeResult ZesDeviceEnumEngineGroups(ZesDeviceHandle device, out ZesEngineHandle[] engines)
        {
            engines = new[] { new ZesEngineHandle { Value = device.Value } };
            return Answer(device.Value);
        }

        public ZeResult ZesEngineGetProperties(ZesEngineHandle engine, out ZesEngineProperties props)
        {
            props = new ZesEngineProperties { type = ZesEngineGroup.All };
            return Answer(engine.Value);
        }

        public ZeResult ZesEngineGetActivity(ZesEngineHandle engine, out ZesEngineStats stats)
        {
            var now = Now;
            stats = new ZesEngineStats { activeTime = (ulong)(now * Value(Device(engine.Value), "utilization") / 100), timestamp = now };
            return Answer(engine.Value);
        }

        public ZeResult ZesDeviceEnumFans(ZesDeviceHandle device, out ZesFanHandle[] fans)
        {
            fans = new[] { new ZesFanHandle { Value = device.Value } };
            return Answer(device.Value);
        }

        public ZeResult ZesFanGetProperties(ZesFanHandle fan, out ZesFanProperties props)
        {
            props = new ZesFanProperties { maxRPM = (int)Value(Device(fan.Value), "fanRpmMax") };
            return Answer(fan.Value);
        }

        public ZeResult ZesFanGetState(ZesFanHandle fan, ZesFanSpeedUnits units, out int speed)
        {
            speed = (int)Value(Device(fan.Value), units == ZesFanSpeedUnits.Percent ? "fanPercent" : "fanRpm");
            return Answer(fan.Value);
        }

        public ZeResult ZesDeviceEnumFrequencyDomains(ZesDeviceHandle device, out ZesFreqHandle[] domains)
        {
            domains = new[] { new ZesFreqHandle { Value = device.Value, Domain = ZesFreqDomain.GPU }, new ZesFreqHandle { Value = device.Value, Domain = ZesFreqDomain.Memory } };
            return Answer(device.Value);
        }

        public ZeResult ZesFrequencyGetProperties(ZesFreqHandle domain, out ZesFreqProperties props)
        {
            props = new ZesFreqProperties { type = domain.Domain };
            return Answer(domain.Value);
        }

        public ZeResult ZesFrequencyGetState(ZesFreqHandle domain, out ZesFreqState state)
        {
            var d = Device(domain.Value);
            state = domain.Domain == ZesFreqDomain.GPU
                ? new ZesFreqState { request = Value(d, "maxClock"), actual = Value(d, "clock"), currentVoltage = Value(d, "voltage") }
                : new ZesFreqState { request = Value(d, "memoryClock"), actual = Value(d, "memoryClock"), currentVoltage = -1 };
            return Answer(domain.Value);
        }

        public ZeResult ZesDeviceEnumPowerDomains(ZesDeviceHandle device, out ZesPwrHandle[] domains)
        {
            domains = new[] { new ZesPwrHandle { Value = device.Value } };
            return Answer(device.Value);
        }

        public ZeResult ZesPowerGetProperties(ZesPwrHandle domain, out ZesPowerProperties props)
        {
            var limit = (int)(Value(Device(domain.Value), "powerLimit") * 1000);
            props = new ZesPowerProperties { defaultLimit = limit, minLimit = 0, maxLimit = limit };
            return Answer(domain.Value);
        }

        public ZeResult ZesPowerGetEnergyCounter(ZesPwrHandle domain, out ZesPowerEnergyCounter counter)
        {
            var now = Now;
            counter = new ZesPowerEnergyCounter { energy = (ulong)(now * Value(Device(domain.Value), "power")), timestamp = now };
            return Answer(domain.Value);
        }

        public ZeResult ZesDeviceEnumTemperatureSensors(ZesDeviceHandle device, out ZesTempHandle[] sensors)
        {
            sensors = new[] { new ZesTempHandle { Value = device.Value } };
            return Answer(device.Value);
        }

        public ZeResult ZesTemperatureGetProperties(ZesTempHandle sensor, out ZesTempProperties props)
        {
            props = new ZesTempProperties { type = ZesTempSensors.Global, maxTemperature = Value(Device(sensor.Value), "maxTemperature") };
            return Answer(sensor.Value);
        }

        public ZeResult ZesTemperatureGetState(ZesTempHandle sensor, out double temperature)
        {
            temperature = Value(Device(sensor.Value), "temperature");
            return Answer(sensor.Value);
        }
    }
}
