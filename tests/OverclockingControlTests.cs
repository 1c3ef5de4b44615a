using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json.Linq;
using OCControl.Services;
using OCControl.Services.Overclocking;
using Xunit;
using static OCControl.Contracts.Overclocking;

namespace OCControl.Tests
{
    public class OverclockingControlTests
    {
        // An empty archive (no platform configurations), told apart from the shipped one by its comment.
        private static readonly byte[] EmptyZip = { 0x50, 0x4B, 0x05, 0x06, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 4, 0, 0x73, 0x74, 0x75, 0x62 };

        private static Profile Custom(int xmp, int n = 1) => new Profile
        {
            Id = new Guid($"6C1D1B7E-3F43-4C53-9B0C-4B4C8E0D5A1{n}"),
            Name = "Custom",
            Memory = new Profile.MemoryData { IsEnabled = true, Index = xmp }
        };

        private static SystemState State(OverclockingControl oc) => oc.GetSystemState().Item2;

        private static void Wait(Func<bool> done)
        {
            for (int i = 0; i < 300 && !done(); ++i)
                Thread.Sleep(50);
        }

        private static OverclockingControl Start()
        {
            ProfileManager.Initialize();
            return new OverclockingControl();
        }

        [Fact]
        public void SystemInfoAndConfigurationsComeFromTheMachine()
        {
            Sandbox.Run(null, () =>
            {
                var oc = Start();
                var m = Sandbox.Machine;
                var cpu = m["wmi"]["Win32_Processor"][0];
                var gpu = m["gpus"]["nvidia"][0];

                var (ok, info) = oc.GetSystemInfo();
                Assert.True(ok);
                Assert.Equal(((string)m["smbios"]["SystemProductName"], (string)m["smbios"]["SystemManufacturer"], 6, true, (int)m["bios"]["MemoryOCControl"]["0x01"]),
                    (info.Name, info.Manufacturer, info.MaxProfiles, info.IsMemoryOverclockable, info.MemoryProfileCount));
                Assert.Equal(((string)cpu["Name"], (string)cpu["Manufacturer"], (int)cpu["NumberOfCores"], (int)cpu["NumberOfEnabledCore"], (int)cpu["NumberOfLogicalProcessors"], false, 4.6m),
                    (info.Cpu.Name, info.Cpu.Manufacturer, info.Cpu.CoreCount, info.Cpu.EnabledCoreCount, info.Cpu.LogicalProcessorCount, info.Cpu.IsOverclockable, info.Cpu.MaxFrequency));
                var g = info.Gpus.Single();
                Assert.Equal(((string)gpu["name"], "NVIDIA", "10DE 2484 - 1028 0B2A", (int)gpu["coreCount"], false, (decimal)gpu["maxClock"], (int)gpu["fanRpmMax"]),
                    (g.Name, g.Manufacturer, g.DeviceId, g.CoreCount, g.IsOverclockable, g.MaxFrequency, g.MaxFanSpeedRpm));
                Assert.Equal(new[] { 2400m, 3200m, 3000m }, info.Xmps.Select(x => x.Frequency)); // BIOS: clock multiplier × memory multiplier
                Assert.Equal((1.35m, 16, 18, 18, 36), (info.Xmps[1].Voltage, info.Xmps[1].tCL, info.Xmps[1].tRCD, info.Xmps[1].tRP, info.Xmps[1].tRAS));

                // no maker's configuration on this machine: nothing to tune
                var (cpuOk, cpuConfig) = oc.GetCpuConfig();
                var (gpuOk, gpuConfig) = oc.GetGpuConfig();
                Assert.True(cpuOk && gpuOk);
                Assert.Empty(cpuConfig.Frequency);
                Assert.Empty(gpuConfig);
            });
        }

        [Fact]
        public void SystemStateOfTheSampleMachine()
        {
            Sandbox.Run(null, () =>
            {
                var (ok, s) = Start().GetSystemState();

                Assert.True(ok);
                Assert.True(s.IsBiosUiEnabled); // Return_OverclockingReport 0
                Assert.False(s.IsRebootRequired || s.IsBiosReset || s.IsFailsafeTriggered || s.IsInvalidPredefinedProfile || s.IsInvalidCustomProfile
                    || s.IsInvalidOcMode || s.IsManualModeDisabled || s.IsCpuChanged || s.IsGpuChanged || s.IsUndersizedPowerAdapter);
                Assert.Equal((100, true, false, false), (s.Testing.Progress, s.Testing.Result, s.Testing.Errors.IsUserAbort, s.Testing.Errors.IsIncompatibleMode));
                Assert.Equal((100, true), (s.Downloading.Progress, s.Downloading.Result));
                Assert.Equal(ProfileManager.Profiles.Single(p => p.Name == "Off").Id.ToString(), s.ActiveProfileId);
            });
        }

        [Fact]
        public void StatesRaisedAtStartAreCleared()
        {
            Sandbox.Run(null, () =>
            {
                var oc = Start();
                Assert.True(oc.AddProfile(Custom(1)));
                Assert.True(oc.ApplyProfile(Custom(1)).Item1);

                ProfileManager.Initialize(); // the BIOS's OC UI is enabled: a BIOS reset, back to "Off"
                Assert.True(State(oc).IsBiosReset);
                Assert.True(oc.ClearBiosResetState());
                Assert.False(State(oc).IsBiosReset);

                Assert.True(oc.ApplyProfile(Custom(1)).Item1);
                Sandbox.EditMachine(m => m["bios"]["Return_OverclockingReport"] = 0x200); // OC UI disabled
                ProfileManager.Initialize(); // the custom profile is applied again, pending a reboot
                Assert.True(State(oc).IsInvalidOcMode);
                Assert.True(oc.ClearInvalidOcModeState());
                Assert.False(State(oc).IsInvalidOcMode);

                File.AppendAllText(Path.Combine(Path.ChangeExtension(typeof(ProfileManager).Assembly.Location, "Data"), "Profile.json"), " "); // breaks its signature
                ProfileManager.Initialize();
                Assert.True(State(oc).IsInvalidCustomProfile);
                Assert.True(oc.ClearInvalidCustomProfileState());
                Assert.False(State(oc).IsInvalidCustomProfile);
            });
        }

        [Fact]
        public void FailsafeAndUndersizedPowerAdapterAreReportedAndCleared()
        {
            Sandbox.Run(m =>
            {
                m["bios"]["Return_OverclockingReport"] = 0x10000;
                m["bios"]["PowerInformation"]["0x04"] = 2;
            }, () =>
            {
                var oc = Start();
                Assert.True(State(oc).IsFailsafeTriggered && State(oc).IsUndersizedPowerAdapter);

                File.Delete(Sandbox.LogPath);
                Assert.True(oc.ClearFailsafeState());
                Assert.Contains("BIOS Clear_OCFailSafeFlag", Sandbox.LogText);

                Assert.True(oc.ClearUndersizedPowerAdapterState());
                Assert.False(State(oc).IsUndersizedPowerAdapter);
            });
        }

        [Fact]
        public void ChangedCpuAndGpuAreReportedAndCleared()
        {
            Sandbox.Run(null, () => Assert.True(Start().AddProfile(Custom(1))));
            Sandbox.EditMachine(m =>
            {
                m["wmi"]["Win32_Processor"][0]["Name"] = "AMD Ryzen 7 5800X 8-Core Processor";
                m["gpus"]["nvidia"][0]["pciId"] = "0x249D10DE";
            });
            Sandbox.Run(() =>
            {
                var oc = Start();
                Assert.True(State(oc).IsCpuChanged && State(oc).IsGpuChanged);
                Assert.True(oc.ClearCpuChangedState() && oc.ClearGpuChangedState());
                Assert.False(State(oc).IsCpuChanged || State(oc).IsGpuChanged);
            });
        }

        [Fact]
        public void RebootGoesThroughWmi()
        {
            Sandbox.Run(null, () =>
            {
                Assert.True(Start().Reboot());
                Assert.Contains("WMI Win32_OperatingSystem.Reboot", Sandbox.LogText);
            });
        }

        [Fact]
        public void ProfilesAreAddedUpdatedAppliedAndRemovedWithinTheLimit()
        {
            Sandbox.Run(null, () =>
            {
                var oc = Start();

                Assert.False(oc.AddProfile(Custom(3))); // the BIOS has XMP profiles 0 to 2
                Assert.True(oc.AddProfile(Custom(1, 1)) && oc.AddProfile(Custom(1, 2)) && oc.AddProfile(Custom(1, 3)));
                Assert.False(oc.AddProfile(Custom(1, 4))); // 6 profiles at most: 3 built-in, 3 custom
                Assert.True(oc.UpdateProfile(Custom(2, 1)));
                var (ok, profiles) = oc.GetProfiles();
                Assert.True(ok);
                Assert.Equal(new[] { "Off", "Overclock 01", "Overclock 02", "Custom", "Custom", "Custom" }, profiles.Select(p => p.Name));
                Assert.Equal(new[] { 0, 0, 1, 2, 1, 1 }, profiles.Select(p => p.Memory.Index));

                Assert.Equal((true, true), oc.ApplyProfile(Custom(2, 1))); // the BIOS answers 0: applied at the next boot
                Assert.Contains("BIOS MemoryOCControl 0x203", Sandbox.LogText);
                Assert.Equal((true, Custom(2, 1).Id.ToString()), (State(oc).IsRebootRequired, State(oc).ActiveProfileId));

                Assert.False(oc.RemoveProfile(profiles[0])); // built-in
                Assert.True(oc.RemoveProfile(new ProfileId { Id = Custom(1, 3).Id }));
                Assert.True(oc.RefreshProfiles()); // read back from the signed file
                Assert.Equal(5, oc.GetProfiles().Item2.Length);
            });
        }

        /// <summary>Runs the body on the sample machine with stubs/Server serving the update folder: EmptyZip and the version file.</summary>
        private static void RunWithUpdateServer(string versionFile, CrossAppDomainDelegate body)
        {
            var archive = Path.Combine(Sandbox.BaseDirectory, "Profiles2.zip");
            var shipped = File.ReadAllBytes(archive);
            var updates = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "occontrol-updates", Guid.NewGuid().ToString("N"))).FullName;
            File.WriteAllBytes(Path.Combine(updates, "Profiles2.zip"), EmptyZip);
            File.WriteAllText(Path.Combine(updates, "Version2.json"), versionFile);
            try
            {
                using (var server = new TelemetryTests.TelemetryServer("--updates", updates))
                {
                    Sandbox.Run(null, body, $"http://127.0.0.1:{server.Port}/OCControls/");
                }
            }
            finally
            {
                File.WriteAllBytes(archive, shipped);
            }
        }

        /// <summary>Waits until the downloaded archive has replaced the shipped one and the download has ended.</summary>
        private static void WaitForDownload(OverclockingControl oc)
        {
            Wait(() =>
            {
                try { return File.ReadAllBytes(Path.Combine(Sandbox.BaseDirectory, "Profiles2.zip")).SequenceEqual(EmptyZip); }
                catch (IOException) { return false; } // replaced just now
            });
            Wait(() => State(oc).Downloading.Progress == 100);
            Assert.Equal(EmptyZip, File.ReadAllBytes(Path.Combine(Sandbox.BaseDirectory, "Profiles2.zip")));
            Assert.True(State(oc).Downloading.Result);
        }

        [Fact]
        public void DownloadedProfilesReplaceTheArchive()
        {
            RunWithUpdateServer("{\"items\":[]}", () =>
            {
                var oc = Start();
                Assert.True(oc.DownloadProfiles());
                WaitForDownload(oc);
                Assert.True(oc.RefreshProfiles());
            });
        }

        [Fact]
        public void VersionCheckDownloadsANewerArchiveForThisMachine()
        {
            var m = Sandbox.SampleMachine();
            RunWithUpdateServer(new JObject { ["items"] = new JArray(new JObject
            {
                ["version"] = 1, ["platform"] = m["smbios"]["SystemProductName"], ["processor"] = m["wmi"]["Win32_Processor"][0]["Name"]
            }) }.ToString(), () =>
            {
                WaitForDownload(Start());
            });
        }

        [Fact]
        public void FailedDownloadIsReportedInTheDownloadState()
        {
            Sandbox.Run(null, () =>
            {
                var oc = Start(); // the update server is not there
                Assert.True(oc.DownloadProfiles());
                Wait(() => State(oc).Downloading.Progress == 100);
                Assert.Equal((100, false), (State(oc).Downloading.Progress, State(oc).Downloading.Result));
            });
        }

        [Fact]
        public void CpuStressTestRunsToTheEnd()
        {
            Sandbox.Run(null, () =>
            {
                var oc = Start();
                Assert.True(oc.CpuStressTest(new Profile.CpuData()));
                Assert.InRange(State(oc).Testing.Progress, 1, 99);
                Wait(() => State(oc).Testing.Progress == 100);
                var t = State(oc).Testing;
                Assert.Equal((100, true, false, false), (t.Progress, t.Result, t.Errors.IsUserAbort, t.Errors.IsIncompatibleMode));
            });
        }

        [Fact]
        public void GpuStressTestRunsGpuStressorLocksTheProfilesAndIsCancelled()
        {
            Sandbox.Run(null, () =>
            {
                var oc = Start();
                Assert.True(oc.AddProfile(Custom(1)));
                var gpu = new Profile.GpuData { PowerLimit = 100, ThermalLimit = 87 }; // the GPU's fixed limits (%, °C)
                Assert.False(oc.GpuStressTest(gpu, 1)); // the machine has one GPU
                Assert.True(oc.GpuStressTest(gpu, 0));
                Wait(() => Sandbox.LogText.Contains("GpuStressor"));
                var stressor = Process.GetProcessById(int.Parse(Regex.Match(Sandbox.LogText, @"GpuStressor (\d+)").Groups[1].Value));
                try
                {
                    Assert.InRange(State(oc).Testing.Progress, 1, 99);
                    Assert.False(oc.AddProfile(Custom(2, 2)) || oc.UpdateProfile(Custom(2)) || oc.RemoveProfile(Custom(1))
                        || oc.ApplyProfile(Custom(1)).Item1 || oc.RefreshProfiles() || oc.CpuStressTest(new Profile.CpuData()));

                    Assert.True(oc.CancelStressTest());
                    var t = State(oc).Testing;
                    Assert.Equal((100, false, true), (t.Progress, t.Result, t.Errors.IsUserAbort));
                }
                finally
                {
                    stressor.Kill();
                }
            });
        }

        [Fact]
        public void MonitoringReportsTheMachinesReadings()
        {
            Sandbox.Run(null, () =>
            {
                var oc = Start();
                var m = Sandbox.Machine;
                var processor = m["wmi"]["Win32_Processor"][0];
                var os = m["wmi"]["Win32_OperatingSystem"][0];
                var nvidia = m["gpus"]["nvidia"][0];

                var (cpuOk, cpu) = oc.GetCpuStatus();
                Assert.Equal((true, (string)processor["Name"], 4.6m, (decimal)m["ryzen"]["frequency"] / 1000, (decimal)m["ryzen"]["voltage"], (int)processor["LoadPercentage"]),
                    (cpuOk, cpu.Name, cpu.MaxFrequency, cpu.Frequency, cpu.Voltage, cpu.Utilization));

                var (memoryOk, memory) = oc.GetMemoryStatus();
                Assert.Equal((true, 2400m, 1.2m, 17m, 17, 17, 39), (memoryOk, memory.MaxFrequency, memory.Voltage, memory.tCL, memory.tRCD, memory.tRP, memory.tRAS)); // XMP 0 active
                Assert.Equal(((long)os["TotalVisibleMemorySize"] * 1024, (long)os["FreePhysicalMemory"] * 1024, 35), (memory.TotalBytes, memory.AvailableBytes, memory.Utilization));

                var (gpuOk, gpus) = oc.GetGpuStatus();
                var gpu = gpus.Single();
                Assert.Equal((true, (string)nvidia["name"], (decimal)nvidia["clock"], (decimal)nvidia["memoryClock"], (int)nvidia["temperature"], (int)nvidia["utilization"], (int)nvidia["power"], "%", (int)nvidia["fanRpm"]),
                    (gpuOk, gpu.Name, gpu.Frequency, gpu.MemoryFrequency, gpu.Temperature, gpu.Utilization, gpu.Power, gpu.PowerUnit, gpu.FanSpeedRpm));

                var (diskOk, disks) = oc.GetDiskStatus();
                Assert.True(diskOk);
                Assert.Equal(DriveInfo.GetDrives().Where(d => d.DriveType == DriveType.Fixed && d.IsReady).Select(d => (d.Name, d.TotalSize)), disks.Select(d => (d.Name, d.TotalSize)));
                Assert.All(disks, d => Assert.InRange(d.TotalFreeSpace, 1, d.TotalSize));
            });
        }
    }
}
