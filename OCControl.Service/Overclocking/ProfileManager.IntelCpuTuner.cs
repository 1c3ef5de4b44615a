/*
 * Turns stored profile controls and target CPU frequencies into lists of Intel tuning proposals
 * and submits them through the overclocking library. The constructor builds two reusable arrays of
 * ratio-limit proposals, all-core and per-core, and logs library events. CalculateFrequencyDelta
 * writes each array entry's Value from AllCoreSettings or PerCoreSettings. The frequency
 * AddProposal methods read those values, so they see whatever the last calculation produced.
 * Callers fill one list through the AddProposal methods and pass it to SubmitAndClearProposal,
 * which sorts it, submits it, reports it and empties it for reuse.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static OCControl.Contracts.Overclocking.Profile;
using Intel.Overclocking.SDK;
using Intel.Overclocking.SDK.Tuning;

namespace OCControl.Services.Overclocking
{
    internal static partial class ProfileManager
    {
        private sealed partial class IntelCpuTuner : ICpuTuner
        {
            #region Private Variable(s)
            /// <summary>
            /// Starts as an empty set and is replaced in the constructor by an array of the IDs of
            /// every control the library reports as not read-only.
            /// </summary>
            private readonly IReadOnlyCollection<uint> _tunableControlIDs = new HashSet<uint>();
            #endregion Private Variable(s)

            #region Property fields
            /// <summary>
            /// Rows are looked up by the position of a control ID in ControlId.All. An empty row
            /// counts as a minimum of 0 when deltas are averaged.
            /// </summary>
            private decimal[][] AllCoreSettings { get; set; } = new decimal[0][];
            private decimal[][] PerCoreSettings { get; set; } = new decimal[0][];
            #endregion Property fields

            public IntelCpuTuner(IIntelOverclockingLibrary lib)
            {
                Logger.WriteEntry($"XTU Version " +
                    $"{{ Service = {lib.SystemInfoLib.ServiceInfo.GetOverclockingServiceVersion()}" +
                    $", SDK = {lib.SystemInfoLib.ServiceInfo.GetOverclockingSdkVersion()}" +
                    $", Client = {lib.SystemInfoLib.ServiceInfo.GetOverclockingClientVersion()} }}");

                _lib = lib;
                _info = new IntelCpuInfo(lib);

                // Keeps only writable controls, so read-only ones are never gathered as tunable
                // IDs.
                _tunableControlIDs = lib.TuningLib.GetAvailableControls()
                    .Where(ctrl => !ctrl.ReadOnly)
                    .Select(ctrl => ctrl.Id)
                    .ToArray();

                lib.TuningLib.SetSuspendRestoreOptions(suspendStop: false, onExitControlIds: null);

                #region Intel.Overclocking.SDK.Tuning Events
                lib.TuningLib.OnApplyChanges += (ApplyChangeStatus applyChangeState) =>
                    Logger.WriteEntry($"XTU.TuningLib.OnApplyChanges() -> {applyChangeState}");

                lib.TuningLib.OnProposeChanges += (List<ClientTuningProposalResult> proposalDelta, bool requiresReboot) =>
                    Logger.WriteEntry($"XTU.TuningLib.OnProposeChanges() -> (requiresReboot: {requiresReboot}) (Count = {proposalDelta.Count}){Environment.NewLine}\t{string.Join(Environment.NewLine + "\t", proposalDelta.OrderBy(r => r.Id).Select(r => (r.Id, lib.TuningLib.GetControl(r.Id).Name, r.Value)))}");
                #endregion Intel.Overclocking.SDK.Tuning Events

                // Each proposal's Value stays 0 until CalculateFrequencyDelta fills it.
                _allPCoreDelta = IntelCpuTuner.ControlId.AllPCoreMaxTurboRatio
                    .Where(controlId => IsControlTunable(controlId))
                    .Select(controlId => new ClientTuningProposal { Id = controlId })
                    .ToArray();

                // The sort is stable, so controls with equal keys keep their PerPCoreRatioLimit
                // order.
                _perPCoreDelta = IntelCpuTuner.ControlId.PerPCoreRatioLimit
                    .Where(controlId => IsControlTunable(controlId))
                    .OrderByDescending(controlId =>
                    {
                        // Without favored-core support, cores are ranked by the default ratio
                        // limit for their 1-based position in PerPCoreRatioLimit, highest first.
                        // Otherwise favored cores (key 1) come before the rest (key 0).
                        if (!lib.SystemInfoLib.Processor.IsFavoredCoreSupported())
                            return Cyberel.OcDefaultValue.GetCoreRatioLimit(Array.FindIndex(IntelCpuTuner.ControlId.PerPCoreRatioLimit, cid => cid == controlId) + 1);

                        return lib.TuningLib.GetControl(controlId).IsFavoredCore ? 1 : 0;
                    })
                    .Select(controlId => new ClientTuningProposal { Id = controlId })
                    .ToArray();

                // Takes one less than the XMP entry count and floors it at zero. For example, 3
                // entries give 2 and 0 entries give 0 rather than -1.
                ProfileManager.MemoryProfileCount = Math.Max(_info.Memory.Xmp.Length - 1, 0);

                Logger.WriteEntry($"XTU.TuningLib.GetAvailableControls() -> (Count = {lib.TuningLib.GetAvailableControls().Count}){Environment.NewLine}\t{string.Join(Environment.NewLine + "\t", lib.TuningLib.GetAvailableControls().Select(ctrl => (ctrl.Id, ctrl.Name, ctrl.ActiveValue, ctrl.ReadOnly, ctrl.Enabled)).OrderBy(ctrl => ctrl.Id))}");
            }

            private void CalculateFrequencyDelta(string baseProfileId)
            {
                // Delta = average of the control's own row minus the mean of every row's minimum.
                // For example, a row [45, 46] against row minimums 45 and 43 gives 45.5 - 44 =
                // 1.5.
                void calculate(ClientTuningProposal[] deltas, decimal[][] settings)
                {
                    for (var i = 0; i < deltas.Length; i++)
                        deltas[i].Value = settings[Array.IndexOf(ControlId.All, deltas[i].Id)].Average() - settings.Average(p => p.Length == 0 ? 0 : p.Min());
                }

                calculate(_allPCoreDelta, AllCoreSettings);
                calculate(_perPCoreDelta, PerCoreSettings);

                // Per-core tuning is enabled only if the processor allows it and at least one
                // non-empty row has differing values.
                _perCoreTunable = _lib.TuningLib.IsProcessorCoreTunable() && PerCoreSettings.Any(p => p.Length != 0 && p.Max() != p.Min());
            }

            private bool SubmitAndClearProposal(List<ClientTuningProposal> proposals, out bool requiresReboot)
            {
                // Sorting by ascending ID gives a fixed order for the log, the submission and the
                // OnPropose report.
                proposals.Sort((x, y) => x.Id == y.Id ? 0 : x.Id < y.Id ? -1 : 1);

                Logger.WriteEntry($"XTU.TuningLib.ProposeChange() -> (Count = {proposals.Count}){Environment.NewLine}\t{string.Join(Environment.NewLine + "\t", proposals.Select(r => (r.Id, _lib.TuningLib.GetControl(r.Id).Name, r.Value)))}");

                var result = _lib.TuningLib.ProposeChange(proposals, out var results, out requiresReboot);

                results.Sort((x, y) => x.Id == y.Id ? 0 : x.Id < y.Id ? -1 : 1);

                // Subscribers receive the submitted proposals and the sorted results before the
                // list is cleared.
                OnPropose?.Invoke((proposals, results));

                // Clearing lets the same list be filled again by the AddProposal methods.
                proposals.Clear();

                return result;
            }

            private bool AddProposalAllControls(List<ClientTuningProposal> proposals, string baseProfileId)
            {
                // Profile IDs are matched by string comparison. If none matches, the last profile
                // is used instead.
                var srcFreqProfile = JsonProfiles.FirstOrDefault(p => p.Id.ToString() == baseProfileId) ?? JsonProfiles.LastOrDefault();

                if (proposals == null || srcFreqProfile == null) return false;

                // Skips controls that are not tunable or are listed in ExclusiveXtuControls.
                proposals.AddRange(srcFreqProfile.XtuControls
                    .Where(c => IsControlTunable(c.Id) && !IntelCpuTuner.ControlId.ExclusiveXtuControls.Contains(c.Id))
                    .Select(c => new ClientTuningProposal { Id = c.Id, Value = c.Value }));

                // When CpuIccMax is among the proposals, CacheIccMax is given the same value,
                // either by replacing its entry or by appending a new one.
                if (IsControlTunable(IntelCpuTuner.ControlId.CacheIccMax))
                {
                    var cpuIccMax_Index = proposals.FindIndex(p => p.Id == IntelCpuTuner.ControlId.CpuIccMax);

                    if (cpuIccMax_Index > -1)
                    {
                        var cpuIccMax = proposals[cpuIccMax_Index].Value;
                        var cacheIccMax_Index = proposals.FindIndex(p => p.Id == IntelCpuTuner.ControlId.CacheIccMax);

                        if (cacheIccMax_Index > -1)
                            proposals[cacheIccMax_Index] = new ClientTuningProposal { Id = IntelCpuTuner.ControlId.CacheIccMax, Value = cpuIccMax };
                        else
                            proposals.Add(new ClientTuningProposal { Id = IntelCpuTuner.ControlId.CacheIccMax, Value = cpuIccMax });
                    }
                }

                var vcc_in = srcFreqProfile.XtuControls.FirstOrDefault(c => c.Id == IntelCpuTuner.ControlId.VccIn);

                // VccIn is appended whenever its stored value is at least 500, without a
                // tunability check.
                if (vcc_in != null && vcc_in.Value >= 500)
                    proposals.Add(new ClientTuningProposal { Id = vcc_in.Id, Value = vcc_in.Value });

                return true;
            }

            private bool AddProposalNormalFrequency(List<ClientTuningProposal> proposals, CpuData cpu)
            {
                if (proposals == null || cpu == null) return false;

                // Target = (frequency + delta) × 10. For example, frequency 5.0 with delta 1.5
                // gives 65.
                proposals.AddRange(_allPCoreDelta.Select(c =>
                    new ClientTuningProposal { Id = c.Id, Value = (cpu.Frequency + c.Value) * 10 }
                ));

                proposals.AddRange(_perPCoreDelta
                    .Where(c => this._perCoreTunable)
                    .Select(c =>
                    new ClientTuningProposal { Id = c.Id, Value = (cpu.Frequency + c.Value) * 10 }
                ));

                return true;
            }

            private bool AddProposalHighestFrequency(List<ClientTuningProposal> proposals, CpuData cpu)
            {
                if (proposals == null || cpu == null) return false;

                // Every ratio control gets the same undisturbed frequency; the deltas are not
                // used.
                var freq = cpu.Frequency * 10;

                proposals.AddRange(_allPCoreDelta.Select(c =>
                    new ClientTuningProposal { Id = c.Id, Value = freq }));

                proposals.AddRange(_perPCoreDelta
                    .Where(c => this._perCoreTunable)
                    .Select(c => new ClientTuningProposal { Id = c.Id, Value = freq }));

                return true;
            }

            private bool AddProposalLowestFrequency(List<ClientTuningProposal> proposals, CpuData cpu)
            {
                if (proposals == null || cpu == null) return false;

                // Uses the smaller of the two minimum deltas, with an empty array counting as 0,
                // then subtracts 0.1. For example, frequency 5.0 with minimums 1.5 and -0.5 gives
                // (5.0 - 0.5 - 0.1) × 10 = 44.
                var freq = (cpu.Frequency + Math.Min(_allPCoreDelta.Any() ? _allPCoreDelta.Min(c => c.Value) : 0,
                                                        _perPCoreDelta.Any() ? _perPCoreDelta.Min(c => c.Value) : 0) - 0.1M) * 10;

                proposals.AddRange(_allPCoreDelta.Select(c =>
                    new ClientTuningProposal { Id = c.Id, Value = freq }));

                proposals.AddRange(_perPCoreDelta
                    .Where(c => this._perCoreTunable)
                    .Select(c => new ClientTuningProposal { Id = c.Id, Value = freq }));

                return true;
            }

            private bool AddProposalPerCoreFrequency(List<ClientTuningProposal> proposals, CpuData cpu)
            {
                if (proposals == null || cpu == null) return false;

                // Only per-core entries with a nonzero delta are added. The method still returns
                // true when per-core tuning is off and nothing is added.
                if (this._perCoreTunable)
                    proposals.AddRange(_perPCoreDelta
                        .Where(c => c.Value != 0)
                        .Select(c => new ClientTuningProposal { Id = c.Id, Value = (cpu.Frequency + c.Value) * 10 })
                    );

                return true;
            }
        }
    }
}
