/*
 * Applies GPU settings on NVIDIA devices through NvAPI. The constructor reads the allowed range of
 * each setting and the current thermal policy once; Tune then writes gpu clock, memory clock,
 * power limit and thermal limit in that order, skipping any setting whose range is empty and
 * stopping at the first failed call. ActivateProfile picks the profile's entry for this GPU, or
 * the default profile's entry when it is disabled, and IsValid checks every value against the
 * stored ranges.
 */
using System;
using NvAPI;
using static OCControl.Contracts.Overclocking;

namespace OCControl.Services.Overclocking {
    internal static partial class ProfileManager {
        private sealed partial class NvidiaGpuTuner : IGpuTuner {
            private readonly Library _lib;
            /// <summary>
            /// The physical index addresses NvAPI calls, while _gpuIndex selects this GPU's entry
            /// in a profile's Gpus array.
            /// </summary>
            private readonly Int32 _physicalGpuIndex;
            private readonly Int32 _gpuIndex;
            private readonly NvidiaGpuInfo _info;
            /// <summary>
            /// Each range is read once; when Min is not below Max, Tune never writes that setting.
            /// </summary>
            private readonly (Int32 Min, Int32 Max) _gpuClockOffset;
            private readonly (Int32 Min, Int32 Max) _memClockOffset;
            private readonly (Int32 Min, Int32 Max) _powerLimit;
            private readonly (Int32 Min, Int32 Max) _thermalLimit;
            /// <summary>
            /// Copied from the current thermal status so that writes keep the existing policy id
            /// and acoustics preference.
            /// </summary>
            private readonly (NvGpuClientThermalPoliciesPolicyId Id, Boolean PreferAcoustics) _thermalPolicy;

            public NvidiaGpuTuner(Library lib, Int32 physicalGpuIndex, Int32 gpuIndex) {
                _lib = lib;
                _physicalGpuIndex = physicalGpuIndex;
                _gpuIndex = gpuIndex;
                _info = new NvidiaGpuInfo(lib, physicalGpuIndex);

                _info.GetGpuClockInfo(out _gpuClockOffset.Min, out _gpuClockOffset.Max);
                _info.GetMemClockInfo(out _memClockOffset.Min, out _memClockOffset.Max);
                // The first value from each of these two queries is discarded; only the bounds are
                // kept.
                _info.GetPowerLimitInfo(out _, out _powerLimit.Min, out _powerLimit.Max);
                _info.GetThermalLimitInfo(out _, out _thermalLimit.Min, out _thermalLimit.Max);

                // Only the first policy is read; if the query fails, both fields keep their
                // defaults and are still sent by Tune.
                if (NvAPIStatus.OK == lib.GPU_ClientThermalPoliciesGetStatus(physicalGpuIndex, out var status)) {
                    _thermalPolicy.Id = status.policies[0].policyId;
                    _thermalPolicy.PreferAcoustics = status.policies[0].preferAcoustics;
                }
            }

            private Boolean Tune(Profile.GpuData gpu) {
                // Issues a status read whose result and status are ignored, before any write.
                void Wakeup() {
                    _lib.GPU_ClientPowerTopologyGetStatus(_physicalGpuIndex, out _);
                }

                if (gpu is null) {
                    return false;
                }

                Wakeup();

                // Sends a P0 state with one Graphics clock entry; the offset is multiplied by 1000
                // into the kHz delta, so 150 becomes 150000.
                if (_gpuClockOffset.Min < _gpuClockOffset.Max) {
                    var pstate = new NvGpuPerfPStates20Info {
                        pstates = new NvGpuPerfPStates20Info.PState[1],
                    };
                    pstate.pstates[0].pstateId = NvGpuPerfPStateId.P0;
                    pstate.pstates[0].clocks = new NvGpuPState20ClockEntry[1];
                    pstate.pstates[0].clocks[0].domainId = NvGpuPublicClockId.Graphics;
                    pstate.pstates[0].clocks[0].freqDelta_kHz.value = gpu.GpuClockOffset * 1000;
                    var status = _lib.GPU_SetPstates20(_physicalGpuIndex, pstate);
                    Logger.WriteEntry($"NvAPI.GPU_SetPstates20({{ GpuClockOffset = {gpu.GpuClockOffset} }}) -> {status}");

                    // Returning here leaves earlier writes in effect and skips the later settings.
                    if (NvAPIStatus.OK != status) {
                        return false;
                    }
                }

                // Same shape as the gpu clock write, but for the Memory domain.
                if (_memClockOffset.Min < _memClockOffset.Max) {
                    var pstate = new NvGpuPerfPStates20Info {
                        pstates = new NvGpuPerfPStates20Info.PState[1],
                    };
                    pstate.pstates[0].pstateId = NvGpuPerfPStateId.P0;
                    pstate.pstates[0].clocks = new NvGpuPState20ClockEntry[1];
                    pstate.pstates[0].clocks[0].domainId = NvGpuPublicClockId.Memory;
                    pstate.pstates[0].clocks[0].freqDelta_kHz.value = gpu.MemClockOffset * 1000;
                    var status = _lib.GPU_SetPstates20(_physicalGpuIndex, pstate);
                    Logger.WriteEntry($"NvAPI.GPU_SetPstates20({{ MemClockOffset = {gpu.MemClockOffset} }}) -> {status}");

                    if (NvAPIStatus.OK != status) {
                        return false;
                    }
                }

                if (_powerLimit.Min < _powerLimit.Max) {
                    var powerPolicy = new NvGpuClientPowerPoliciesStatus {
                        policies = new NvGpuClientPowerPoliciesPolicyStatus[1],
                    };
                    powerPolicy.policies[0].policyId = NvGpuClientPowerPoliciesPolicyId.TotalGpuPower;
                    powerPolicy.policies[0].policyClass = NvGpuClientPowerPoliciesPolicyClass.Base;
                    // PowerLimit is multiplied by 1000, so 100 becomes 100000.
                    powerPolicy.policies[0].powerLimit.mp = (UInt32)(gpu.PowerLimit * 1000);
                    var status = _lib.GPU_ClientPowerPoliciesSetStatus(_physicalGpuIndex, powerPolicy);
                    Logger.WriteEntry($"NvAPI.GPU_ClientPowerPoliciesSetStatus({{ PowerLimit = {gpu.PowerLimit} }}) -> {status}");

                    if (NvAPIStatus.OK != status) {
                        return false;
                    }
                }

                if (_thermalLimit.Min < _thermalLimit.Max) {
                    var thermalPolicy = new NvGpuClientThermalPoliciesStatus {
                        policies = new NvGpuClientThermalPoliciesPolicyStatus[1],
                    };
                    // Reuses the policy id and acoustics preference read in the constructor.
                    thermalPolicy.policies[0].policyId = _thermalPolicy.Id;
                    thermalPolicy.policies[0].policyClass = NvGpuClientThermalPoliciesPolicyClass.Base;
                    // The limit is shifted left 8 bits, so 83 becomes 21248 with the low 8 bits
                    // zero.
                    thermalPolicy.policies[0].thermalLimit = gpu.ThermalLimit << 8;
                    thermalPolicy.policies[0].preferAcoustics = _thermalPolicy.PreferAcoustics;
                    var status = _lib.GPU_ClientThermalPoliciesSetStatus(_physicalGpuIndex, thermalPolicy);
                    Logger.WriteEntry($"NvAPI.GPU_ClientThermalPoliciesSetStatus({{ ThermalLimit = {gpu.ThermalLimit}, Policy = {_thermalPolicy.Id}, PreferAcoustics = {_thermalPolicy.PreferAcoustics} }}) -> {status}");

                    if (NvAPIStatus.OK != status) {
                        return false;
                    }
                }

                return true;
            }

            public GpuInfo Info => _info;

            /// <summary>
            /// A non-overclockable device reports success with nothing written.
            /// </summary>
            public Boolean ActivateProfile(Profile profile) {
                if (!_info.IsOverclockable) {
                    return true;
                }

                try {
                    // A disabled entry falls back to the same index in the default profile from
                    // ProfileManager's _profiles. A missing default profile or an index out of
                    // range throws, which is logged and turns into false.
                    return Tune(profile.Gpus[_gpuIndex].IsEnabled
                        ? profile.Gpus[_gpuIndex]
                        : _profiles.Find(p => p.IsDefault).Gpus[_gpuIndex]);
                }
                catch(Exception ex) {
                    Logger.WriteEntry(ex.ToString());
                }

                return false;
            }

            /// <summary>
            /// Bounds are inclusive; when a range has Min equal to Max, the value must match it
            /// exactly, even though Tune skips writing that setting.
            /// </summary>
            public Boolean IsValid(Profile.GpuData gpu) {
                return gpu != null
                       && gpu.GpuClockOffset >= _gpuClockOffset.Min && gpu.GpuClockOffset <= _gpuClockOffset.Max
                       && gpu.MemClockOffset >= _memClockOffset.Min && gpu.MemClockOffset <= _memClockOffset.Max
                       && gpu.PowerLimit >= _powerLimit.Min && gpu.PowerLimit <= _powerLimit.Max
                       && gpu.ThermalLimit >= _thermalLimit.Min && gpu.ThermalLimit <= _thermalLimit.Max;
            }
        }
    }
}
