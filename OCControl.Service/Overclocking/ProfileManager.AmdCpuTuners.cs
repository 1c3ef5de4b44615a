/*
 * Two ICpuTuner implementations drive processor and memory overclocking through a device library
 * and BIOS/memory/platform control helpers. AmdCpuTuner maps a profile to a stored BIOS CPU
 * profile index and a memory profile index. AmdRyzenTuner first loads signature-checked predefined
 * settings in LoadPredefinedProfiles, because ActivateProfile reads JsonProfiles and
 * CustomProfile. It then compares the mode in the live power-monitor table with the requested mode
 * to decide what to undo, what to write (power limits, boost offset, curve optimizer, per-core
 * voltage, scalar) and whether a reboot is needed. Both tuners look up the default profile in
 * _profiles and clear ResumeSuspend after a successful apply.
 */
using System;
using System.Linq;
using static OCControl.Contracts.Overclocking;
using System.IO;
using System.Threading;
using System.Runtime.Serialization.Json;
using AMDRyzenMaster;
using AMDRyzenMaster.Device;
using static AMDRyzenMaster.Device.Cpu;
using static OCControl.Services.Cyberel;
#pragma warning disable CA1416
namespace OCControl.Services.Overclocking
{
    static partial class ProfileManager
    {

        sealed partial class AmdCpuTuner : ICpuTuner
        {
            /// <summary>
            /// Fills _cores from the device manager and then reads _cores[0], so it relies on at
            /// least one CPU being reported.
            /// </summary>
            public AmdCpuTuner(Library lib)
            {
                _lib = lib;
                var device = lib.GetDeviceManager();
                _cores = new Cpu[device.GetCpuCount()];
                for (int i = 0; i < _cores.Length; ++i)
                    _cores[i] = device.GetCpu(i);

                Info = new AmdCpuInfo(lib, _cores);

                bool overclockable = false;
                // Keeps the BIOS CPU profile count only if the first core answers OK, reports
                // itself overclockable and the BIOS reports a positive count; any other case
                // yields 0. For example, a count of -1 becomes 0.
                _biosCpuProfileCount = 
                    _cores[0].IsOverClockable(out overclockable) == ReturnCode.OK && overclockable &&
                    (_biosCpuProfileCount = BiosOcControl.ProfileCount) > 0 
                    ? _biosCpuProfileCount : 0;

                // A zero or negative memory profile count is stored as 0.
                _biosMemProfileCount =
                    (_biosMemProfileCount = MemoryOcControl.ProfileCount) > 0
                    ? _biosMemProfileCount : 0;

                MemoryProfileCount = Math.Max(_biosMemProfileCount, 0);
            }
            #region ICpuTuner Members

            public CpuInfo Info { get; }
            /// <summary>
            /// One slot beyond the BIOS profiles is reserved for the custom profile, so 3 BIOS
            /// profiles give 4.
            /// </summary>
            public int MaxProfiles { get { return _biosCpuProfileCount + 1/*ForCustomProfileUse*/; } }
            /// <summary>
            /// Succeeds when there is nothing to tune or when the BIOS offers profiles to build on.
            /// </summary>
            public bool LoadPredefinedProfiles() { return !Info.IsOverclockable || _biosCpuProfileCount > 0; }

            public bool ActivateProfile(Profile profile, out bool rebootRequired)
            {
                rebootRequired = false;
                bool cpuOcRebootRequired = false;
                if (Info.IsOverclockable)
                {
                    // A disabled CPU section falls back to the default profile. The BIOS index is
                    // the position of the first profile in _profiles with the same frequency, so
                    // profiles sharing a frequency map to the same index.
                    var cpuProfile = profile.Cpu.IsEnabled ? profile : _profiles.Find(p => p.IsDefault);
                    int profileIndex = _profiles.FindIndex(p => p.Cpu.Frequency == cpuProfile.Cpu.Frequency);
                    if (profileIndex < 0)
                        return false;

                    // Positions past the BIOS profiles clamp to the custom slot; with 3 BIOS
                    // profiles, position 5 becomes index 3.
                    profileIndex = Math.Min(profileIndex, _biosCpuProfileCount);
                    // A failed CPU apply returns before memory is touched, leaving rebootRequired
                    // false.
                    if (!BiosOcControl.ApplyProfile(profileIndex, out cpuOcRebootRequired))
                    {
                        Logger.WriteEntry($"Cyberel.BiosOCControl.ApplyProfile(index: {profileIndex}, rebootRequired: _) -> false");
                        return false;
                    }
                    Logger.WriteEntry($"Cyberel.BiosOCControl.ApplyProfile(index: {profileIndex}, rebootRequired: {cpuOcRebootRequired}) -> true");
                }

                bool memoryOcRebootRequired = false;
                if (Info.Memory.IsOverclockable)
                {
                    // A disabled memory section applies index 0.
                    int index = profile.Memory.IsEnabled ? profile.Memory.Index : 0;
                    if (!MemoryOcControl.ApplyProfile(index, out memoryOcRebootRequired))
                    {
                        Logger.WriteEntry($"Cyberel.MemoryOCControl.ApplyProfile(index: {index}, rebootRequired: _) -> false");
                        return false;
                    }
                    Logger.WriteEntry($"Cyberel.MemoryOCControl.ApplyProfile(index: {index}, rebootRequired: {memoryOcRebootRequired}) -> true");
                }

                ResumeSuspend = false;
                // Either step asking for a reboot makes the whole activation ask for one.
                rebootRequired = cpuOcRebootRequired || memoryOcRebootRequired;
                return true;
            }

            public bool CreateProfile(Profile profile)
            {
                // Only reports whether profiles can be handled, using the same condition as
                // LoadPredefinedProfiles; nothing is written.
                return !Info.IsOverclockable || _biosCpuProfileCount > 0;
            }

            public bool ModifyProfile(Profile profile)
            {
                return !Info.IsOverclockable || _biosCpuProfileCount > 0;
            }

            public void DeleteProfile(Guid profileId)
            {
            }

            public bool IsValid(Profile.CpuData cpu)
            {
                // A CPU section is valid only if its frequency matches a profile in _profiles, the
                // same lookup ActivateProfile depends on.
                return cpu != null && _profiles.FindIndex(p => p.Cpu.Frequency == cpu.Frequency) >= 0;
            }

            public bool IsValid(Profile.MemoryData memory)
            {
                // The index must address an entry of the XMP array; an empty array rejects every
                // index.
                return memory != null && memory.Index >= 0 && memory.Index < Info.Memory.Xmp.Length;
            }

            public bool IsManualModeDisabled { get { return false; } }

            public bool StartTest(Profile.CpuData cpu)
            {
                // Tests are simulated: starting always succeeds and stopping does nothing.
                return true;
            }

            public void StopTest()
            {
            }

            public void ReportProgress(ref int percentage, out bool result)
            {
                // Each call waits 100 ms and adds 10, so starting from 0 the caller reaches 100
                // after ten calls.
                Thread.Sleep(100);
                percentage += 10;
                result = true;
            }
            #endregion
        }
        sealed partial class AmdRyzenTuner : ICpuTuner
        {
            private readonly Library _lib;
            private readonly Cpu[] _cores;
            /// <summary>
            /// Stays null when the first core cannot report performance cores.
            /// </summary>
            private readonly uint[][] _performanceCores;
            /// <summary>
            /// Fused limits are the larger of the board values and the power-monitor table values.
            /// DisableSetting restores them, and ApplySetting treats anything above them as needing
            /// the platform parameter instead of direct limits.
            /// </summary>
            private readonly uint _fusedPptLimit;
            private readonly uint _fusedTdcLimit;
            private readonly uint _fusedEdcLimit;
            private readonly uint _numCcx;
            readonly bool _isMobileVersion;
            /// <summary>
            /// Boost offset measured at startup; _tempBoostOffset holds the offset this class last
            /// wrote, and SetBoostOffsetAgain compares the two.
            /// </summary>
            private ushort _boostOffset;
            private ushort _tempBoostOffset;
            private readonly TimeStampData<PowerMonitorTable> _pmTable;
            private (int Interval, int Offset) TestParams = (100, 10);
            public AmdRyzenTuner(Library lib, bool IsMobileVersion = false)
            {
                _lib = lib;
                var device = lib.GetDeviceManager();
                _cores = new Cpu[device.GetCpuCount()];
                _isMobileVersion = IsMobileVersion;
                for (int i = 0; i < _cores.Length; ++i)
                    _cores[i] = device.GetCpu(i);

                if (_cores[0].GetPerformanceCore(out uint[][] cores) == ReturnCode.OK)
                    _performanceCores = cores;
                // Power-monitor table with a one-second span. The refresh lambda reads the table
                // from the first core and keeps the previous data when the read fails.
                _pmTable = new TimeStampData<PowerMonitorTable>(TimeSpan.FromSeconds(1),
                new PowerMonitorTable(),
                data => _cores[0].GetPowerMonitorTable(out PowerMonitorTable table) == ReturnCode.OK ? table : data);

                Info = new AmdRyzenInfo(lib, _cores, _pmTable);
                if (Info.IsOverclockable)
                {
                    double maxAutoFrequency = 666;
                    var pmInfo = this._pmTable.Data;
                    if (device.GetBios().GetBoardPowerParams(out uint ppt, out uint tdc, out uint edc) == ReturnCode.OK)
                    {
                        // The fields start at 0, so the board value is taken as is. The table
                        // values below may raise it; for example, a board ppt of 88 and a table
                        // ppt of 142 give 142.
                        _fusedPptLimit = Math.Max(ppt, _fusedPptLimit);
                        _fusedTdcLimit = Math.Max(tdc, _fusedTdcLimit);
                        _fusedEdcLimit = Math.Max(edc, _fusedEdcLimit);
                        Logger.WriteEntry($"BoardPCD(ppt: {ppt}, tdc: {tdc}, edc: {edc})");
                    }
                    if (!_pmTable.IsDefault)
                    {
                        _fusedPptLimit = Math.Max(Convert.ToUInt32(pmInfo.pptFusedValue), _fusedPptLimit);
                        _fusedTdcLimit = Math.Max(Convert.ToUInt32(pmInfo.tdcFusedValue), _fusedTdcLimit);
                        _fusedEdcLimit = Math.Max(Convert.ToUInt32(pmInfo.edcFusedValue), _fusedEdcLimit);
                        Logger.WriteEntry($"PMTable(ppt: {pmInfo.pptFusedValue}, tdc: {pmInfo.tdcFusedValue}, edc: {pmInfo.edcFusedValue}");
                    }
                    Logger.WriteEntry($"fused ppt : {_fusedPptLimit}, fused tdc : {_fusedTdcLimit}, fused edc: {_fusedEdcLimit}");
                    // In per-core fixed-voltage mode the highest current core frequency is used,
                    // otherwise the first core's auto-OC maximum. Any failed read keeps the
                    // fallback value.
                    if (pmInfo.eMode == OverclockingMode.PerCoreFixedVoltage)
                    {
                        maxAutoFrequency = _cores.Max(x => x.GetCurrentFrequency(out double frequency) == ReturnCode.OK ? frequency : maxAutoFrequency);
                    }
                    else
                    {
                        maxAutoFrequency = _cores[0].GetAutoOCMaxCPU(out int freq) == ReturnCode.OK ? freq : (int)maxAutoFrequency;
                    }
                    // Offset is the amount the maximum frequency exceeds fusedFMax, rounded by
                    // Convert.ToUInt16, else 0; for example, 4850 against 4600 gives 250.
                    _boostOffset = maxAutoFrequency > pmInfo.fusedFMax ? Convert.ToUInt16(maxAutoFrequency - pmInfo.fusedFMax) : (ushort)0;
                    // Equal values make SetBoostOffsetAgain a no-op until something writes a
                    // different offset.
                    _tempBoostOffset = _boostOffset;
                    _numCcx = GetNumCcx();
                }
                MemoryProfileCount = Math.Max(MemoryOcControl.ProfileCount, 0);
            }
            private uint GetNumCcx()
            {
                // The family is read from the first core and passed to the CCX count query; the
                // family call's return code is not checked.
                _cores[0].GetFamily(out uint family);
                return _cores[0].GetCCXCount(family);
            }

            #region ICpuTuner Members

            public CpuInfo Info { get; }
            public int MaxProfiles { get { return 11/*ForCustomProfileUse*/; } }
            private JsonProfile[] JsonProfiles { get; set; }
            private JsonProfile CustomProfile { get; set; }
            public bool LoadPredefinedProfiles()
            {
                if (!Info.IsOverclockable)
                {
                    return true;
                }

                try
                {
                    // The config is opened without sharing, its signature is checked, and then it
                    // is read twice as two different contract types from the same stream.
                    using var stream = new FileStream(CpuConfigPath, FileMode.Open, FileAccess.Read, FileShare.None);
                    if (!_signer.Verify(stream))
                    {
                        Logger.WriteEntry($"Invalid Signature Detected ({CpuConfigPath})");
                        return false;
                    }

                    // Rewinds so each deserializer starts at the beginning wherever Verify left
                    // the stream.
                    stream.Position = 0;
                    var ryzenConfig = (RyzenConfigFile)new DataContractJsonSerializer(typeof(RyzenConfigFile)).ReadObject(stream);
                    if (ryzenConfig.JsonProfiles != null)
                    {
                        JsonProfiles = ryzenConfig.JsonProfiles;
                    }

                    stream.Position = 0;
                    var customConfig = (CustomConfigFile)new DataContractJsonSerializer(typeof(CustomConfigFile)).ReadObject(stream);
                    if (customConfig.CustomProfile != null)
                    {
                        CustomProfile = customConfig.CustomProfile;
                    }
                    else
                    {
                        // Without a custom profile the last predefined one is used. If
                        // JsonProfiles was never set, Last throws and the catch returns false.
                        CustomProfile = JsonProfiles.Last();
                    }
                    return true;
                }
                catch (Exception err)
                {
                    Logger.WriteEntry(err.ToString());
                }
                return false;
            }

            public bool ActivateProfile(Profile profile, out bool rebootRequired)
            {
                rebootRequired = false;
                bool cpuRebootRequired = false;
                Profile defaultProfile = _profiles.Find(p => p.IsDefault);
                // A disabled section is replaced by the default profile. A null profile or section
                // keeps the given profile and is rejected by the null check below.
                Profile memoryProfile = profile?.Memory?.IsEnabled ?? true ? profile : defaultProfile;
                if (Info.IsOverclockable)
                {
                    Profile cpuProfile = profile?.Cpu?.IsEnabled ?? true ? profile : defaultProfile;
                    // Read-only profiles are looked up by their Id. Editable ones pass Guid.Empty,
                    // which matches no entry unless one has an empty Id, so they use
                    // CustomProfile's setting.
                    Guid? baseProfileId = cpuProfile?.IsReadOnly ?? true ? cpuProfile?.Id : Guid.Empty;

                    if (cpuProfile?.Cpu == null || memoryProfile?.Memory == null)
                    {
                        return false;
                    }
                    int jsonProfileIndex = Array.FindIndex(JsonProfiles, p => object.Equals(p.Id, baseProfileId));
                    JsonProfile.RyzenSetting setting = jsonProfileIndex < 0 ? CustomProfile.Setting :
                        JsonProfiles[Math.Min(JsonProfiles.Length - 1, jsonProfileIndex)].Setting;

                    // The boost offset comes from the auto-overclocking level table, indexed by
                    // the profile's level; it is evaluated once inside ActivateCpuOverclock.
                    if (!ActivateCpuOverclock(cpuProfile, setting,
                        () => (ushort)CpuOcSettings.AutoOverclockingLevels[(int)cpuProfile.Cpu.AutoOverclockingLevel].Offset,
                        out cpuRebootRequired))
                    {
                        return false;
                    }
                }

                bool memoryRebootRequired = false;
                if (Info.Memory.IsOverclockable)
                {
                    int index = memoryProfile.Memory.IsEnabled ? memoryProfile.Memory.Index : 0;
                    if (!MemoryOcControl.ApplyProfile(index, out memoryRebootRequired))
                    {
                        Logger.WriteEntry($"Cyberel.MemoryOCControl.ApplyProfile(index: {index}, rebootRequired: _) -> false");
                        return false;
                    }
                    Logger.WriteEntry($"Cyberel.MemoryOCControl.ApplyProfile(index: {index}, rebootRequired: {memoryRebootRequired}) -> true");
                }

                ResumeSuspend = false;
                rebootRequired = cpuRebootRequired || memoryRebootRequired;
                return true;
            }
            /// <summary>
            /// Rewrites the startup offset only when the last written offset differs. For example,
            /// after a fixed-frequency apply wrote 200 while startup measured 150, this writes 150
            /// again.
            /// </summary>
            private void SetBoostOffsetAgain()
            {
                if (_tempBoostOffset == _boostOffset) return;
                var ret = _lib.GetDeviceManager().GetBios().SetCPUFreqOffset(_boostOffset);
                Logger.WriteEntry($"SetBoostOffsetAgain({_tempBoostOffset} => {_boostOffset}) -> {ret}");
                _tempBoostOffset = _boostOffset;
            }
            /// <summary>
            /// Undoes the mode that is currently active: fixed frequency clears the offset,
            /// per-core voltage turns overclocking off, and curve optimizer restores the fused
            /// limits. Default needs nothing, and any other mode fails.
            /// </summary>
            private bool DisableSetting(OverclockingMode mode)
            {
                Logger.WriteEntry($"Ryzen Disable mode: {mode}");
                switch (mode)
                {
                    case OverclockingMode.AllCoreFixedFrequency:
                        _tempBoostOffset = 0;
                        return _lib.GetDeviceManager().GetBios().SetCPUFreqOffset(0) == ReturnCode.OK;
                    case OverclockingMode.PerCoreFixedVoltage:
                        return _cores[0].DisableOverclocking() == ReturnCode.OK;
                    case OverclockingMode.AllCoreCurveOptimizer:
                        return _cores[0].SetPPTLimit(_fusedPptLimit) == ReturnCode.OK &&
                        _cores[0].SetTDCLimit(_fusedTdcLimit) == ReturnCode.OK &&
                        _cores[0].SetEDCLimit(_fusedEdcLimit) == ReturnCode.OK;
                    case OverclockingMode.Default:
                        return true;
                    default:
                        return false;
                }
            }
            private void GetCurrentVoltage(out double volt)
            {
                // Falls back to the table voltage only on NotSupported; other failures keep
                // whatever the call returned.
                if (_cores[0].GetCurrentVoltage(0, out volt) == ReturnCode.NotSupported)
                {
                    volt = _pmTable.Data.cpuVoltage;
                }
            }
            /// <summary>
            /// Picks one of four paths from the current mode (table) and the target mode. The same
            /// mode reapplies settings. Leaving fixed frequency only disables it and needs a
            /// reboot. Entering fixed frequency disables the current mode, applies, and needs a
            /// reboot. Any other change disables, applies and restores the startup offset.
            /// </summary>
            private bool ActivateCpuOverclock(Profile cpuProfile, JsonProfile.RyzenSetting setting, Func<ushort> getBoostOffset, out bool cpuRebootRequired)
            {
                bool ret = false;
                cpuRebootRequired = false;
                ushort boostOffset = getBoostOffset.Invoke();
                var fullMode = ConvertApplyMode(cpuProfile.Cpu, boostOffset);
                var pmInfo = _pmTable.Data;
                GetCurrentVoltage(out double currentVolt);
                Logger.WriteEntry($"Current Status : mode = {pmInfo.eMode}, ppt = {pmInfo.pptLimit}, edc = {pmInfo.edcLimit}, tdc = {pmInfo.tdcLimit}, boost offset = {_boostOffset}, volt = {currentVolt}, freq = {Info.MaxFrequency}");
                if (boostOffset == 0)
                {
                    // With no boost offset the scalar is forced to 0 before any path uses the
                    // setting.
                    setting.PboScalar = 0;
                }
                if (pmInfo.eMode == fullMode)
                {
                    if (fullMode == OverclockingMode.AllCoreFixedFrequency)
                    {
                        // Staying in fixed frequency with a new offset needs a reboot. With the
                        // same offset the curve-optimizer path is used instead, after restoring
                        // the startup offset.
                        if (boostOffset != _boostOffset)
                        {
                            cpuRebootRequired = true;
                        }
                        else
                        {
                            fullMode = OverclockingMode.AllCoreCurveOptimizer;
                            SetBoostOffsetAgain();
                        }
                    }
                    else
                    {
                        SetBoostOffsetAgain();
                    }
                    ret = ApplySetting(fullMode, cpuProfile.Cpu, setting, boostOffset, out bool reboot);
                    cpuRebootRequired |= reboot;
                }
                else if (pmInfo.eMode == OverclockingMode.AllCoreFixedFrequency)
                {
                    // No ApplySetting call is made here; only the old mode is undone and the
                    // scalar is written. The platform parameter is cleared when the target is
                    // curve optimizer with default limits.
                    cpuRebootRequired = true;
                    ret = DisableSetting(pmInfo.eMode);
                    if (fullMode == OverclockingMode.AllCoreCurveOptimizer && IsOcOffSetting(setting))
                    {
                        RyzenOcControl.SetPcdParam(false, out bool _);
                    }
                    SetPboScalar(setting.PboScalar, out bool _);
                }
                else if (fullMode == OverclockingMode.AllCoreFixedFrequency)
                {
                    cpuRebootRequired = true;
                    // The reboot flag from ApplySetting is discarded because this path always
                    // requires one.
                    ret = DisableSetting(pmInfo.eMode) && ApplySetting(fullMode, cpuProfile.Cpu, setting, boostOffset, out bool _);
                }
                else
                {
                    ret = DisableSetting(pmInfo.eMode) &&
                         ApplySetting(fullMode, cpuProfile.Cpu, setting, boostOffset, out cpuRebootRequired);
                    SetBoostOffsetAgain();
                }

                // Latest rather than Data, so the log shows the table after the changes.
                pmInfo = _pmTable.Latest;
                GetCurrentVoltage(out currentVolt);
                Logger.WriteEntry($"Applied Status : mode = {pmInfo.eMode}, ppt = {pmInfo.pptLimit}, edc = {pmInfo.edcLimit}, tdc = {pmInfo.tdcLimit}, boost offset = {_boostOffset}, volt = {currentVolt}, freq = {Info.MaxFrequency}, reboot = {cpuRebootRequired}");
                // A successful per-core voltage apply always ends with the platform parameter set
                // to true.
                if (fullMode == OverclockingMode.PerCoreFixedVoltage && ret)
                {
                    Logger.WriteEntry($"WMI AmdRyzenPlatformOCControl(true) -> {RyzenOcControl.SetPcdParam(true, out bool _)}");
                }
                return ret;
            }
            /// <summary>
            /// Manual voltage wins over any offset. Auto voltage with a nonzero offset means fixed
            /// frequency, and auto with offset 0 means curve optimizer.
            /// </summary>
            private OverclockingMode ConvertApplyMode(Profile.CpuData cpu, ushort offset)
            {
                if (!cpu.IsVoltageModeAuto)
                {
                    return OverclockingMode.PerCoreFixedVoltage;
                }
                else if (offset != 0)
                {
                    return OverclockingMode.AllCoreFixedFrequency;
                }
                return OverclockingMode.AllCoreCurveOptimizer;
            }
            private bool SetPboScalar(uint scalar, out bool reboot)
            {

                if (!RyzenOcControl.GetPboScalar(out uint currentScalar))
                {
                    Logger.WriteEntry($"WMI GetPBOScalar failed ...");
                    reboot = false;
                    return false;
                }
                Logger.WriteEntry($"WMI GetPBOScalar => {currentScalar}");
                // The current value is compared after integer division by 100, so a reading of 300
                // or 350 matches a requested 3. On a match the scalar is still written, but its
                // reboot flag is ignored and false is returned.
                if ((currentScalar / 100) != scalar)
                {
                    bool ret = RyzenOcControl.SetPboScalar(scalar, out reboot);
                    Logger.WriteEntry($"WMI SetPBOScalar({scalar}) => {ret}");
                    return ret;
                }
                Logger.WriteEntry($"WMI SetPBOScalar({RyzenOcControl.SetPboScalar(scalar, out bool _)})");
                reboot = false;
                return true;
            }
            private bool ApplySetting(OverclockingMode mode, Profile.CpuData cpu, JsonProfile.RyzenSetting setting, ushort offset, out bool reboot)
            {
                Logger.WriteEntry($"Ryzen ApplySetting mode: {mode}, ppt: {setting.Ppt}, tdc:{setting.Tdc}, edc: {setting.Edc}, volt: {cpu.Voltage}, freq: {cpu.Frequency}, freq offset: {offset}, scalar: {setting.PboScalar}, volt offset: {setting.CurveOffset}");
                reboot = false;
                var pmData = _pmTable.Data;
                bool pboScalarReboot;
                switch (mode)
                {
                    case OverclockingMode.AllCoreFixedFrequency:
                        // The scalar's success is not checked; the result depends only on writing
                        // the frequency offset.
                        Logger.WriteEntry($"WMI AmdRyzenPlatformOCControl(true) -> {RyzenOcControl.SetPcdParam(true, out bool _)}");
                        SetPboScalar(setting.PboScalar, out reboot);
                        _tempBoostOffset = offset;
                        return _lib.GetDeviceManager().GetBios().SetCPUFreqOffset(_tempBoostOffset) == ReturnCode.OK;
                    case OverclockingMode.PerCoreFixedVoltage:
                        // Per-core fixed voltage is refused on mobile parts.
                        if (_isMobileVersion) return false;
                        // The voltage is converted to a VID, then overclocking is enabled, the
                        // voltage set, per-core frequency applied and the scalar reset to 0. The
                        // && chain stops at the first failure.
                        return _cores[0].GetVIDByVoltage((double)cpu.Voltage, out uint vid) == ReturnCode.OK &&
                               _cores[0].EnableOverclocking() == ReturnCode.OK &&
                               _cores[0].SetOCVoltage(vid, 0) == ReturnCode.OK &&
                               ApplyPerCoreFreq(cpu.Frequency) && SetPboScalar(0, out reboot);
                    case OverclockingMode.AllCoreCurveOptimizer:
                        SetPboScalar(setting.PboScalar, out pboScalarReboot);
                        // A nonzero offset reaches this mode only through the same-offset redirect
                        // in ActivateCpuOverclock; the curve offset is applied only then.
                        if (offset > 0 && !ApplyCurveOptimizer(setting.CurveOffset))
                        {
                            return false;
                        }
                        // If any limit exceeds its fused value, for example ppt 200 against 142,
                        // no limits are written and only the platform parameter is set to true.
                        if (setting.Ppt > _fusedPptLimit || setting.Tdc > _fusedTdcLimit || setting.Edc > _fusedEdcLimit)
                        {
                            bool pcdResult = RyzenOcControl.SetPcdParam(true, out reboot);
                            Logger.WriteEntry($"WMI AmdRyzenPlatformOCControl(true) -> {pcdResult}, reboot = {reboot}");
                            reboot |= pboScalarReboot;
                            return pcdResult;
                        }
                        bool limitsResult = _cores[0].SetPPTLimit(setting.Ppt) == ReturnCode.OK &&
                                _cores[0].SetTDCLimit(setting.Tdc) == ReturnCode.OK &&
                                _cores[0].SetEDCLimit(setting.Edc) == ReturnCode.OK;
                        // The platform parameter stays on unless the limits equal those of the
                        // default profile's predefined entry.
                        bool isMax = !IsOcOffSetting(setting);
                        Logger.WriteEntry($"WMI AmdRyzenPlatformOCControl({isMax}) -> {RyzenOcControl.SetPcdParam(isMax, out bool _)}");
                        reboot |= pboScalarReboot;
                        return limitsResult;
                    default:
                        return false;
                }
            }
            private bool ApplyCurveOptimizer(int curveOffset)
            {
                var ret = _cores[0].SetCurveOptimizerAllCores(curveOffset);
                Logger.WriteEntry($"Apply curve optimizer({curveOffset}) => {ret}");
                return ret == ReturnCode.OK;
            }
            private bool IsOcOffSetting(JsonProfile.RyzenSetting setting)
            {
                // Matches only ppt, tdc and edc against the predefined entry whose Id equals the
                // default profile's Id; the scalar and curve offset are not compared.
                Profile defaultProfile = _profiles.Find(p => p.IsDefault);
                var ret = JsonProfiles.Where(ryzen => ryzen.Id.Equals(defaultProfile.Id))
                .Select(ryzen => ryzen.Setting);
                return setting.Ppt == ret.FirstOrDefault().Ppt && setting.Tdc == ret.FirstOrDefault().Tdc &&
                    setting.Edc == ret.FirstOrDefault().Edc;
            }
            #endregion
        }
    }
}
