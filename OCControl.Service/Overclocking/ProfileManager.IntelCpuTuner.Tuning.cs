/*
 * Turns a stored CPU and memory profile into lists of tuning proposals and submits them to the
 * tuning library. Creating or changing a profile submits one proposal list, while activating or
 * testing a profile runs a staged sequence. Each AddProposal helper appends entries only for
 * controls that IsControlTunable accepts, reading voltage from the profile and TDP and boost
 * values from the signed JSON profiles that LoadPredefinedProfiles reads into JsonProfiles,
 * AllCoreSettings and PerCoreSettings. Activation runs the CPU stages first, each followed by a
 * submit and ApplyChanges, then the memory stage, and stops at the first helper, submit or apply
 * that fails. Before each CPU pass, pending changes are discarded and frequency deltas are
 * recomputed, and the reboot flags of all stages are ORed into one out value.
 */
using Intel.Overclocking.SDK;
using Intel.Overclocking.SDK.Tuning;
using static OCControl.Contracts.Overclocking;
using static OCControl.Contracts.Overclocking.OcSettings.Cpu;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Threading;

namespace OCControl.Services.Overclocking
{
    internal static partial class ProfileManager
    {
        private sealed partial class IntelCpuTuner : ICpuTuner
        {
            /// <summary>
            /// Appends override, offset and mode proposals for the package, for each per-core
            /// control and for the cache. Auto voltage mode zeroes both the voltage and the offset.
            /// The mode value is copied from a CpuVoltageMode entry already in the list, so both
            /// callers run AddProposalAllControls before this method.
            /// </summary>
            private bool AddProposalVoltage(List<ClientTuningProposal> proposals, Profile.CpuData cpu)
            {
                if (proposals == null || cpu == null)
                {
                    return false;
                }

                decimal voltage = cpu.IsVoltageModeAuto ? 0 : cpu.Voltage;
                decimal voltageOffset = cpu.IsVoltageModeAuto ? 0 : cpu.VoltageOffset;
                // Mode is 0 whenever the fixed voltage is 0, which includes auto mode. With a
                // voltage of 1.25 it reuses whatever mode value was already proposed.
                decimal voltageMode = (voltage == 0) ? 0 : proposals.FirstOrDefault(p => p.Id == ControlId.CpuVoltageMode).Value;
                // IA AC/DC Load-line Override
                if (IsControlTunable(188u))
                {
                    // Control 188 is proposed as 1 whenever it is tunable, whatever the profile's
                    // values are.
                    proposals.Add(new ClientTuningProposal { Id = 188u, Value = 1 });
                }
                // IA - Vcc
                if (IsControlTunable(ControlId.CpuVoltageOverride))
                {
                    proposals.Add(new ClientTuningProposal { Id = ControlId.CpuVoltageOverride, Value = voltage });
                }
                // IA - Vcc Offset
                if (IsControlTunable(ControlId.CpuVoltageOffset))
                {
                    proposals.Add(new ClientTuningProposal { Id = ControlId.CpuVoltageOffset, Value = voltageOffset });
                }
                // IA - OC Mode
                if (IsControlTunable(ControlId.CpuVoltageMode))
                {
                    // An existing mode entry is overwritten instead of appended, so this id is not
                    // proposed twice.
                    int i = proposals.FindIndex(p => p.Id == ControlId.CpuVoltageMode);
                    if (i > -1)
                    {
                        proposals[i] = new ClientTuningProposal { Id = ControlId.CpuVoltageMode, Value = voltageMode };
                    }
                    else
                    {
                        proposals.Add(new ClientTuningProposal { Id = ControlId.CpuVoltageMode, Value = voltageMode });
                    }
                }
                // Core - Override
                proposals.AddRange(ControlId.PerPCoreVoltageOverride.Where(id => IsControlTunable(id)).Select(id => new ClientTuningProposal { Id = id, Value = voltage }));
                // Core - Offset
                proposals.AddRange(ControlId.PerPCoreVoltageOffset.Where(id => IsControlTunable(id)).Select(id => new ClientTuningProposal { Id = id, Value = voltageOffset / 1000M }));
                // Core - OC Mode
                proposals.AddRange(ControlId.PerPCoreVoltageMode.Where(id => IsControlTunable(id)).Select(id => new ClientTuningProposal { Id = id, Value = voltageMode }));
                // Cache - Override
                if (IsControlTunable(ControlId.PCoreCacheVoltageOverride))
                {
                    proposals.Add(new ClientTuningProposal { Id = ControlId.PCoreCacheVoltageOverride, Value = voltage });
                }
                // Cache - Offset
                if (IsControlTunable(ControlId.PCoreCacheVoltageOffset))
                {
                    proposals.Add(new ClientTuningProposal { Id = ControlId.PCoreCacheVoltageOffset, Value = voltageOffset });
                }
                // Cache - OC Mode
                if (IsControlTunable(ControlId.PCoreCacheVoltageMode))
                {
                    // Uses the same replace-or-append rule as the package mode entry.
                    int i = proposals.FindIndex(p => p.Id == ControlId.PCoreCacheVoltageMode);
                    if (i > -1)
                    {
                        proposals[i] = new ClientTuningProposal { Id = ControlId.PCoreCacheVoltageMode, Value = voltageMode };
                    }
                    else
                    {
                        proposals.Add(new ClientTuningProposal { Id = ControlId.PCoreCacheVoltageMode, Value = voltageMode });
                    }
                }

                return true;
            }
            /// <summary>
            /// Proposes lowered package TDP values taken from the supported-value list of the
            /// extended TDP control, or of the short one if the extended control is missing. It
            /// uses the first JSON profile rather than the base profile. Returns false when no
            /// supported values exist, which aborts the first stage of CoreRatioTuningProcess.
            /// </summary>
            private bool AddProposalSafeTdp(List<ClientTuningProposal> proposals)
            {
                if (proposals == null)
                {
                    return false;
                }

                List<decimal> supportVals = _lib.TuningLib.GetControl(ControlId.TurboPackageTdpExtended)?.SupportedValues;
                if (supportVals == null)
                {
                    supportVals = _lib.TuningLib.GetControl(ControlId.TurboPackageTdpShort)?.SupportedValues;
                }

                if (supportVals == null || supportVals.Count < 1) // TdpExtended / TdpShort support
                {
                    return false;
                }
                else
                {
                    // Sorted ascending so that a lower position in the list means a lower value,
                    // which the halving below relies on.
                    supportVals.Sort();
                }

                JsonProfile jsonProfile = JsonProfiles.FirstOrDefault();
                if (jsonProfile == null)
                {
                    return false;
                }

                // Picks the value at half the position of the profile's value in the sorted list.
                // With [15,25,35,45,55,65] and a profile value of 55 at position 4, position 2
                // gives 35. A value absent from the list gives IndexOf -1, which integer division
                // turns into 0, so the lowest value 15 is used. Both TDPs index this same list.
                decimal idxTdpExtended = supportVals[Math.Max(0, supportVals.IndexOf(jsonProfile.XtuControls.FirstOrDefault(c => c.Id == ControlId.TurboPackageTdpExtended)?.Value ?? 0) / 2)];
                decimal idxTdpShort = supportVals[Math.Max(0, supportVals.IndexOf(jsonProfile.XtuControls.FirstOrDefault(c => c.Id == ControlId.TurboPackageTdpShort)?.Value ?? 0) / 2)];

                // TDP Extended
                if (idxTdpExtended > 0 && IsControlTunable(ControlId.TurboPackageTdpExtended))
                {
                    proposals.Add(new ClientTuningProposal { Id = ControlId.TurboPackageTdpExtended, Value = idxTdpExtended });
                }
                // TDP Short
                if (idxTdpShort > 0 && IsControlTunable(ControlId.TurboPackageTdpShort))
                {
                    proposals.Add(new ClientTuningProposal { Id = ControlId.TurboPackageTdpShort, Value = idxTdpShort });
                }

                return true;
            }
            /// <summary>
            /// Proposes the base profile's own TDP values unchanged. The profile is found by
            /// comparing each Id string with baseProfileId, falling back to the last JSON profile
            /// when none matches. Values that are zero or absent are skipped.
            /// </summary>
            private bool AddProposalTdp(List<ClientTuningProposal> proposals, string baseProfileId)
            {
                if (proposals == null)
                {
                    return false;
                }

                JsonProfile jsonProfile = JsonProfiles.FirstOrDefault(p => p.Id.ToString() == baseProfileId) ?? JsonProfiles.LastOrDefault();
                if (jsonProfile == null)
                {
                    return false;
                }

                decimal tdpExtended = jsonProfile.XtuControls.FirstOrDefault(c => c.Id == ControlId.TurboPackageTdpExtended)?.Value ?? 0;
                decimal tdpShort = jsonProfile.XtuControls.FirstOrDefault(c => c.Id == ControlId.TurboPackageTdpShort)?.Value ?? 0;

                // TDP Extended
                if (tdpExtended > 0 && IsControlTunable(ControlId.TurboPackageTdpExtended))
                {
                    proposals.Add(new ClientTuningProposal { Id = ControlId.TurboPackageTdpExtended, Value = tdpExtended });
                }
                // TDP Short
                if (tdpShort > 0 && IsControlTunable(ControlId.TurboPackageTdpShort))
                {
                    proposals.Add(new ClientTuningProposal { Id = ControlId.TurboPackageTdpShort, Value = tdpShort });
                }

                return true;
            }
            /// <summary>
            /// Proposes 0 only when the base profile holds this control with value 0. Any other
            /// value gives 1, and so does a missing entry, because null compares unequal to 0.
            /// </summary>
            private bool AddProposalTvbControls(List<ClientTuningProposal> proposals, string baseProfileId)
            {
                if (proposals == null)
                {
                    return false;
                }

                JsonProfile jsonProfile = JsonProfiles.FirstOrDefault(p => p.Id.ToString() == baseProfileId) ?? JsonProfiles.LastOrDefault();
                if (jsonProfile == null)
                {
                    return false;
                }

                // Intel(R) Turbo Boost Technology & Thermal Velocity Boost
                if (IsControlTunable(ControlId.Tvb))
                {
                    proposals.Add(new ClientTuningProposal { Id = ControlId.Tvb, Value = (decimal)(jsonProfile.XtuControls.FirstOrDefault(c => c.Id == ControlId.Tvb)?.Value == 0 ? 0 : 1) });
                }

                return true;
            }
            /// <summary>
            /// Adds the XMP selection only when memory overclocking is supported, and still returns
            /// true otherwise. Index 0 proposes 0 and any higher index is shifted up by one, so
            /// index 1 proposes 2 and index 3 proposes 4.
            /// </summary>
            private bool AddProposalMemory(List<ClientTuningProposal> proposals, Profile.MemoryData memory)
            {
                if (proposals == null)
                {
                    return false;
                }

                if (_info.Memory.IsOverclockable)
                {
                    proposals.Add(new ClientTuningProposal { Id = ControlId.XmpProfileSelection, Value = memory.Index > 0 ? (memory.Index + 1) : 0 });
                }

                return true;
            }

            /// <summary>
            /// Builds every proposal for a profile in one list and submits it without calling
            /// ApplyChanges; this is the path CreateProfile and ModifyProfile use. The chain
            /// short-circuits, so rebootRequired stays false if any helper before the submit fails.
            /// </summary>
            private bool ProposeProfile(Profile profile, string baseProfileId, out bool rebootRequired)
            {
                rebootRequired = false;
                if (profile?.Cpu == null || profile?.Memory == null || string.IsNullOrEmpty(baseProfileId))
                {
                    return false;
                }

                // Discarding first keeps pending, unapplied changes from an earlier pass out of
                // this proposal set.
                _lib.TuningLib.DiscardChanges();
                // OC Profile will write back default value from Basic Profile which cause error
                // So we calculate delta value here, otherwise default basic profile -0.1 => Service clear all changes -0.1 + 0.1 = 0 (Fail)
                CalculateFrequencyDelta(baseProfileId);

                List<ClientTuningProposal> proposals = new List<ClientTuningProposal>();
                return AddProposalAllControls(proposals, baseProfileId)
                    && AddProposalVoltage(proposals, profile.Cpu)
                    && AddProposalNormalFrequency(proposals, profile.Cpu)
                    && AddProposalTvbControls(proposals, baseProfileId)
                    && AddProposalMemory(proposals, profile.Memory)
                    && SubmitAndClearProposal(proposals, out rebootRequired);
            }

            /// <summary>
            /// Applies a CPU profile in stages, submitting and applying after each one. The stages
            /// are: base controls with lowered TDP, voltage and lowest frequency; then frequencies;
            /// then boost; then the base profile's TDP. The same proposals list is reused for every
            /// stage. Any failure returns false at once, leaving earlier stages applied and
            /// rebootRequired holding the flags gathered so far.
            /// </summary>
            private bool CoreRatioTuningProcess(Profile.CpuData cpu, string baseProfileId, out bool rebootRequired)
            {
                rebootRequired = false;
                bool needReboot = false;

                // OC Profile will write back default value from Basic Profile which cause error
                // So we calculate delta value here, otherwise default basic profile -0.1 => Service clear all changes -0.1 + 0.1 = 0 (Fail)
                _lib.TuningLib.DiscardChanges();
                // We don't write default all core frequency here *
                CalculateFrequencyDelta(baseProfileId);

                List<ClientTuningProposal> proposals = new List<ClientTuningProposal>();
                // If voltage mode control unsupported => return false
                if (!AllowOc(ControlId.CpuVoltageMode))
                {
                    return false;
                }

                if (AddProposalAllControls(proposals, baseProfileId)
                    && AddProposalSafeTdp(proposals) // Prevent "unsafe values" issue while setting core
                    && AddProposalVoltage(proposals, cpu)
                    && AddProposalLowestFrequency(proposals, cpu)
                    && SubmitAndClearProposal(proposals, out needReboot)
                    && _lib.TuningLib.ApplyChanges(false))
                {
                    rebootRequired |= needReboot;
                }
                else
                {
                    return false;
                }

                // If has per core setting, we set it in two steps
                // Prevent "unsafe" issues by lowering FSB before core settings are changed
                // Prevent "core wont keep w/o refresh issue" by ReApplyis the FSB after all core settings are changed
                if (_perPCoreDelta.Any(c => c.Value != 0))
                {
                    // 1. Because per core setting proposal = 0, it won't touch existing core setting.
                    //    We can submit all core frequency together with FSB to XTU without "unsafe" error issue.
                    if (AddProposalHighestFrequency(proposals, cpu)
                        && SubmitAndClearProposal(proposals, out needReboot)
                        && _lib.TuningLib.ApplyChanges(false))
                    {
                        rebootRequired |= needReboot;
                    }
                    else
                    {
                        return false;
                    }

                    // 2. Since per-core frequency proposals will cause "unsafe error" if we first submit FSB with new Base Clock
                    //    We have to submit it separately and refresh the setting after the submittion
                    if (AddProposalPerCoreFrequency(proposals, cpu)
                        && SubmitAndClearProposal(proposals, out needReboot)
                        && _lib.TuningLib.ApplyChanges(false))
                    {
                        rebootRequired |= needReboot;
                    }
                    else
                    {
                        return false;
                    }
                }
                else // No per core setting, we block all core setting proposal together with FSB
                {
                    if (AddProposalNormalFrequency(proposals, cpu)
                        && SubmitAndClearProposal(proposals, out needReboot)
                        && _lib.TuningLib.ApplyChanges(false))
                    {
                        rebootRequired |= needReboot;
                    }
                    else
                    {
                        return false;
                    }
                }

                // Intel(R) Turbo Boost Technology & Thermal Velocity Boost
                if (AddProposalTvbControls(proposals, baseProfileId)
                    && SubmitAndClearProposal(proposals, out needReboot)
                    && _lib.TuningLib.ApplyChanges(false))
                {
                    rebootRequired |= needReboot;
                }
                else
                {
                    return false;
                }

                // TDP
                if (AddProposalTdp(proposals, baseProfileId)
                    && SubmitAndClearProposal(proposals, out needReboot)
                    && _lib.TuningLib.ApplyChanges(false))
                {
                    rebootRequired |= needReboot;
                }
                else
                {
                    return false;
                }

                // We have to reactivate resume function if any error occurs
                ResumeSuspend = false;

                return true;
            }
            /// <summary>
            /// When memory overclocking is unsupported, this succeeds with no reboot and no call
            /// into the library. Otherwise the XMP selection is submitted and applied as its own
            /// pass.
            /// </summary>
            private bool XmpTuningProcess(Profile.MemoryData memory, out bool rebootRequired)
            {
                rebootRequired = false;
                bool needReboot = false;

                // If XMP is unsupported => skip XMP tuning process
                if (_info.Memory.IsOverclockable)
                {
                    List<ClientTuningProposal> proposals = new List<ClientTuningProposal>();
                    if (AddProposalMemory(proposals, memory)
                        && SubmitAndClearProposal(proposals, out needReboot)
                        && _lib.TuningLib.ApplyChanges(false))
                    {
                        rebootRequired |= needReboot;
                    }
                    else
                    {
                        return false;
                    }
                }

                return true;
            }

            public CpuInfo Info => _info;
            public int MaxProfiles => 11; // Stock, XOC, myProfiles(9)

            /// <summary>
            /// Returns true without touching the stored profiles or settings when the CPU isn't
            /// overclockable.
            /// </summary>
            public bool LoadPredefinedProfiles()
            {
                if (!_info.IsOverclockable)
                {
                    return true;
                }

                // Reset first, so a signature failure or an unreadable file leaves no profiles and
                // empty setting tables instead of data from a previous load.
                JsonProfiles = null;
                AllCoreSettings = new decimal[][] { };
                PerCoreSettings = new decimal[][] { };

                try
                {
                    // FileShare.None keeps other handles off the file between the signature check
                    // and the read.
                    using (FileStream fs = new FileStream(CpuConfigPath, FileMode.Open, FileAccess.Read, FileShare.None))
                    {
                        // Check the profile integrity
                        if (!_signer.Verify(fs))
                        {
                            Logger.WriteEntry($"Invalid Signature Detected ({CpuConfigPath})");
                            return false;
                        }

                        // Rewound so that deserialization starts at the beginning of the file,
                        // wherever Verify left the stream.
                        fs.Position = 0;
                        XtuConfigFile xtuConfigFile = (XtuConfigFile)new DataContractJsonSerializer(typeof(XtuConfigFile)).ReadObject(fs);

                        // Verify control Ids
                        if (xtuConfigFile.JsonProfiles != null && xtuConfigFile.JsonProfiles.All(p => p.XtuControls != null))
                        {
                            JsonProfiles = xtuConfigFile.JsonProfiles;
                            foreach (var jsonProfile in JsonProfiles)
                            {
                                // Logs each control as an anonymous-type string, ordered by
                                // numeric id.
                                Logger.WriteEntry($"{jsonProfile.Name} ({jsonProfile.Id}) -> (Count = {jsonProfile.XtuControls.Length}){Environment.NewLine}" +
                                    $"\t{string.Join(Environment.NewLine + "\t", jsonProfile.XtuControls.Select(ctrl => new { ctrl.Id, ctrl.Name, ctrl.Value }).OrderBy(ctrl => Convert.ToInt64(ctrl.Id)))}");
                            }
                        }

                        AllCoreSettings = xtuConfigFile.AllCoreSettings ?? new decimal[][] { };
                        for (int i = 0; i < AllCoreSettings.Length; i++)
                        {
                            // Each row is sorted highest first, and a null row becomes empty;
                            // {4.5, 5.0, 4.8} becomes {5.0, 4.8, 4.5}.
                            AllCoreSettings[i] = AllCoreSettings[i]?.OrderByDescending(f => f).ToArray() ?? new decimal[0];
                        }

                        PerCoreSettings = xtuConfigFile.PerCoreSettings ?? new decimal[][] { };
                        for (int i = 0; i < PerCoreSettings.Length; i++)
                        {
                            PerCoreSettings[i] = PerCoreSettings[i]?.OrderByDescending(f => f).ToArray() ?? new decimal[0];
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any exception, such as a missing file or malformed JSON, is logged and
                    // reported as false.
                    Logger.WriteEntry(ex.ToString());
                    return false;
                }

                return true;
            }
            /// <summary>
            /// Applies CPU settings, then memory settings, each taken from the given profile or,
            /// when that section is disabled, from the default profile. A null profile or a null
            /// section counts as enabled and then fails the null check below.
            /// </summary>
            public bool ActivateProfile(Profile profile, out bool rebootRequired)
            {
                Logger.WriteEntry($"ActivateProfile({profile?.Name ?? "?"})");

                rebootRequired = false;
                bool needReboot = false;

                Profile defaultProfile = ProfileManager._profiles.Find(p => p.IsDefault);
                Profile profileCpu = (profile?.Cpu?.IsEnabled ?? true) ? profile : defaultProfile;
                Profile profileMem = (profile?.Memory?.IsEnabled ?? true) ? profile : defaultProfile;

                // A read-only profile, or a missing one, passes its own Id so that its JSON
                // profile can be matched. An editable profile passes "custom".
                string baseProfileId = (profileCpu?.IsReadOnly ?? true) ? profileCpu?.Id.ToString() : "custom";
                if (profileCpu?.Cpu == null || profileMem?.Memory == null || string.IsNullOrEmpty(baseProfileId))
                {
                    return false;
                }

                // Core - (Internal Bus/Bases Clock, Core Voltage, Core Ratios)
                if (_info.IsOverclockable)
                {
                    if (CoreRatioTuningProcess(profileCpu.Cpu, baseProfileId, out needReboot))
                    {
                        rebootRequired |= needReboot;
                    }
                    else
                    {
                        return false;
                    }
                }

                #region XMP Process
                // XMP - Extreme Memory Profile & Primary CAS Latency
                if (XmpTuningProcess(profileMem.Memory, out needReboot))
                {
                    rebootRequired |= needReboot;
                }
                else
                {
                    return false;
                }
                #endregion XMP Process

                return true;
            }
            /// <summary>
            /// Records the profile as proposals under the "custom" base and ignores the reboot
            /// flag. A CPU that isn't overclockable succeeds with nothing proposed.
            /// </summary>
            public bool CreateProfile(Profile profile)
            {
                if (!_info.IsOverclockable)
                {
                    return true;
                }

                return ProposeProfile(profile, "custom", out bool rebootRequired_ignored);
            }
            public bool ModifyProfile(Profile profile)
            {
                if (!_info.IsOverclockable)
                {
                    return true;
                }

                return ProposeProfile(profile, "custom", out bool rebootRequired_ignored);
            }
            public void DeleteProfile(Guid profileId)
            {
            }
            /// <summary>
            /// Rounds the frequency in place on the caller's object to one decimal before matching;
            /// with default banker's rounding, 4.25 becomes 4.2. The first frequency range
            /// containing it decides the allowed voltage and offset ranges, and 0.1 is accepted for
            /// either value even outside its range. No matching range returns false.
            /// </summary>
            public bool IsValid(Profile.CpuData cpu)
            {
                if (cpu == null)
                {
                    return false;
                }

                cpu.Frequency = Math.Round(cpu.Frequency, 1);
                FrequencySetting freqSetting = null;
                if ((freqSetting = CpuOcSettings.Frequency.FirstOrDefault(f => cpu.Frequency >= f.Begin && cpu.Frequency <= f.End)) != null)
                {
                    if ((cpu.Voltage >= freqSetting.Voltage.Begin && cpu.Voltage <= freqSetting.Voltage.End) || cpu.Voltage == 0.1M)
                    {
                        if ((cpu.VoltageOffset >= freqSetting.VoltageOffset.Begin && cpu.VoltageOffset <= freqSetting.VoltageOffset.End) || cpu.VoltageOffset == 0.1M)
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
            /// <summary>
            /// Valid indexes run from 0 to one less than the number of XMP entries.
            /// </summary>
            public bool IsValid(Profile.MemoryData memory)
            {
                return memory != null && memory.Index >= 0 && memory.Index < _info.Memory.Xmp.Length;
            }

            public bool IsManualModeDisabled => false;

            /// <summary>
            /// Applies the settings directly through the staged CPU process under the "custom"
            /// base, without saving a profile. StopTest undoes this by reactivating the active
            /// profile.
            /// </summary>
            public bool StartTest(Profile.CpuData cpu)
            {
                if (!_info.IsOverclockable)
                {
                    return true;
                }

                if (cpu == null)
                {
                    return false;
                }

                return CoreRatioTuningProcess(cpu, "custom", out bool rebootRequired_ignored);
            }
            public void StopTest()
            {
                // Looks the active profile up again in _profiles by Id. If it is gone,
                // ActivateProfile receives null and returns false without changing anything.
                ActivateProfile(ProfileManager._profiles.Find(p => p.Id == ProfileManager.ActiveProfile.Id), out bool rebootRequired_ignored);
            }
            /// <summary>
            /// Reports a fixed step: each call sleeps 300 ms and adds 1, so going from 0 to 100
            /// takes about 30 seconds. The result is always true.
            /// </summary>
            public void ReportProgress(ref int percentage, out bool result)
            {
                Thread.Sleep(300);
                percentage += 1;
                result = true;
            }
        }
    }
}
