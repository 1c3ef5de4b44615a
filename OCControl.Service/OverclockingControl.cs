using System;
using System.IO;
using System.Linq;
using System.Management;
using static OCControl.Contracts.Overclocking;
using PM = OCControl.Services.Overclocking.ProfileManager;

namespace OCControl.Services
{
    public class OverclockingControl : IOverclockingControl
    {
        private static bool _isUndersizedPowerAdapterCleared;

        // The BIOS's PowerInformation reports the adapter status; 2: the adapter gives less than the platform needs.
        private static bool IsUndersizedPowerAdapter => !_isUndersizedPowerAdapterCleared && Cyberel.PowerInformation.PowerAdapterStatus == 2;

        private static bool Done(Action action)
        {
            action();
            return true;
        }

        private static bool GetWmiValue(string className, string propertyName, out long value)
        {
            value = 0;
            using (var searcher = new ManagementClass(className))
            using (var instances = searcher.GetInstances())
            {
                foreach (var instance in instances)
                {
                    value = Convert.ToInt64(instance.Properties[propertyName].Value);
                    return true;
                }
            }
            return false;
        }

        public (bool, SystemInfo) GetSystemInfo()
        {
            var cpu = PM.CpuInfo;
            return (true, new SystemInfo
            {
                Name = Cyberel.Platform.Name,
                Manufacturer = Cyberel.Platform.Manufacturer,
                MaxProfiles = PM.MaxProfiles,
                IsMemoryOverclockable = cpu.Memory.IsOverclockable,
                MemoryProfileCount = PM.MemoryProfileCount,
                Cpu = new SystemInfo.CpuInfo
                {
                    Name = Cyberel.Processor.Name,
                    Manufacturer = Cyberel.Processor.Manufacturer,
                    CoreCount = Cyberel.Processor.CoreCount,
                    EnabledCoreCount = Cyberel.Processor.EnabledCoreCount,
                    LogicalProcessorCount = Cyberel.Processor.LogicalProcessorCount,
                    IsOverclockable = cpu.IsOverclockable,
                    IsTunable = cpu.IsTunable,
                    MaxFrequency = cpu.MaxFrequency,
                    FrequencyStep = cpu.FrequencyStep,
                    VoltageStep = cpu.VoltageStep,
                    VoltageOffsetStep = cpu.VoltageOffsetStep,
                    VoltageValues = cpu.VoltageValues
                },
                Gpus = PM.GpuInfo.Select((g, i) =>
                {
                    g.GetFanSpeedInfo(out int rpmMin, out int rpmMax, out int percentMin, out int percentMax);
                    return new SystemInfo.GpuInfo
                    {
                        Name = PM.GetGpuDisplayName(i),
                        Manufacturer = g.Manufacturer,
                        DeviceId = g.DeviceId,
                        CoreCount = g.CoreCount,
                        IsOverclockable = g.IsOverclockable,
                        MaxFrequency = g.MaxFrequency,
                        MinFanSpeedRpm = rpmMin,
                        MaxFanSpeedRpm = rpmMax,
                        MinFanSpeedPercent = percentMin,
                        MaxFanSpeedPercent = percentMax
                    };
                }).ToArray(),
                Xmps = cpu.Memory.Xmp.Select(x => new SystemInfo.XmpInfo
                {
                    Frequency = x.Frequency,
                    Voltage = x.Voltage,
                    tCL = x.tCL,
                    tRCD = x.tRCD,
                    tRP = x.tRP,
                    tRAS = x.tRAS
                }).ToArray()
            });
        }

        public (bool, OcSettings.Cpu) GetCpuConfig() => (true, PM.CpuOcSettings);

        public (bool, OcSettings.Gpu[]) GetGpuConfig() => (true, PM.GpuOcSettings);

        public (bool, SystemState) GetSystemState()
        {
            return (true, new SystemState
            {
                IsRebootRequired = PM.IsRebootRequired,
                IsBiosReset = PM.BiosResetState,
                IsBiosUiEnabled = Cyberel.IsBiosUiEnabled,
                IsFailsafeTriggered = PM.IsFailsafeTriggered,
                IsInvalidPredefinedProfile = PM.IsInvalidPredefinedProfile,
                IsInvalidCustomProfile = PM.IsInvalidCustomProfile,
                IsInvalidOcMode = PM.IsInvalidOcMode,
                IsManualModeDisabled = PM.IsManualModeDisabled,
                IsCpuChanged = PM.IsCpuChanged,
                IsGpuChanged = PM.IsGpuChanged,
                IsUndersizedPowerAdapter = IsUndersizedPowerAdapter,
                Testing = new SystemState.TestState
                {
                    Progress = PM.Stressor.ProgressPercentage,
                    Result = PM.Stressor.Result,
                    Errors = new SystemState.TestState.Error
                    {
                        IsUserAbort = PM.Stressor.Error == PM.Stressor.ErrorCodes.UserAbort,
                        IsIncompatibleMode = PM.Stressor.Error == PM.Stressor.ErrorCodes.IncompatibleMode
                    }
                },
                Downloading = new SystemState.DownloadState
                {
                    Progress = PM.Downloader.ProgressPercentage,
                    Result = PM.Downloader.Result
                },
                ActiveProfileId = PM.ActiveProfile.Id.ToString()
            });
        }

        public bool ClearBiosResetState() => Done(PM.ClearBiosResetState);

        public bool ClearFailsafeState() => Done(PM.ClearFailsafeState);

        public bool ClearInvalidCustomProfileState() => Done(PM.ClearInvalidCustomProfileState);

        public bool ClearInvalidOcModeState() => Done(PM.ClearInvalidOcModeState);

        public bool ClearCpuChangedState() => Done(PM.ClearCpuChangedState);

        public bool ClearGpuChangedState() => Done(PM.ClearGpuChangedState);

        public bool ClearUndersizedPowerAdapterState() => Done(() => _isUndersizedPowerAdapterCleared = true);

        public bool Reboot()
        {
            using (var os = new ManagementClass(new ManagementScope(@"root\cimv2", new ConnectionOptions { EnablePrivileges = true }), new ManagementPath("Win32_OperatingSystem"), null))
            using (var instances = os.GetInstances())
            {
                foreach (ManagementObject instance in instances)
                {
                    return Convert.ToUInt32(instance.InvokeMethod("Reboot", null, null)["ReturnValue"]) == 0;
                }
            }
            return false;
        }

        public (bool, Profile[]) GetProfiles() => (true, PM.Profiles);

        public bool DownloadProfiles() => PM.Downloader.Start();

        public bool RefreshProfiles() => PM.RefreshProfilesSettings();

        public bool AddProfile(Profile profile) => PM.AddProfile(profile);

        public bool UpdateProfile(Profile profile) => PM.UpdateProfile(profile);

        public bool RemoveProfile(ProfileId profile) => profile != null && PM.RemoveProfile(profile.Id);

        public (bool, bool) ApplyProfile(ProfileId profile)
        {
            bool rebootRequired = false;
            return (profile != null && PM.ApplyProfile(profile.Id, out rebootRequired), rebootRequired);
        }

        public bool CpuStressTest(Profile.CpuData data) => PM.Stressor.Start(data);

        public bool GpuStressTest(Profile.GpuData data, int gpuIndex) => PM.Stressor.Start(data, gpuIndex);

        public bool CancelStressTest() => Done(PM.Stressor.Abort);

        public (bool, CpuStatus) GetCpuStatus()
        {
            var cpu = PM.CpuInfo;
            bool ok = GetWmiValue("Win32_Processor", "LoadPercentage", out long load);
            return (ok, new CpuStatus
            {
                Name = Cyberel.Processor.Name,
                MaxFrequency = cpu.MaxFrequency,
                Frequency = cpu.Frequency,
                Voltage = cpu.Voltage,
                Temperature = cpu.Temperature,
                Utilization = (int)load,
                Power = cpu.Power
            });
        }

        public (bool, GpuStatus[]) GetGpuStatus()
        {
            return (true, PM.GpuInfo.Select((g, i) => new GpuStatus
            {
                Name = PM.GetGpuDisplayName(i),
                DeviceId = g.DeviceId,
                MaxFrequency = g.MaxFrequency,
                Frequency = g.Frequency,
                Voltage = g.Voltage,
                Temperature = g.Temperature,
                Utilization = g.Utilization,
                Power = g.Power,
                PowerUnit = g.PowerUnit,
                MemoryFrequency = g.MemoryFrequency,
                FanSpeedPercent = g.FanSpeedPercent,
                FanSpeedRpm = g.FanSpeedRpm
            }).ToArray());
        }

        public (bool, MemoryStatus) GetMemoryStatus()
        {
            var memory = PM.CpuInfo.Memory;
            bool ok = GetWmiValue("Win32_OperatingSystem", "TotalVisibleMemorySize", out long totalKb)
                    & GetWmiValue("Win32_OperatingSystem", "FreePhysicalMemory", out long freeKb);
            return (ok, new MemoryStatus
            {
                MaxFrequency = memory.MaxFrequency,
                Frequency = memory.Frequency,
                Voltage = memory.Voltage,
                tCL = memory.tCL,
                tRCD = memory.tRCD,
                tRP = memory.tRP,
                tRAS = memory.tRAS,
                Utilization = totalKb > 0 ? (int)Math.Round(100m * (totalKb - freeKb) / totalKb) : 0,
                TotalBytes = totalKb * 1024,
                AvailableBytes = freeKb * 1024
            });
        }

        public (bool, DiskStatus[]) GetDiskStatus()
        {
            return (true, DriveInfo.GetDrives().Where(d => d.DriveType == DriveType.Fixed && d.IsReady).Select(d => new DiskStatus
            {
                Name = d.Name,
                VolumeLabel = d.VolumeLabel,
                TotalSize = d.TotalSize,
                TotalFreeSpace = d.TotalFreeSpace
            }).ToArray());
        }
    }
}
