// Stand-in for the AMD Ryzen Master SDK wrapper (AMDRyzenMaster, AMDRyzenMaster.Device): only the members the program
// calls. Values come from the simulated machine's "ryzen" section ("overclockable", "mode" (an OverclockingMode name),
// "frequency" and "autoOcMaxFrequency" MHz, "voltage" V, "family", "ccxCount", "ppt"/"tdc"/"edc" (fused and board
// limits), "fusedFMax" MHz); the cores are Win32_Processor's NumberOfCores. Settings written are logged.
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Stubs;

namespace AMDRyzenMaster
{
    using AMDRyzenMaster.Device;

    public class Library
    {
        internal static JToken Ryzen => SimulatedMachine.Get("ryzen");

        public bool Initialize() => Ryzen != null;

        public DeviceManager GetDeviceManager() => new DeviceManager();
    }
}

namespace AMDRyzenMaster.Device
{
    public enum ReturnCode { OK = 0, Failure = 1, NotSupported = 2 }

    public enum OverclockingMode { Default = 0, AllCoreFixedFrequency, PerCoreFixedVoltage, AllCoreCurveOptimizer, OC_MODE_DISABLED }

    public class DeviceManager
    {
        public int GetCpuCount() => (int)(SimulatedMachine.Get("wmi.Win32_Processor[0].NumberOfCores") ?? 1);

        public Cpu GetCpu(int index) => new Cpu(index);

        public Bios GetBios() => new Bios();
    }

    public class Bios
    {
        public ReturnCode GetBoardPowerParams(out uint ppt, out uint tdc, out uint edc)
        {
            (ppt, tdc, edc) = (Cpu.Value("ppt"), Cpu.Value("tdc"), Cpu.Value("edc"));
            return ReturnCode.OK;
        }

        public ReturnCode SetCPUFreqOffset(ushort offset) => Cpu.Command($"SetCPUFreqOffset {offset}");
    }

    public class Cpu
    {
        private readonly int _index;

        internal Cpu(int index) => _index = index;

        internal static uint Value(string name) => Library.Ryzen?[name] == null ? 0 : (uint)SimulatedMachine.Number(Library.Ryzen[name]);

        internal static ReturnCode Command(string command)
        {
            SimulatedMachine.Log("RYZEN " + command);
            return ReturnCode.OK;
        }

        public struct PowerMonitorTable
        {
            public OverclockingMode eMode;
            public float pptLimit, tdcLimit, edcLimit;
            public float pptFusedValue, tdcFusedValue, edcFusedValue;
            public float fusedFMax;
            public float cpuVoltage;
        }

        public ReturnCode IsOverClockable(out bool overclockable)
        {
            overclockable = (bool?)Library.Ryzen?["overclockable"] == true;
            return ReturnCode.OK;
        }

        public ReturnCode GetPerformanceCore(out uint[][] cores)
        {
            cores = Enumerable.Range(0, new DeviceManager().GetCpuCount()).Select(i => new[] { (uint)i }).ToArray();
            return ReturnCode.OK;
        }

        public ReturnCode GetPowerMonitorTable(out PowerMonitorTable table)
        {
            Enum.TryParse((string)Library.Ryzen?["mode"], out OverclockingMode mode);
            table = new PowerMonitorTable
            {
                eMode = mode,
                pptLimit = Value("ppt"), tdcLimit = Value("tdc"), edcLimit = Value("edc"),
                pptFusedValue = Value("ppt"), tdcFusedValue = Value("tdc"), edcFusedValue = Value("edc"),
                fusedFMax = Value("fusedFMax"),
                cpuVoltage = (float?)Library.Ryzen?["voltage"] ?? 0
            };
            return ReturnCode.OK;
        }

        public ReturnCode GetCurrentFrequency(out double frequency)
        {
            frequency = Value("frequency");
            return ReturnCode.OK;
        }

        public ReturnCode GetAutoOCMaxCPU(out int frequency)
        {
            frequency = (int)Value("autoOcMaxFrequency");
            return ReturnCode.OK;
        }

        public ReturnCode GetFamily(out uint family)
        {
            family = Value("family");
            return ReturnCode.OK;
        }

        public uint GetCCXCount(uint family) => Math.Max(Value("ccxCount"), 1);

        public ReturnCode GetCurrentVoltage(int core, out double voltage)
        {
            voltage = (double?)Library.Ryzen?["voltage"] ?? 0;
            return ReturnCode.OK;
        }

        public ReturnCode GetVIDByVoltage(double voltage, out uint vid)
        {
            vid = (uint)Math.Round(voltage * 1000);
            return voltage > 0 ? ReturnCode.OK : ReturnCode.Failure;
        }

        public ReturnCode DisableOverclocking() => Command($"{_index} DisableOverclocking");

        public ReturnCode EnableOverclocking() => Command($"{_index} EnableOverclocking");

        public ReturnCode SetPPTLimit(uint limit) => Command($"{_index} SetPPTLimit {limit}");

        public ReturnCode SetTDCLimit(uint limit) => Command($"{_index} SetTDCLimit {limit}");

        public ReturnCode SetEDCLimit(uint limit) => Command($"{_index} SetEDCLimit {limit}");

        public ReturnCode SetOCVoltage(uint vid, int core) => Command($"{_index} SetOCVoltage {vid} core {core}");

        public ReturnCode SetCurveOptimizerAllCores(int offset) => Command($"{_index} SetCurveOptimizerAllCores {offset}");

        public ReturnCode SetFreqPerCore(uint index, uint ccx, uint core, uint frequency) => Command($"{_index} SetFreqPerCore {index} ccx {ccx} core {core} {frequency}kHz");
    }
}
