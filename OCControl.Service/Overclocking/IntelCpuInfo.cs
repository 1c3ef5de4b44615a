using Intel.Overclocking.SDK;
using Intel.Overclocking.SDK.Monitoring;
using Intel.Overclocking.SDK.SystemInfo;
using Intel.Overclocking.SDK.Tuning;
using IronCity.Common;
using System;
using System.Collections.Generic;
using System.Linq;

namespace OCControl.Services.Overclocking
{
    internal sealed class IntelCpuInfo : CpuInfo
    {
        private static DateTime _monitoringStartTime = DateTime.UtcNow.AddYears(-10);
        private readonly IIntelOverclockingLibrary _lib;

        public IntelCpuInfo(IIntelOverclockingLibrary lib)
        {
            _lib = lib;
            IsOverclockable = Cyberel.IsCpuOverclockable(Cyberel.Platform.Name, Cyberel.Processor.Name) && lib.SystemInfoLib.Processor.IsSystemUnlocked() && lib.SystemInfoLib.Processor.IsOverclockSupported() && lib.SystemInfoLib.Processor.IsTurboBoostTechnologyEnabled();
            IsTunable = IsOverclockable;

            var maxTurbo = lib.TuningLib.GetControl(ControlIdHelper.CoreMaxTurboRatio[0]);

            if (maxTurbo != null)
            {
                maxTurbo.SupportedValues.Sort();

                FrequencyValues = maxTurbo.SupportedValues.ToArray();

                if (FrequencyValues.Length > 1)
                    FrequencyStep = (FrequencyValues[1] - FrequencyValues[0]) / 10;
            }

            var vcc = lib.TuningLib.GetControl(2u);

            if (vcc != null)
            {
                vcc.SupportedValues.Sort();

                VoltageValues = vcc.SupportedValues.ToArray();

                if (VoltageValues.Length > 2)
                    VoltageStep = VoltageValues[2] - VoltageValues[1];
            }

            var vccOffset = lib.TuningLib.GetControl(34u);

            if (vccOffset != null)
            {
                vccOffset.SupportedValues.Sort();

                VoltageOffsetValues = vccOffset.SupportedValues.ToArray();

                if (VoltageOffsetValues.Length > 2)
                    VoltageOffsetStep = VoltageOffsetValues[2] - VoltageOffsetValues[1];
            }

            Memory = new IntelMemoryInfo(lib, IsOverclockable);

            var monitors = lib.MonitoringLib.GetAvailableMonitors();

            if (monitors != null)
            {
                Logger.WriteEntry($"XTU.MonitoringLib.GetAvailableMonitors() -> (Count = {monitors.Count}){Environment.NewLine}\t{string.Join(Environment.NewLine + "\t", monitors.Select(m => new { m.Id, m.Name, m.Value, m.Minimum, m.Maximum }).OrderBy(m => m.Id))}");
            }
        }

        public override decimal MaxFrequency
        {
            get
            {
                var maxTurbo = _lib.TuningLib.GetControl(ControlIdHelper.CoreMaxTurboRatio[0]);

                if (maxTurbo == null)
                    return decimal.Zero;

                return maxTurbo.ActiveValue / 10;
            }
        }

        public override decimal Frequency => MonitoringWorkaround(_lib, 5u);

        public override decimal Voltage => MonitoringWorkaround(_lib, 2768240644u);

        public override int Temperature => (int)Math.Round(MonitoringWorkaround(_lib, 2701131777u));

        public override int Power => (int)Math.Round(MonitoringWorkaround(_lib, 1000u));

        private static decimal MonitoringWorkaround(IIntelOverclockingLibrary lib, uint monitorId)
        {
            if (DateTime.UtcNow < _monitoringStartTime)
                return decimal.Zero;

            _monitoringStartTime = DateTime.UtcNow.AddYears(-10);

            var val = lib.MonitoringLib.GetValue(monitorId);

            if (val < 0)
            {
                _monitoringStartTime = DateTime.UtcNow.AddSeconds(3);

                lib.MonitoringLib.Stop();
                lib.MonitoringLib.Start();

                val = 0;
            }

            return val;
        }

        private sealed class IntelMemoryInfo : MemoryInfo
        {
            private readonly IIntelOverclockingLibrary _lib;

            private readonly int _frequency;

            private readonly int _voltage;

            public IntelMemoryInfo(IIntelOverclockingLibrary lib, bool overclockable)
            {
                _lib = lib;

                IsOverclockable = overclockable && lib.TuningLib.IsControlTunable(64u) && lib.TuningLib.GetXmpProfiles().Count > 0 && !lib.TuningLib.GetXmpProfiles().Exists((List<ClientTuningProposal> p) => p.TrueForAll((ClientTuningProposal c) => c.Value == 0m));

                _frequency = Cyberel.SystemInformation.MemoryFrequency;
                _voltage = Cyberel.SystemInformation.MemoryVoltage;

                MaxFrequency = _frequency;

                try
                {
                    Logger.WriteEntry($"Memory (XTU) {{ Frequency = {lib.MonitoringLib.GetValue(17u)}, Voltage = {lib.MonitoringLib.GetValue(2717909011u)} }}");
                }
                catch (Exception ex)
                {
                    Logger.WriteEntry(ex.ToString());
                }

                var controls = (frequency: lib.TuningLib.GetControl(3489660929u), voltage: lib.TuningLib.GetControl(5u), tCL: lib.TuningLib.GetControl(7u), tRCD: lib.TuningLib.GetControl(8u) ?? lib.TuningLib.GetControl(9u), tRP: lib.TuningLib.GetControl(9u) ?? lib.TuningLib.GetControl(8u), tRAS: lib.TuningLib.GetControl(10u));

                if (controls.frequency != null && controls.voltage != null && controls.tCL != null && controls.tRCD != null && controls.tRP != null && controls.tRAS != null)
                {
                    MaxFrequency = Math.Floor(controls.frequency.ActiveValue);
                    this.tCL = (int)((controls.tCL.ActiveValue == 0m) ? controls.tCL.DefaultValue : controls.tCL.ActiveValue);
                    tRCD = (int)((controls.tRCD.ActiveValue == 0m) ? controls.tRCD.DefaultValue : controls.tRCD.ActiveValue);
                    tRP = (int)((controls.tRP.ActiveValue == 0m) ? controls.tRP.DefaultValue : controls.tRP.ActiveValue);
                    tRAS = (int)((controls.tRAS.ActiveValue == 0m) ? controls.tRAS.DefaultValue : controls.tRAS.ActiveValue);

                    var list = new List<XmpInfo>
                    {
                        new XmpInfo(Math.Floor(controls.frequency.DefaultValue), controls.voltage.DefaultValue, (int)controls.tCL.DefaultValue, (int)controls.tRCD.DefaultValue, (int)controls.tRP.DefaultValue, (int)controls.tRAS.DefaultValue)
                    };

                    if (IsOverclockable)
                    {
                        foreach (var xmp in lib.TuningLib.GetXmpProfiles())
                        {
                            list.Add(new XmpInfo(Math.Floor(xmp.FirstOrDefault((ClientTuningProposal c) => c.Id == 73u).Value * xmp.FirstOrDefault((ClientTuningProposal c) => c.Id == 19u).Value * 100m), xmp.FirstOrDefault((ClientTuningProposal c) => c.Id == 5u).Value, (int)xmp.FirstOrDefault((ClientTuningProposal c) => c.Id == controls.tCL.Id).Value, (int)xmp.FirstOrDefault((ClientTuningProposal c) => c.Id == controls.tRCD.Id).Value, (int)xmp.FirstOrDefault((ClientTuningProposal c) => c.Id == controls.tRP.Id).Value, (int)xmp.FirstOrDefault((ClientTuningProposal c) => c.Id == controls.tRAS.Id).Value));
                        }
                    }

                    Xmp = list.ToArray();

                    Logger.WriteEntry($"XMP (XTU){Environment.NewLine}\t{string.Join(Environment.NewLine + "\t", Xmp.Select(x => new { x.Frequency, x.Voltage, x.tCL, x.tRCD, x.tRP, x.tRAS }))}");
                    Logger.WriteEntry($"Memory (XTU) {{ tCL = {tCL}, tRCD = {tRCD}, tRP = {tRP}, tRAS = {tRAS} }}");
                }
            }

            public override decimal Frequency
            {
                get
                {
                    var freq = IntelCpuInfo.MonitoringWorkaround(_lib, 17u);

                    if (freq > 0m && _frequency > 0)
                    {
                        (int i, decimal diff) = (1, Math.Abs(freq - _frequency));

                        for (int m = 2; m < 10; m++)
                        {
                            var diff2 = Math.Abs(freq * m - _frequency);

                            if (diff2 < diff)
                            {
                                (i, diff) = (m, diff2);
                            }
                        }

                        return freq * i;
                    }

                    return freq > 0m ? freq : _frequency;
                }
            }

            public override decimal Voltage
            {
                get
                {
                    var volt = IntelCpuInfo.MonitoringWorkaround(_lib, 2717909011u);

                    return _voltage >= 500 || volt <= 0m ? _voltage / 1000.0m : volt;
                }
            }
        }
    }
}
