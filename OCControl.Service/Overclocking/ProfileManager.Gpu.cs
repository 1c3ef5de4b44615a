/*
 * Discovers discrete GPUs through Intel Level Zero, NVIDIA NvAPI and AMD ADL and stores them in
 * _gpuTuners. It then shapes them with the signed GPU config file that ReadGpuConfigFile reads.
 * The config supplies display names, removes GPUs not listed for this platform, disables
 * overclocking for denied devices, and provides per-GPU OcSettings and the offsets for the
 * predefined profiles. Where the config leaves values out, hardware-reported limits fill them and
 * three-tier risk ranges are derived. Every step indexes _gpuTuners by position, so names,
 * settings and profile arrays line up with the list only if they are built after its last change.
 */
using static OCControl.Services.Cyberel;
using static OCControl.Contracts.Overclocking;
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;

namespace OCControl.Services.Overclocking
{
    internal static partial class ProfileManager
    {
        /// <summary>
        /// Rebuilds _gpuTuners from scratch by probing Intel, then NVIDIA, then AMD, and gives each
        /// tuner its list position as its index. An exception from any vendor clears the whole
        /// list, so no partial set survives.
        /// </summary>
        private static void InitGpuTuners()
        {
            void InitIntel()
            {
                var lib = new LevelZeroAPI.Library();
                if (lib.Initialize() && lib.ZeDriverGet(out var drivers) == LevelZeroAPI.ZeResult.Success)
                {
                    foreach (var drv in drivers)
                    {
                        if (lib.ZeDeviceGet(drv, out var devices) == LevelZeroAPI.ZeResult.Success)
                        {
                            foreach (var dev in devices)
                            {
                                // Only GPU-type devices without the Integrated flag are taken.
                                if (lib.ZeDeviceGetProperties(dev, out var props) == LevelZeroAPI.ZeResult.Success
                                 && props.type == LevelZeroAPI.ZeDeviceType.GPU
                                 && (props.flags & LevelZeroAPI.ZeDeviceProperty.Integrated) != LevelZeroAPI.ZeDeviceProperty.Integrated)
                                {
                                    _gpuTuners.Add(new IntelGpuTuner(lib, LevelZeroAPI.ZesDeviceHandle.FromZeDeviceHandle(dev), _gpuTuners.Count));
                                }
                            }
                        }
                    }
                }
            }
            void InitNvidia()
            {
                var lib = new NvAPI.Library();
                if (lib.Initialize())
                {
                    for (int i = 0; i < lib.GetPhysicalGpuCount(); ++i)
                    {
                        // An NVIDIA GPU is kept only when both the info and type queries succeed,
                        // the GPU is not external, and its type is DGpu.
                        if (lib.GPU_GetGPUInfo(i, out var nvGpuInfo) == NvAPI.NvAPIStatus.OK
                         && !nvGpuInfo.externalGpu
                         && lib.GPU_GetGPUType(i, out var gpuType) == NvAPI.NvAPIStatus.OK
                         && gpuType == NvAPI.NvGpuType.DGpu)
                        {
                            _gpuTuners.Add(new NvidiaGpuTuner(lib, i, _gpuTuners.Count));
                        }
                    }
                }
            }
            void InitAmd()
            {
                var lib = new AMDDisplayLibrary.Library();
                if (lib.Initialize() && lib.Adapter_AdapterInfo_Get(out var adapters) == AMDDisplayLibrary.ADLResults.ADL_OK)
                {
                    foreach (var adapter in adapters)
                    {
                        // An AMD adapter is skipped when a tuner already exists on its bus number,
                        // including one found by the earlier Intel or NVIDIA probing. It is also
                        // skipped unless it has vendorId 1002, both the overdrive caps and ASIC
                        // family queries succeed, and bit 0 of the family is set.
                        if (adapter.exist
                         && adapter.vendorId == 1002
                         && _gpuTuners.FindIndex(g => g.Info.BusNumber == adapter.busNumber) == -1
                         && lib.Overdrive_Caps(adapter.adapterIndex, out _, out _, out int adlVer) == AMDDisplayLibrary.ADLResults.ADL_OK
                         && lib.Adapter_ASICFamilyType_Get(adapter.adapterIndex, out var asicFamilyType, out _) == AMDDisplayLibrary.ADLResults.ADL_OK
                         && ((int)asicFamilyType & 1) == 1)
                        {
                            // Only overdrive versions 7 and 8 have a tuner class; any other
                            // version leaves the adapter out.
                            switch (adlVer)
                            {
                                case 7:
                                    _gpuTuners.Add(new AmdGpuTuner7(lib, adapter, _gpuTuners.Count));
                                    break;
                                case 8:
                                    _gpuTuners.Add(new AmdGpuTuner8(lib, adapter, _gpuTuners.Count));
                                    break;
                            }
                        }
                    }
                }
            }
            _gpuTuners.Clear();
            try
            {
                InitIntel();
                InitNvidia();
                InitAmd();
            }
            catch (Exception ex)
            {
                _gpuTuners.Clear();
                Logger.WriteEntry(ex.ToString());
            }
        }

        /// <summary>
        /// Returns the parsed config only when _signer accepts the file's signature. A bad
        /// signature or any I/O or parse error is logged and yields null, so every caller must
        /// handle null.
        /// </summary>
        private static GpuConfigFile ReadGpuConfigFile()
        {
            try
            {
                using var stream = new FileStream(GpuConfigPath, FileMode.Open, FileAccess.Read, FileShare.None);
                if (_signer.Verify(stream))
                {
                    // Verify has consumed the stream, so it is rewound before deserializing.
                    stream.Position = 0;
                    return (GpuConfigFile)new DataContractJsonSerializer(typeof(GpuConfigFile)).ReadObject(stream);
                }
                else
                {
                    Logger.WriteEntry("Invalid Signature Detected (" + GpuConfigPath + ")");
                }
            }
            catch (Exception ex)
            {
                Logger.WriteEntry(ex.ToString());
            }

            return null;
        }

        /// <summary>
        /// Builds one display name per tuner. The config's name comes from the GPU with the same
        /// device id, using this machine's platform entry or else the first platform. A null
        /// config, an unknown device or missing settings throws inside the try and leaves the slot
        /// null, and the tuner's own name then fills it.
        /// </summary>
        private static void LoadGpuDisplayNames()
        {
            var configFile = ReadGpuConfigFile();

            _gpuDisplayNames = new string[_gpuTuners.Count];

            for (int i = 0; i < _gpuTuners.Count; ++i)
            {
                try
                {
                    var gpu = configFile.Gpus.FirstOrDefault(g => g.DeviceId.Equals(_gpuTuners[i].Info.DeviceId, StringComparison.InvariantCultureIgnoreCase));
                    var setting = gpu.Platforms.FirstOrDefault(p => Platform.IsSame(p.Name))?.OcSettings
                               ?? gpu.Platforms[0].OcSettings;
                    _gpuDisplayNames[i] = setting.DisplayName;
                }
                catch { }
                if (string.IsNullOrEmpty(_gpuDisplayNames[i]))
                    _gpuDisplayNames[i] = _gpuTuners[i].Info.Name;
            }
        }

        /// <summary>
        /// Returns false only when some GPU is overclockable but the config cannot be read. Even
        /// then, every predefined profile already holds an empty GpuData for each tuner.
        /// </summary>
        private static bool LoadGpuOcSettings()
        {
            // Gives every profile one default GpuData per tuner first, so the profile arrays match
            // the tuner list even on the early returns.
            for (int i = 0; i < PredefinedProfiles.Length; ++i)
            {
                PredefinedProfiles[i].Gpus = new Profile.GpuData[_gpuTuners.Count];
                for (int j = 0; j < PredefinedProfiles[i].Gpus.Length; ++j)
                    PredefinedProfiles[i].Gpus[j] = new Profile.GpuData();
            }
            // When nothing is overclockable, the empty entries stand and the config is never read.
            if (_gpuTuners.Exists(g => g.Info.IsOverclockable) is false)
                return true;

            var configFile = ReadGpuConfigFile();
            // Overlays a profile's GPU entries with the config's Oc1 or Oc2 block, taken from this
            // platform's entry or else the first platform. Only nonzero fields override, so a zero
            // keeps the baseline value, and GPUs with no config entry keep all their baseline
            // values.
            void GpuOcData(Profile profile, bool oc1)
            {
                for (int i = 0; i < profile.Gpus.Length; ++i)
                {
                    var gpu = configFile.Gpus.FirstOrDefault(g => g.DeviceId.Equals(_gpuTuners[i].Info.DeviceId, StringComparison.InvariantCultureIgnoreCase));
                    if (gpu is not null)
                    {
                        var platform0 = gpu.Platforms[0];
                        var platform = gpu.Platforms.FirstOrDefault(p => Platform.IsSame(p.Name));
                        var oc = platform is not null 
                               ? oc1 ? platform.Oc1 : platform.Oc2 
                               : oc1 ? platform0.Oc1 : platform0.Oc2;
                        
                        if (oc is not null && oc.GpuClockOffset != 0) profile.Gpus[i].GpuClockOffset = oc.GpuClockOffset;
                        if (oc is not null && oc.MemClockOffset != 0) profile.Gpus[i].MemClockOffset = oc.MemClockOffset;
                        if (oc is not null && oc.PowerLimit     != 0) profile.Gpus[i].PowerLimit     = oc.PowerLimit;
                        if (oc is not null && oc.ThermalLimit   != 0) profile.Gpus[i].ThermalLimit   = oc.ThermalLimit;
                    }
                }
            }

            // The local function above captures configFile but is only called after this check.
            if (configFile is null) return false;
            var gpuOcData = new Profile.GpuData[_gpuTuners.Count];
            GpuOcSettings = new OcSettings.Gpu[_gpuTuners.Count];
            for (int i = 0; i < _gpuTuners.Count; ++i)
            {
                // Hardware limits reported by the tuner, used only to fill in what the config
                // leaves out.
                _gpuTuners[i].Info.GetGpuClockInfo(out int gpuClockMinOffset, out int gpuClockMaxOffset);
                _gpuTuners[i].Info.GetMemClockInfo(out int memClockMinOffset, out int memClockMaxOffset);
                _gpuTuners[i].Info.GetPowerLimitInfo(out int powerLimitDefault, out int powerLimitMin, out int powerLimitMax);
                _gpuTuners[i].Info.GetThermalLimitInfo(out int thermalLimitDefault, out int thermalLimitMin, out int thermalLimitMax);

                var gpu = configFile.Gpus.FirstOrDefault(g => g.DeviceId.Equals(_gpuTuners[i].Info.DeviceId, StringComparison.InvariantCultureIgnoreCase));
                if (gpu is not null)
                {
                    var setting = gpu.Platforms.FirstOrDefault(p => Platform.IsSame(p.Name))?.OcSettings
                               ?? gpu.Platforms[0].OcSettings;
                    // A non-null setting is copied through a JSON round trip, so later edits to
                    // GpuOcSettings do not change the config object.
                    if (setting is not null)
                        GpuOcSettings[i] = Json.Parse<OcSettings.Gpu>(Json.Stringify(setting));
                }
                if (GpuOcSettings[i] is null) GpuOcSettings[i] = new OcSettings.Gpu();
                if (string.IsNullOrEmpty(GpuOcSettings[i].DisplayName)) GpuOcSettings[i].DisplayName = _gpuTuners[i].Info.Name;

                if (GpuOcSettings[i].GpuClockOffsetRange is null) GpuOcSettings[i].GpuClockOffsetRange = new OcSettings.Gpu.RiskRange[0];
                // Clock offset tiers split at a tenth and a fifth of the maximum, using integer
                // division. For example, min -500 and max 1000 give [-500,100] risk 1, [100,200]
                // risk 2 and [200,1000] risk 4. Tiers are derived only when the config gives none
                // and the hardware reports a minimum below the maximum.
                if (GpuOcSettings[i].GpuClockOffsetRange.Length == 0 && gpuClockMinOffset < gpuClockMaxOffset)
                {
                    var mid1 = gpuClockMaxOffset / 10;
                    var mid2 = gpuClockMaxOffset / 5;
                    GpuOcSettings[i].GpuClockOffsetRange = new OcSettings.Gpu.RiskRange[]
                    {
                        new OcSettings.Gpu.RiskRange{ Begin = gpuClockMinOffset, End = mid1,              Risk = 1 },
                        new OcSettings.Gpu.RiskRange{ Begin = mid1,              End = mid2,              Risk = 2 },
                        new OcSettings.Gpu.RiskRange{ Begin = mid2,              End = gpuClockMaxOffset, Risk = 4 }
                    };
                }

                if (GpuOcSettings[i].MemClockOffsetRange is null) GpuOcSettings[i].MemClockOffsetRange = new OcSettings.Gpu.RiskRange[0];
                // Memory offset tiers use the same tenth and fifth split of the maximum.
                if (GpuOcSettings[i].MemClockOffsetRange.Length == 0 && memClockMinOffset < memClockMaxOffset)
                {
                    var mid1 = memClockMaxOffset / 10;
                    var mid2 = memClockMaxOffset / 5;
                    GpuOcSettings[i].MemClockOffsetRange = new OcSettings.Gpu.RiskRange[]
                    {
                        new OcSettings.Gpu.RiskRange{ Begin = memClockMinOffset, End = mid1,               Risk = 1 },
                        new OcSettings.Gpu.RiskRange{ Begin = mid1,              End = mid2,               Risk = 2 },
                        new OcSettings.Gpu.RiskRange{ Begin = mid2,              End = memClockMaxOffset,  Risk = 4 }
                    };
                }

                // A zero default counts as unset and takes the hardware default, which also
                // anchors the tier split below.
                if (GpuOcSettings[i].PowerLimitDefault == 0) GpuOcSettings[i].PowerLimitDefault = powerLimitDefault;
                if (GpuOcSettings[i].PowerLimitRange is null) GpuOcSettings[i].PowerLimitRange = new OcSettings.Gpu.RiskRange[0];
                if (GpuOcSettings[i].PowerLimitRange.Length == 0 && powerLimitMin < powerLimitMax)
                {
                    // Power tiers split the span above the default into thirds. For example,
                    // default 100 and max 130 give mid1 = 30/3+100 = 110 and mid2 = 60/3+100 =
                    // 120; the first tier starts at the hardware minimum.
                    var mid1 = (powerLimitMax - GpuOcSettings[i].PowerLimitDefault) / 3 + GpuOcSettings[i].PowerLimitDefault;
                    var mid2 = (powerLimitMax - GpuOcSettings[i].PowerLimitDefault) * 2 / 3 + GpuOcSettings[i].PowerLimitDefault;
                    GpuOcSettings[i].PowerLimitRange = new OcSettings.Gpu.RiskRange[]
                    {
                        new OcSettings.Gpu.RiskRange{ Begin = powerLimitMin, End = mid1,          Risk = 1 },
                        new OcSettings.Gpu.RiskRange{ Begin = mid1,          End = mid2,          Risk = 2 },
                        new OcSettings.Gpu.RiskRange{ Begin = mid2,          End = powerLimitMax, Risk = 4 }
                    };
                }

                if (GpuOcSettings[i].ThermalLimitDefault == 0) GpuOcSettings[i].ThermalLimitDefault = thermalLimitDefault;
                if (GpuOcSettings[i].ThermalLimitRange is null) GpuOcSettings[i].ThermalLimitRange = new OcSettings.Gpu.RiskRange[0];
                if (GpuOcSettings[i].ThermalLimitRange.Length == 0 && thermalLimitMin < thermalLimitMax)
                {
                    // Thermal tiers use the same split into thirds above the default as the power
                    // tiers.
                    var mid1 = (thermalLimitMax - GpuOcSettings[i].ThermalLimitDefault) / 3 + GpuOcSettings[i].ThermalLimitDefault;
                    var mid2 = (thermalLimitMax - GpuOcSettings[i].ThermalLimitDefault) * 2 / 3 + GpuOcSettings[i].ThermalLimitDefault;
                    GpuOcSettings[i].ThermalLimitRange = new OcSettings.Gpu.RiskRange[]
                    {
                        new OcSettings.Gpu.RiskRange{ Begin = thermalLimitMin, End = mid1,            Risk = 1 },
                        new OcSettings.Gpu.RiskRange{ Begin = mid1,            End = mid2,            Risk = 2 },
                        new OcSettings.Gpu.RiskRange{ Begin = mid2,            End = thermalLimitMax, Risk = 4 }
                    };
                }

                // The baseline profile entry is enabled when the tuner is overclockable and
                // carries the settings' default values.
                gpuOcData[i] = new Profile.GpuData
                {
                    IsEnabled      = _gpuTuners[i].Info.IsOverclockable,
                    GpuClockOffset = GpuOcSettings[i].GpuClockOffsetDefault,
                    MemClockOffset = GpuOcSettings[i].MemClockOffsetDefault,
                    PowerLimit     = GpuOcSettings[i].PowerLimitDefault,
                    ThermalLimit   = GpuOcSettings[i].ThermalLimitDefault
                };
            }
            // Serializing once and parsing once per profile gives each predefined profile its own
            // GpuData objects, so the overlay below changes only that profile.
            string json = Json.Stringify(gpuOcData);
            foreach (var profile in PredefinedProfiles)
                profile.Gpus = Json.Parse<Profile.GpuData[]>(json);
            // Profile 0 keeps the baseline, profile 1 gets the Oc1 overlay, and every later
            // profile gets Oc2.
            for (int i = 1; i < PredefinedProfiles.Length; ++i)
                GpuOcData(PredefinedProfiles[i], i == 1);
            return true;
        }

        /// <summary>
        /// Removes tuners whose device id is absent from the first SupportedGpus entry that lists
        /// this platform. If no entry lists the platform, or the config cannot be read, nothing is
        /// removed.
        /// </summary>
        private static void RemoveExternalGpu()
        {
            var configFile = ReadGpuConfigFile();
            bool IsExternalGpu(string deviceId)
            {
                foreach (var gpu in configFile.SupportedGpus)
                {
                    if (Array.Exists(gpu.Platforms, p => Platform.IsSame(p)))
                        return gpu.DeviceIds.Contains(deviceId) is false;
                }
                return false;
            }
            if (configFile is null) return;
            // The index advances only when nothing was removed, because RemoveAt shifts the next
            // tuner into slot i.
            for (int i = 0; i < _gpuTuners.Count;)
            {
                if (IsExternalGpu(_gpuTuners[i].Info.DeviceId))
                    _gpuTuners.RemoveAt(i);
                else
                    ++i;
            }
        }

        /// <summary>
        /// Turns off overclocking per tuner using the config's OverclockableGpus. Every entry that
        /// lists this platform is checked: a nonempty allow list that lacks the device, or a
        /// nonempty deny list that contains it, disables it. Empty lists impose nothing.
        /// </summary>
        private static void DisableGpuOverclocking()
        {
            var configFile = ReadGpuConfigFile();
            bool IsDisabled(string deviceId)
            {
                foreach (var gpu in configFile.OverclockableGpus)
                {
                    if (Array.Exists(gpu.Platforms, p => Platform.IsSame(p)))
                    {
                        if (gpu.AllowedDeviceIds.Length != 0 && gpu.AllowedDeviceIds.Contains(deviceId) is false) return true;
                        if (gpu.DeniedDeviceIds.Length  != 0 && gpu.DeniedDeviceIds.Contains(deviceId))          return true;
                    }
                }
                return false;
            }
            // With no readable config, or no OverclockableGpus section, all tuners are left as
            // they are.
            if (configFile?.OverclockableGpus is null) return;
            for (int i = 0; i < _gpuTuners.Count; ++i)
                if (IsDisabled(_gpuTuners[i].Info.DeviceId))
                    _gpuTuners[i].Info.DisableOverclocking();
        }
    }
}
