// Stand-in for the Intel XTU SDK (Intel.Overclocking.SDK, .Tuning, .Monitoring, .SystemInfo): only the members the
// program calls. Values come from the simulated machine's "xtu" section: "versions", the processor flags ("unlocked",
// "overclockSupported", "turboBoost", "favoredCore", "coreTunable"), "controls" ([{id, name, value, default, readOnly,
// favoredCore, values}]), "monitors" ([{id, name, value}]) and "xmp" (a list of [{id, value}] profiles).
// Proposed and applied changes are logged.
using System;
using System.Collections.Generic;
using System.Linq;
using Intel.Overclocking.SDK.Monitoring;
using Intel.Overclocking.SDK.SystemInfo;
using Intel.Overclocking.SDK.Tuning;
using Newtonsoft.Json.Linq;
using Stubs;

namespace Intel.Overclocking.SDK
{
    public interface IIntelOverclockingLibrary
    {
        SystemInfoLibrary SystemInfoLib { get; }
        TuningLibrary TuningLib { get; }
        MonitoringLibrary MonitoringLib { get; }
    }

    public class IntelOverclockingLibrary : IIntelOverclockingLibrary
    {
        internal static JToken Xtu => SimulatedMachine.Get("xtu");

        internal static bool Flag(string name) => (bool?)Xtu?[name] == true;

        public SystemInfoLibrary SystemInfoLib { get; } = new SystemInfoLibrary();
        public TuningLibrary TuningLib { get; } = new TuningLibrary();
        public MonitoringLibrary MonitoringLib { get; } = new MonitoringLibrary();

        public void Initialize() { }

        public bool InitializeCheck() => Xtu != null;
    }
}

namespace Intel.Overclocking.SDK.SystemInfo
{
    public class SystemInfoLibrary
    {
        public ServiceInfo ServiceInfo { get; } = new ServiceInfo();
        public ProcessorInfo Processor { get; } = new ProcessorInfo();
    }

    public class ServiceInfo
    {
        private static string Version(string name) => (string)IntelOverclockingLibrary.Xtu?["versions"]?[name] ?? "0.0";

        public string GetOverclockingServiceVersion() => Version("service");
        public string GetOverclockingSdkVersion() => Version("sdk");
        public string GetOverclockingClientVersion() => Version("client");
    }

    public class ProcessorInfo
    {
        public bool IsFavoredCoreSupported() => IntelOverclockingLibrary.Flag("favoredCore");
        public bool IsSystemUnlocked() => IntelOverclockingLibrary.Flag("unlocked");
        public bool IsOverclockSupported() => IntelOverclockingLibrary.Flag("overclockSupported");
        public bool IsTurboBoostTechnologyEnabled() => IntelOverclockingLibrary.Flag("turboBoost");
    }
}

namespace Intel.Overclocking.SDK.Tuning
{
    public enum ApplyChangeStatus { Success = 0, Failure = 1 }

    public delegate void ApplyChangesHandler(ApplyChangeStatus status);

    public delegate void ProposeChangesHandler(List<ClientTuningProposalResult> proposalDelta, bool requiresReboot);

    public class Control
    {
        public uint Id { get; set; }
        public string Name { get; set; }
        public decimal ActiveValue { get; set; }
        public decimal DefaultValue { get; set; }
        public bool ReadOnly { get; set; }
        public bool Enabled { get; set; }
        public bool IsFavoredCore { get; set; }
        public List<decimal> SupportedValues { get; set; }
    }

    public class ClientTuningProposal
    {
        public uint Id { get; set; }
        public decimal Value { get; set; }
    }

    public class ClientTuningProposalResult
    {
        public uint Id { get; set; }
        public decimal Value { get; set; }
    }

    public class TuningLibrary
    {
        public event ApplyChangesHandler OnApplyChanges;
        public event ProposeChangesHandler OnProposeChanges;

        private static IEnumerable<JToken> Controls => IntelOverclockingLibrary.Xtu?["controls"] ?? new JArray();

        private static Control ToControl(JToken c) => new Control
        {
            Id = (uint)SimulatedMachine.Number(c["id"]),
            Name = (string)c["name"],
            ActiveValue = (decimal?)c["value"] ?? 0,
            DefaultValue = (decimal?)c["default"] ?? (decimal?)c["value"] ?? 0,
            ReadOnly = (bool?)c["readOnly"] == true,
            Enabled = true,
            IsFavoredCore = (bool?)c["favoredCore"] == true,
            SupportedValues = c["values"]?.Select(v => (decimal)v).ToList() ?? new List<decimal>()
        };

        public List<Control> GetAvailableControls() => Controls.Select(ToControl).ToList();

        public Control GetControl(uint id) => GetAvailableControls().FirstOrDefault(c => c.Id == id);

        public bool IsControlTunable(uint id) => GetControl(id) is Control c && !c.ReadOnly;

        public bool IsProcessorCoreTunable() => IntelOverclockingLibrary.Flag("coreTunable");

        public void SetSuspendRestoreOptions(bool suspendStop, List<uint> onExitControlIds) { }

        public bool ProposeChange(List<ClientTuningProposal> proposals, out List<ClientTuningProposalResult> results, out bool requiresReboot)
        {
            SimulatedMachine.Log($"XTU ProposeChange {string.Join(" ", proposals.Select(p => $"{p.Id}={p.Value}"))}");
            results = proposals.Select(p => new ClientTuningProposalResult { Id = p.Id, Value = p.Value }).ToList();
            requiresReboot = false;
            OnProposeChanges?.Invoke(results, requiresReboot);
            return proposals.All(p => IsControlTunable(p.Id));
        }

        public bool DiscardChanges()
        {
            SimulatedMachine.Log("XTU DiscardChanges");
            return true;
        }

        public bool ApplyChanges(bool forceRestart)
        {
            SimulatedMachine.Log("XTU ApplyChanges");
            OnApplyChanges?.Invoke(ApplyChangeStatus.Success);
            return true;
        }

        public List<List<ClientTuningProposal>> GetXmpProfiles() => (IntelOverclockingLibrary.Xtu?["xmp"] ?? new JArray())
            .Select(p => p.Select(c => new ClientTuningProposal { Id = (uint)SimulatedMachine.Number(c["id"]), Value = (decimal)c["value"] }).ToList())
            .ToList();
    }
}

namespace Intel.Overclocking.SDK.Monitoring
{
    public class Monitor
    {
        public uint Id { get; set; }
        public string Name { get; set; }
        public decimal Value { get; set; }
        public decimal Minimum { get; set; }
        public decimal Maximum { get; set; }
    }

    public class MonitoringLibrary
    {
        private static IEnumerable<JToken> Monitors => IntelOverclockingLibrary.Xtu?["monitors"] ?? new JArray();

        public List<Monitor> GetAvailableMonitors() => Monitors
            .Select(m => new Monitor { Id = (uint)SimulatedMachine.Number(m["id"]), Name = (string)m["name"], Value = (decimal)m["value"], Maximum = (decimal)m["value"] })
            .ToList();

        public decimal GetValue(uint id) => GetAvailableMonitors().FirstOrDefault(m => m.Id == id)?.Value ?? 0;

        public void Start() { }

        public void Stop() { }
    }
}
