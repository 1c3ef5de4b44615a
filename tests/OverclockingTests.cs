using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using Newtonsoft.Json.Linq;
using OCControl.Services.Overclocking;
using Xunit;
using static OCControl.Contracts.Overclocking;

namespace OCControl.Tests
{
    public class OverclockingTests
    {
        private static Profile Custom(int xmp) => new Profile
        {
            Id = new Guid("6C1D1B7E-3F43-4C53-9B0C-4B4C8E0D5A11"),
            Name = "Custom",
            Memory = new Profile.MemoryData { IsEnabled = true, Index = xmp }
        };

        private static void WaitForStressTest()
        {
            for (int i = 0; i < 300 && ProfileManager.Stressor.IsTesting; ++i)
                Thread.Sleep(50);
        }

        [Fact]
        public void SampleMachineLoadsTheBuiltInProfilesWithItsXmpProfiles()
        {
            Sandbox.Run(null, () =>
            {
                ProfileManager.Initialize();

                Assert.False(ProfileManager.CpuInfo.IsOverclockable);
                Assert.True(ProfileManager.CpuInfo.Memory.IsOverclockable);
                Assert.False(ProfileManager.IsInvalidPredefinedProfile);
                Assert.Equal(6, ProfileManager.MaxProfiles);
                Assert.Equal(2, ProfileManager.MemoryProfileCount);
                Assert.Equal(new[] { "Off", "Overclock 01", "Overclock 02" }, ProfileManager.Profiles.Select(p => p.Name));
                Assert.Equal(new[] { 2400m, 3200m, 3000m }, ProfileManager.CpuInfo.Memory.Xmp.Select(x => x.Frequency));
                var xmp1 = ProfileManager.CpuInfo.Memory.Xmp[1];
                Assert.Equal((1.35m, 16, 18, 18, 36), (xmp1.Voltage, xmp1.tCL, xmp1.tRCD, xmp1.tRP, xmp1.tRAS));
                Assert.Equal(4.6m, ProfileManager.CpuInfo.MaxFrequency);
                Assert.Equal("NVIDIA GeForce RTX 3070", ProfileManager.GpuInfo.Single().Name);
                Assert.False(ProfileManager.GpuInfo.Single().IsOverclockable);
            });
        }

        [Fact]
        public void CustomProfileIsAddedUpdatedAppliedAndRemoved()
        {
            Sandbox.Run(null, () =>
            {
                ProfileManager.Initialize();

                Assert.True(ProfileManager.AddProfile(Custom(1)));
                Assert.False(ProfileManager.AddProfile(Custom(1))); // same id
                Assert.True(ProfileManager.UpdateProfile(Custom(2)));
                Assert.Equal(2, ProfileManager.Profiles.Last().Memory.Index);

                Assert.True(ProfileManager.ApplyProfile(Custom(2).Id, out bool reboot));
                Assert.True(reboot); // the BIOS answers 0: applied at the next boot
                Assert.Contains("BIOS MemoryOCControl 0x203", Sandbox.LogText);
                Assert.Equal(Custom(2).Id, ProfileManager.ActiveProfile.Id);

                ProfileManager.Initialize(); // the signed custom profile file is read back and the active profile re-applied
                Assert.Equal(4, ProfileManager.Profiles.Length);
                Assert.False(ProfileManager.IsInvalidCustomProfile);

                Assert.False(ProfileManager.RemoveProfile(ProfileManager.Profiles[0].Id)); // read-only
                Assert.True(ProfileManager.RemoveProfile(Custom(2).Id));
                Assert.Equal(3, ProfileManager.Profiles.Length);
            });
        }

        [Fact]
        public void CpuStressTestRunsToTheEndAndACancelledOneEndsWithUserAbort()
        {
            Sandbox.Run(null, () =>
            {
                ProfileManager.Initialize();

                Assert.True(ProfileManager.Stressor.Start(new Profile.CpuData()));
                Assert.True(ProfileManager.Stressor.IsTesting);
                Assert.False(ProfileManager.AddProfile(Custom(1))); // profiles are locked while testing
                WaitForStressTest();
                Assert.Equal((100, true, ProfileManager.Stressor.ErrorCodes.None), (ProfileManager.Stressor.ProgressPercentage, ProfileManager.Stressor.Result, ProfileManager.Stressor.Error));

                Assert.True(ProfileManager.Stressor.Start(new Profile.CpuData()));
                ProfileManager.Stressor.Abort();
                WaitForStressTest();
                Assert.Equal((false, ProfileManager.Stressor.ErrorCodes.UserAbort), (ProfileManager.Stressor.Result, ProfileManager.Stressor.Error));
            });
        }

        [Fact]
        public void OverclockableCpuWithoutTheMakersConfigurationGetsNoProfiles()
        {
            Sandbox.Run(m =>
            {
                m["wmi"]["Win32_Processor"][0]["Name"] = "AMD Ryzen 7 5800X 8-Core Processor";
                m["ryzen"]["overclockable"] = true;
            }, () =>
            {
                ProfileManager.Initialize();

                Assert.True(ProfileManager.CpuInfo.IsOverclockable);
                Assert.True(ProfileManager.IsInvalidPredefinedProfile);
                Assert.Empty(ProfileManager.Profiles);
                Assert.False(ProfileManager.AddProfile(Custom(1)));
                Assert.False(ProfileManager.Stressor.Start(new Profile.CpuData()));
            });
        }

        [Theory]
        [InlineData("GenuineIntel", "Cyberel Aurora Ryzen Edition R14", "IntelCpuTuner")]
        [InlineData("AuthenticAMD", "Cyberel Aurora Ryzen Edition R14", "AmdRyzenTuner")]
        [InlineData("AuthenticAMD", "Cyberel m15 Ryzen Ed. R5", "AmdRyzenTuner mobile")]
        [InlineData("AuthenticAMD", "Cyberel Area-51 R6", "AmdCpuTuner")]
        [InlineData("CentaurHauls", "Cyberel Aurora Ryzen Edition R14", "NullCpuTuner")]
        public void TheCpuTunerFollowsTheProcessor(string manufacturer, string platform, string tuner)
        {
            Sandbox.Run(m =>
            {
                m["wmi"]["Win32_Processor"][0]["Manufacturer"] = manufacturer;
                m["smbios"]["SystemProductName"] = platform;
                m["xtu"] = new JObject();
                m["expected"] = tuner;
            }, () =>
            {
                ProfileManager.Initialize();

                var cpuTuner = typeof(ProfileManager).GetField("_cpuTuner", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
                var mobile = cpuTuner.GetType().GetField("_isMobileVersion", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(cpuTuner) as bool? == true;
                Assert.Equal((string)Sandbox.Machine["expected"], cpuTuner.GetType().Name + (mobile ? " mobile" : ""));
            });
        }

        [Fact]
        public void GpusAreFoundPerVendorWithTheirReadingsAndExternalOrIntegratedOnesSkipped()
        {
            Sandbox.Run(m =>
            {
                var nvidia = (JObject)m["gpus"]["nvidia"][0];
                m["gpus"]["nvidia"] = new JArray(nvidia,
                    new JObject(nvidia) { ["name"] = "external", ["external"] = true },
                    new JObject(nvidia) { ["name"] = "integrated", ["integrated"] = true });
                JObject Gpu(string name, int overdrive, bool discrete) => JObject.FromObject(new
                {
                    name, overdrive, discrete, deviceId = "PCI_VEN_1002&DEV_73DF&SUBSYS_0B2A1028", busNumber = 3 + overdrive,
                    clock = 2200, maxClock = 2400, memoryClock = 1000, voltage = 1100, temperature = 55, utilization = 20, power = 40, fanRpm = 1500
                });
                m["gpus"]["adl"] = new JArray(Gpu("Radeon 7", 7, true), Gpu("Radeon 8", 8, true), Gpu("Radeon integrated", 8, false));
                m["gpus"]["levelzero"] = JArray.FromObject(new object[]
                {
                    new { name = "Intel Arc A770M", deviceId = "0x5690", subdeviceId = "0x0B2A1028", busNumber = 4, clock = 2000.0, temperature = 50.0, fanRpm = 1800 },
                    new { name = "Intel Iris Xe", integrated = true }
                });
            }, () =>
            {
                ProfileManager.Initialize();

                var gpus = ProfileManager.GpuInfo;
                Assert.Equal(new[] { "Intel Arc A770M", "NVIDIA GeForce RTX 3070", "Radeon 7", "Radeon 8" }, gpus.Select(g => g.Name));
                Assert.Equal(new[] { "8086 5690 - 1028 0B2A", "10DE 2484 - 1028 0B2A", "1002 73DF - 1028 0B2A" }, gpus.Take(3).Select(g => g.DeviceId));
                Assert.Equal(new[] { 2000m, 1500m, 2200m, 2200m }, gpus.Select(g => g.Frequency));
                Assert.Equal(new[] { 50, 48, 55, 55 }, gpus.Select(g => g.Temperature));
                Assert.Equal(new[] { 1800, 1100, 1500, 1500 }, gpus.Select(g => g.FanSpeedRpm));
                Assert.Equal(new[] { 2400m, 2400m }, gpus.Skip(2).Select(g => g.MaxFrequency));
                Assert.Equal(new[] { 12, 40, 40 }, gpus.Skip(1).Select(g => g.Power));
                Assert.All(gpus, g => Assert.False(g.IsOverclockable));
            });
        }
    }
}
