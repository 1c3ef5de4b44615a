using Intel.Overclocking.SDK.Tuning;
using static OCControl.Contracts.Overclocking;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography;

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
                    (ushort)CpuOcSettings.AutoOverclockingLevels[(int)cpu.AutoOverclockingLevel].Offset, out var burnTest);
            }

            public void StopTest()
            {
                ActivateProfile(ProfileManager._profiles.Find(p => p.Id == ActiveProfile.Id), out var __);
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

        private sealed class AmdGpuTuner7 : IGpuTuner
        {
            private readonly AMDDisplayLibrary.Library _lib;
            private readonly AMDDisplayLibrary.AdapterInfo _adapter;
            private readonly int _gpuIndex;
            private readonly AmdGpuInfo7 _info;

            public AmdGpuTuner7(AMDDisplayLibrary.Library lib, AMDDisplayLibrary.AdapterInfo adapter, int gpuIndex)
            {
                var info = new AmdGpuInfo7(lib, adapter);
                _lib = lib;
                _adapter = adapter;
                _gpuIndex = gpuIndex;
                _info = info;
            }

            public GpuInfo Info => _info;

            public bool ActivateProfile(Profile profile)
            {
                return !_info.IsOverclockable;
            }

            public bool IsValid(Profile.GpuData gpu)
            {
                return gpu is not null;
            }

            public bool StartTest(Profile.GpuData gpu)
            {
                return !_info.IsOverclockable;
            }

            public void StopTest()
            {
            }

            public void ReportProgress(ref int percentage, out bool result)
            {
                System.Threading.Thread.Sleep(100);
                percentage += 10;
                result = true;
            }
        }

        private sealed class AmdGpuTuner8 : IGpuTuner
        {
            private readonly AMDDisplayLibrary.Library _lib;
            private readonly AMDDisplayLibrary.AdapterInfo _adapter;
            private readonly int _gpuIndex;
            private readonly AmdGpuInfo8 _info;

            public AmdGpuTuner8(AMDDisplayLibrary.Library lib, AMDDisplayLibrary.AdapterInfo adapter, int gpuIndex)
            {
                var info = new AmdGpuInfo8(lib, adapter);
                _lib = lib;
                _adapter = adapter;
                _gpuIndex = gpuIndex;
                _info = info;
            }

            public GpuInfo Info => _info;

            public bool ActivateProfile(Profile profile)
            {
                return !_info.IsOverclockable;
            }

            public bool IsValid(Profile.GpuData gpu)
            {
                return gpu is not null;
            }

            public bool StartTest(Profile.GpuData gpu)
            {
                return !_info.IsOverclockable;
            }

            public void StopTest()
            {
            }

            public void ReportProgress(ref int percentage, out bool result)
            {
                System.Threading.Thread.Sleep(100);
                percentage += 10;
                result = true;
            }
        }

        [DataContract]
        private sealed class CpuConfigFile
        {
            [DataMember(Name = "version")]
            public int Version { get; set; }

            [DataMember(Name = "platform")]
            public string Platform { get; set; } = string.Empty;

            [DataMember(Name = "processor")]
            public string Processor { get; set; } = string.Empty;

            [DataMember(Name = "predefined_profiles")]
            public Profile[] PredefinedProfiles { get; set; } = Array.Empty<Profile>();

            [DataMember(Name = "custom_profile_settings")]
            public OcSettings.Cpu OcSettings { get; set; } = new();
        }

        [DataContract]
        private sealed class GpuConfigFile
        {
            [DataMember(Name = "version")]
            public int Version { get; set; }

            [DataMember(Name = "platform")]
            public string Platform { get; set; } = string.Empty;

            [DataMember(Name = "processor")]
            public string Processor { get; set; } = string.Empty;

            [DataMember(Name = "dgpu_whitelist")]
            public SupportedGpu[] SupportedGpus { get; set; } = Array.Empty<SupportedGpu>();

            [DataMember(Name = "oc_list")]
            public OverclockableGpu[] OverclockableGpus { get; set; } = Array.Empty<OverclockableGpu>();

            [DataMember(Name = "gpus")]
            public Gpu[] Gpus { get; set; } = Array.Empty<Gpu>();

            [DataContract]
            public sealed class Gpu
            {
                [DataMember(Name = "name")]
                public string Name { get; set; } = string.Empty;

                [DataMember(Name = "id")]
                public string DeviceId { get; set; } = string.Empty;

                [DataMember(Name = "platforms")]
                public Platform[] Platforms { get; set; } = Array.Empty<Platform>();

                [DataContract]
                public sealed class Platform
                {
                    [DataMember(Name = "name")]
                    public string Name { get; set; } = string.Empty;

                    [DataMember(Name = "oc1")]
                    public OcData Oc1 { get; set; } = new();

                    [DataMember(Name = "oc2")]
                    public OcData Oc2 { get; set; } = new();

                    [DataMember(Name = "custom")]
                    public OcSettings.Gpu OcSettings { get; set; } = new();

                    [DataContract]
                    public sealed class OcData
                    {
                        [DataMember(Name = "gpu_clock_offset")]
                        public int GpuClockOffset { get; set; }

                        [DataMember(Name = "mem_clock_offset")]
                        public int MemClockOffset { get; set; }

                        [DataMember(Name = "power_limit")]
                        public int PowerLimit { get; set; }

                        [DataMember(Name = "thermal_limit")]
                        public int ThermalLimit { get; set; }
                    }
                }
            }

            [DataContract]
            public sealed class SupportedGpu
            {
                [DataMember(Name = "platforms")]
                public string[] Platforms { get; set; } = Array.Empty<string>();

                [DataMember(Name = "device_id_list")]
                public string[] DeviceIds { get; set; } = Array.Empty<string>();
            }

            [DataContract]
            public sealed class OverclockableGpu
            {
                [DataMember(Name = "platforms")]
                public string[] Platforms { get; set; } = Array.Empty<string>();

                [DataMember(Name = "device_id_whitelist")]
                public string[] AllowedDeviceIds { get; set; } = Array.Empty<string>();

                [DataMember(Name = "device_id_blacklist")]
                public string[] DeniedDeviceIds { get; set; } = Array.Empty<string>();
            }
        }

        [DataContract]
        private sealed class CustomProfileFile
        {
            [DataMember(Name = "platform")]
            public string Platform { get; set; } = string.Empty;

            [DataMember(Name = "processor")]
            public string Processor { get; set; } = string.Empty;

            [DataMember(Name = "display_adapters")]
            public DisplayAdapter[] DisplayAdapters { get; set; } = Array.Empty<DisplayAdapter>();

            [DataMember(Name = "active_profile")]
            public ProfileId ActiveProfile { get; set; } = new() { Id = DefaultProfileId };

            [DataMember(Name = "custom_profiles")]
            public Profile[] CustomProfiles { get; set; } = Array.Empty<Profile>();

            [DataContract]
            public sealed class DisplayAdapter
            {
                [DataMember(Name = "name")]
                public string Name { get; set; } = string.Empty;

                [DataMember(Name = "device_id")]
                public string DeviceId { get; set; } = string.Empty;
            }
        }

        [DataContract]
        private sealed class SignatureFile
        {
            [DataMember(Name = "signed_files")]
            public SignedFile[] SignedFiles { get; set; } = Array.Empty<SignedFile>();

            [DataContract]
            public sealed class SignedFile
            {
                [DataMember(Name = "filename")]
                public string Name { get; set; } = string.Empty;

                [DataMember(Name = "signature")]
                public string Signature { get; set; } = string.Empty;
            }
        }

        [DataContract]
        private sealed class VersionFile
        {
            [DataMember(Name = "items")]
            public Item[] Items { get; set; } = Array.Empty<Item>();

            [DataContract]
            public sealed class Item
            {
                [DataMember(Name = "version")]
                public int Version { get; set; }

                [DataMember(Name = "platform")]
                public string Platform { get; set; } = string.Empty;

                [DataMember(Name = "processor")]
                public string Processor { get; set; } = string.Empty;
            }
        }

        public static class Downloader
        {
            public static int ProgressPercentage { get; private set; } = 100;
            public static bool Result { get; private set; } = true;
            public static bool IsDownloading => ProgressPercentage < 100;

            public static bool Start()
            {
                if (IsDownloading)
                    return true;

                ProgressPercentage = 1;
                Result = true;

                using (var client = new WebClient())
                {
                    var tempPath = Path.ChangeExtension(CompressedProfilePath, "tmp");
                    client.DownloadProgressChanged += (sender, e) => ProgressPercentage = Math.Max(e.ProgressPercentage, 1);
                    client.DownloadFileCompleted += (sebder, e) =>
                    {
                        Result = (!e.Cancelled && e.Error == null);
                        if (Result == true)
                        {
                            lock (CompressedProfilePath)
                            {
                                try { File.Delete(CompressedProfilePath); } catch { }
                                try { File.Move(tempPath, CompressedProfilePath); } catch { Result = false; }
                            }
                        }
                        ProgressPercentage = 100;
                    };

                    try
                    {
                        Directory.CreateDirectory(ProfileDirectoryPath);
                        client.DownloadFileAsync(new Uri(ProfileFileUrl), tempPath);
                    }
                    catch
                    {
                        Result = false;
                        ProgressPercentage = 100;
                        return false;
                    }
                }
                return true;
            }
        }

        private sealed partial class IntelCpuTuner : ICpuTuner
        {
            private readonly Intel.Overclocking.SDK.IIntelOverclockingLibrary _lib;
            private readonly IntelCpuInfo _info;
            private readonly ClientTuningProposal[] _allPCoreDelta;
            private readonly ClientTuningProposal[] _perPCoreDelta;
            private bool _perCoreTunable = false;
            private Action<(List<ClientTuningProposal> tuningProposal,
                List<ClientTuningProposalResult> tuningProposalResult)> OnPropose;

            private JsonProfile[] JsonProfiles { get; set; }

            private bool IsControlTunable(uint controlId) => _tunableControlIDs.Contains(controlId);

            private bool AllowOc(uint controlId) => IsControlTunable(controlId);
        }
    }
}
