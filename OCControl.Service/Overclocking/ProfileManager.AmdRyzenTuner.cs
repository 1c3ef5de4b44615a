using static OCControl.Contracts.Overclocking;
using System;
using System.Linq;
using System.Runtime.Serialization;

namespace OCControl.Services.Overclocking
{
    internal static partial class ProfileManager
    {
        private sealed partial class AmdRyzenTuner : ICpuTuner
        {
            private bool ApplyPerCoreFreq(decimal freq)
            {
                var freqKHz = Convert.ToUInt32(freq * 1000);
                if (_isMobileVersion == true)
                    return false;

                return !_performanceCores.Select((value, index) =>
                {
                    var ccxIndex = value[0] / _numCcx;
                    var coreIndex = value[0] % _numCcx;
                    var result = _cores[0].SetFreqPerCore((uint)index,
                        ccxIndex, coreIndex, freqKHz);
                    Logger.WriteEntry($"Apply per core freq: " +
                                      $"index {index}, ccx {ccxIndex}, core {coreIndex}, freq {freqKHz}" +
                                      $" => {result}");
                    return result == AMDRyzenMaster.Device.ReturnCode.OK;
                }).Any(x => x == false);
            }

            public bool CreateProfile(Profile profile)
            {
                return true;
            }

            public bool ModifyProfile(Profile profile)
            {
                return true;
            }

            public void DeleteProfile(Guid profileId)
            {
            }

            public bool IsValid(Profile.CpuData cpu)
            {
                if (cpu is null)
                    return false;

                if (!Enum.GetNames(typeof(Profile.CpuData.VoltageModes)).Any(x =>
                    string.Equals(x, cpu.VoltageMode, StringComparison.OrdinalIgnoreCase)))
                    return false;

                if (cpu.IsVoltageModeAuto)
                {
                    if (cpu.AutoOverclockingLevel < 0 ||
                        cpu.AutoOverclockingLevel >= CpuOcSettings.AutoOverclockingLevels.Length)
                        return false;
                }
                else if (cpu.IsVoltageModeManual)
                {
                    if (_cores[0].GetVIDByVoltage((double)cpu.Voltage, out var vid)
                        != AMDRyzenMaster.Device.ReturnCode.OK)
                        return false;

                    if (CpuOcSettings.Frequency.ToList().Any(x =>
                            x.Begin <= cpu.Frequency && x.End >= cpu.Frequency) == false)
                        return false;
                }

                return true;
            }

            public bool IsValid(Profile.MemoryData memory)
            {
                return memory is not null && (memory.Index >= 0 && memory.Index < Info.Memory.Xmp.Length);
            }

            public bool IsManualModeDisabled => _pmTable.Data.eMode == AMDRyzenMaster.Device.OverclockingMode.OC_MODE_DISABLED;

            public bool StartTest(Profile.CpuData cpu)
            {
                TestParams = (100, 10);

                if (!Info.IsOverclockable)
                    return true;

                var mode = ConvertApplyMode(cpu, (ushort)CpuOcSettings.AutoOverclockingLevels[(int)cpu.AutoOverclockingLevel].Offset);
                if (mode != AMDRyzenMaster.Device.OverclockingMode.PerCoreFixedVoltage)
                    return true;

                if (_pmTable.Data.eMode == AMDRyzenMaster.Device.OverclockingMode.OC_MODE_DISABLED)
                    return false;

                TestParams = (300, 1);

                return ApplySetting(mode, cpu, JsonProfiles.Last().Setting,
                    (ushort)CpuOcSettings.AutoOverclockingLevels[(int)cpu.AutoOverclockingLevel].Offset, out _);
            }

            public void StopTest()
            {
                ActivateProfile(ProfileManager._profiles.Find(p => p.Id == ActiveProfile.Id), out _);
            }

            public void ReportProgress(ref int percentage, out bool result)
            {
                System.Threading.Thread.Sleep(TestParams.Interval);
                percentage += TestParams.Offset;
                result = true;
            }

            [DataContract]
            public sealed class JsonProfile
            {
                [DataMember(Name = "id")]
                public Guid Id { get; set; } = Guid.NewGuid();

                [DataMember(Name = "name")]
                public string Name { get; set; } = string.Empty;

                [DataMember(Name = "ryzen")]
                public RyzenSetting Setting { get; set; } = new();

                [DataContract]
                public sealed class RyzenSetting
                {
                    [DataMember(Name = "ppt")]
                    public uint Ppt { get; set; }

                    [DataMember(Name = "tdc")]
                    public uint Tdc { get; set; }

                    [DataMember(Name = "edc")]
                    public uint Edc { get; set; }

                    [DataMember(Name = "curve_offset")]
                    public int CurveOffset { get; set; }

                    [DataMember(Name = "pbo_scalar")]
                    public uint PboScalar { get; set; } = 1;
                }
            }

            [DataContract]
            private sealed class RyzenConfigFile
            {
                [DataMember(Name = "predefined_profiles")]
                public JsonProfile[] JsonProfiles { get; set; } = Array.Empty<JsonProfile>();
            }

            [DataContract]
            private sealed class CustomConfigFile
            {
                [DataMember(Name = "custom_profile")]
                public JsonProfile CustomProfile { get; set; }
            }
        }
    }
}
