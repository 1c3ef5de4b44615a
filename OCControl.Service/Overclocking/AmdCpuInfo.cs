using System;
using System.Linq;
using AMDRyzenMaster;
using AMDRyzenMaster.Device;
using static AMDRyzenMaster.Device.Cpu;

namespace OCControl.Services.Overclocking
{
    internal class AmdCpuInfo : CpuInfo
    {
        protected readonly Cpu[] _cores;

        public AmdCpuInfo(Library lib, Cpu[] cores) : this(cores, true) { }

        protected AmdCpuInfo(Cpu[] cores, bool platformOverclockable)
        {
            _cores = cores;
            IsOverclockable = platformOverclockable && Cyberel.IsCpuOverclockable(Cyberel.Platform.Name, Cyberel.Processor.Name)
                && cores[0].IsOverClockable(out bool overclockable) == ReturnCode.OK && overclockable;
            IsTunable = IsOverclockable;
            Memory = new AmdMemoryInfo(IsOverclockable);
        }

        public override decimal MaxFrequency => Cyberel.SystemInformation.CpuFrequency / 1000m;

        public override decimal Frequency => _cores[0].GetCurrentFrequency(out double frequency) == ReturnCode.OK ? (decimal)frequency / 1000m : Speed;

        public override decimal Voltage => Cyberel.SystemInformation.CpuVoltage / 1000m;

        private sealed class AmdMemoryInfo : MemoryInfo
        {
            private readonly int _voltage = Cyberel.SystemInformation.MemoryVoltage;

            public AmdMemoryInfo(bool cpuOverclockable)
            {
                int count = Cyberel.MemoryOcControl.ProfileCount;
                IsOverclockable = (cpuOverclockable || Cyberel.IsIndependentMemOc(Cyberel.Platform.Name)) && count > 0;
                MaxFrequency = Cyberel.SystemInformation.MemoryFrequency;

                Xmp = Enumerable.Range(0, IsOverclockable ? count + 1 : 1).Select(i => new XmpInfo(
                    Cyberel.MemoryOcControl.GetXmpMemoryClockMultiplier(i) * Cyberel.MemoryOcControl.GetXmpMemoryMultiplier(i),
                    Cyberel.MemoryOcControl.GetXmpMemoryVoltage(i) / 1000m,
                    Cyberel.MemoryOcControl.GetXmpTcl(i), Cyberel.MemoryOcControl.GetXmpTrcd(i),
                    Cyberel.MemoryOcControl.GetXmpTrp(i), Cyberel.MemoryOcControl.GetXmpTras(i))).ToArray();

                var active = Xmp[Math.Min(Math.Max(Cyberel.MemoryOcControl.ActiveProfile, 0), Xmp.Length - 1)];
                (tCL, tRCD, tRP, tRAS) = (active.tCL, active.tRCD, active.tRP, active.tRAS);

                Logger.WriteEntry($"XMP (BIOS){Environment.NewLine}\t{string.Join(Environment.NewLine + "\t", Xmp.Select(x => new { x.Frequency, x.Voltage, x.tCL, x.tRCD, x.tRP, x.tRAS }))}");
            }

            public override decimal Voltage => _voltage / 1000m;
        }
    }

    internal sealed class AmdRyzenInfo : AmdCpuInfo
    {
        private readonly Cyberel.TimeStampData<PowerMonitorTable> _pmTable;

        public AmdRyzenInfo(Library lib, Cpu[] cores, Cyberel.TimeStampData<PowerMonitorTable> pmTable) : base(cores, Cyberel.RyzenOcControl.IsOverclockable())
        {
            _pmTable = pmTable;
        }

        public override decimal Voltage => _cores[0].GetCurrentVoltage(0, out double voltage) == ReturnCode.OK ? (decimal)voltage : (decimal)_pmTable.Data.cpuVoltage;
    }
}
