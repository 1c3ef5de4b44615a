using System;
using System.IO;
using System.Linq;
using OCControl.Services;
using Xunit;
using static OCControl.Contracts.Thermal;

namespace OCControl.Tests
{
    public class ThermalControlTests
    {
        private static Profile Custom(int fanOffset) => new Profile
        {
            Name = "Custom",
            ThermalMode = ThermalModes.Custom,
            IsReadOnly = false,
            Fans = new[] { new FanSettings { Id = 50, Mode = "fixed_offset", FixedOffset = fanOffset }, new FanSettings { Id = 51 } }
        };

        private static Profile Predefined(ThermalModes mode) => new ThermalControl().GetProfiles().Item2.Single(p => p.ThermalMode == mode);

        [Fact]
        public void SystemInfoReportsTheMachinesFansSensorsAndModes()
        {
            Sandbox.Run(m => { m["bios"]["Thermal_Information"]["0x3309"] = 4700; m["bios"]["GetFanSensors"]["0x3201"] = 0; }, () =>
            {
                var (ok, info) = new ThermalControl().GetSystemInfo();

                Assert.True(ok);
                Assert.True(info.IsBiosSupport);
                Assert.Equal("Cyberel Aurora Ryzen Edition R14", info.PlatformName);
                Assert.Equal(10, info.MaxProfiles);
                Assert.Equal(new[] { 50, 51 }, info.Fans.Select(f => f.Id));
                Assert.Equal(new[] { 900, 4700 }, new[] { info.Fans[1].MinRpm, info.Fans[1].MaxRpm });
                Assert.Equal(new[] { 2 }, info.Fans[1].SensorIds);
                Assert.Empty(info.Fans[0].SensorIds); // a fan without related sensors is listed too
                // the BIOS default first, then in the service's order; G-mode is not a listed mode
                Assert.Equal(new[] { ThermalModes.Balanced, ThermalModes.Performance, ThermalModes.Quiet, ThermalModes.FullSpeed }, info.ThermalModes);
            });
        }

        [Fact]
        public void StartAppliesTheDefaultModeAndReportsItActive()
        {
            Sandbox.Run(null, () =>
            {
                var (ok, state) = new ThermalControl().GetSystemState();

                Assert.True(ok);
                Assert.Equal(Predefined(ThermalModes.Balanced).Id, state.ActiveProfile);
                Assert.Equal(state.ActiveProfile, state.SystemActiveProfile);
                Assert.False(state.IsGMode);
                Assert.Contains("BIOS Thermal_Control 0x9701", Sandbox.LogText);
            });
        }

        [Fact]
        public void ProfilesAreOneReadOnlyProfilePerBiosMode()
        {
            Sandbox.Run(m => m["bios"]["Thermal_Information"]["0x02"] = "0x30202", () =>
            {
                var (ok, profiles) = new ThermalControl().GetProfiles();

                Assert.True(ok);
                Assert.Equal(new[] { ThermalModes.Balanced, ThermalModes.Performance, ThermalModes.Quiet }, profiles.Select(p => p.ThermalMode).ToArray());
                Assert.All(profiles, p => Assert.True(p.IsReadOnly));
                Assert.All(profiles, p => Assert.Equal(new[] { 50, 51 }, p.Fans.Select(f => f.Id)));
            });
        }

        [Fact]
        public void CustomProfileIsAddedUpdatedAndRemoved()
        {
            Sandbox.Run(null, () =>
            {
                var control = new ThermalControl();
                var profile = Custom(30);

                Assert.True(control.AddProfile(profile));
                Assert.Equal(30, control.GetProfiles().Item2.Single(p => p.Id == profile.Id).Fans[0].FixedOffset);

                profile.Fans[0].FixedOffset = 60;
                Assert.True(control.UpdateProfile(profile));
                Assert.Equal(60, control.GetProfiles().Item2.Single(p => p.Id == profile.Id).Fans[0].FixedOffset);

                Assert.True(control.RemoveProfile(new ProfileId { Id = profile.Id }));
                Assert.DoesNotContain(control.GetProfiles().Item2, p => p.Id == profile.Id);
            });
        }

        [Fact]
        public void ApplyProfileSetsTheModeAndTheFixedFanOffsets()
        {
            Sandbox.Run(null, () =>
            {
                var control = new ThermalControl();
                var profile = Custom(30);
                control.AddProfile(profile);

                Assert.True(control.ApplyProfile(new ProfileId { Id = profile.Id }));

                var log = Sandbox.LogText;
                Assert.Contains("BIOS Thermal_Control 0x1" + Environment.NewLine, log);
                Assert.Contains("BIOS Thermal_Control 0x1E3202", log); // 30 % on fan 50
                Assert.DoesNotContain(log.Split('\n'), l => l.StartsWith("BIOS Thermal_Control") && l.TrimEnd().EndsWith("3302")); // fan 51 stays automatic
                var state = control.GetSystemState().Item2;
                Assert.Equal(new[] { profile.Id, profile.Id }, new[] { state.ActiveProfile, state.SystemActiveProfile });
            });
        }

        [Fact]
        public void GameProfileIsAppliedOverTheSystemProfile()
        {
            Sandbox.Run(null, () =>
            {
                var control = new ThermalControl();
                var quiet = Predefined(ThermalModes.Quiet);
                var performance = Predefined(ThermalModes.Performance);

                Assert.True(control.ApplySystemProfile(quiet));
                Assert.True(control.ApplyGameProfile(performance));

                var state = control.GetSystemState().Item2;
                Assert.Equal(performance.Id, state.ActiveProfile);
                Assert.Equal(quiet.Id, state.SystemActiveProfile);
                var log = Sandbox.LogText;
                Assert.True(log.IndexOf("Thermal_Control 0x9601") < log.IndexOf("Thermal_Control 0x9801"));
            });
        }

        [Fact]
        public void GModeIsAppliedAndLeftByTheNextProfile()
        {
            Sandbox.Run(null, () =>
            {
                var control = new ThermalControl();

                Assert.True(control.ApplyGModeProfile());
                Assert.Contains("BIOS Thermal_Control 0xAB01", Sandbox.LogText);
                Assert.True(control.GetSystemState().Item2.IsGMode);

                ThermalControl.RefreshThermalMode();
                Assert.Equal(2, Sandbox.LogText.Split('\n').Count(l => l.Contains("Thermal_Control 0xAB01")));

                Assert.True(control.ApplyProfile(Predefined(ThermalModes.Quiet)));
                Assert.False(control.GetSystemState().Item2.IsGMode);
            });
        }

        [Fact]
        public void FanSensorStatusReadsTheMachinesTemperaturesAndSpeeds()
        {
            Sandbox.Run(m => { m["bios"]["Thermal_Information"]["0x0204"] = 66; m["bios"]["Thermal_Information"]["0x3305"] = 2410; }, () =>
            {
                var (ok, status) = new ThermalControl().GetFanSensorStatus();

                Assert.True(ok);
                Assert.Equal(new[] { 50, 51 }, status.FansData.Select(f => f.Id));
                Assert.Equal(new[] { 54, 66 }, status.FansData.Select(f => f.Temperature));
                Assert.Equal(new[] { 2150, 2410 }, status.FansData.Select(f => f.Rpm));
            });
        }

        [Fact]
        public void InvalidAndReadOnlyProfilesAreRefused()
        {
            Sandbox.Run(null, () =>
            {
                var control = new ThermalControl();
                var readOnly = Custom(10);
                readOnly.IsReadOnly = true;
                var predefinedMode = Custom(10);
                predefinedMode.ThermalMode = ThermalModes.Performance;
                var offTheScale = Custom(150);
                offTheScale.Fans = new[] { offTheScale.Fans[0] };
                var oneFanOffTheScale = Custom(150);

                Assert.False(control.AddProfile(readOnly));
                Assert.False(control.AddProfile(predefinedMode));
                Assert.False(control.AddProfile(offTheScale));
                Assert.False(control.AddProfile(oneFanOffTheScale));

                var balanced = Predefined(ThermalModes.Balanced);
                var edited = Custom(10);
                edited.Id = balanced.Id;
                Assert.False(control.UpdateProfile(edited));
                Assert.False(control.RemoveProfile(balanced));
                Assert.Equal(4, control.GetProfiles().Item2.Length);
            });
        }

        [Fact]
        public void AProfileBeyondTheLimitIsRefused()
        {
            Sandbox.Run(null, () =>
            {
                var control = new ThermalControl();
                for (var i = 4; i < 10; i++)
                {
                    Assert.True(control.AddProfile(Custom(i)));
                }

                Assert.False(control.AddProfile(Custom(20)));
            });
        }

        [Fact]
        public void UnknownProfileIsNotApplied()
        {
            Sandbox.Run(null, () =>
            {
                var control = new ThermalControl();
                var before = control.GetSystemState().Item2;
                var commands = Sandbox.LogText;

                Assert.False(control.ApplyProfile(new ProfileId { Id = Guid.NewGuid() }));
                Assert.False(control.ApplyGameProfile(null));

                Assert.Equal(commands, Sandbox.LogText);
                Assert.Equal(before.ActiveProfile, control.GetSystemState().Item2.ActiveProfile);
            });
        }

        [Fact]
        public void ProfileStoreThatFailsItsSignatureIsDropped()
        {
            Sandbox.Run(null, () => Assert.True(new ThermalControl().AddProfile(Custom(30))));
            Sandbox.Run(() => Assert.Equal(5, new ThermalControl().GetProfiles().Item2.Length));

            var store = Path.Combine(Sandbox.BaseDirectory, "OCControl.Services.Thermal.Data", "Profile.json");
            File.WriteAllText(store, File.ReadAllText(store).Replace("\"fixed_offset\":30", "\"fixed_offset\":99"));

            Sandbox.Run(() => Assert.Equal(4, new ThermalControl().GetProfiles().Item2.Length));
        }

        [Fact]
        public void MachineWithoutThermalMethodsIsReportedUnsupported()
        {
            Sandbox.Run(m => ((Newtonsoft.Json.Linq.JObject)m["bios"]).Remove("GetFanSensors"), () =>
            {
                var control = new ThermalControl();
                var (ok, info) = control.GetSystemInfo();

                Assert.False(ok);
                Assert.False(info.IsBiosSupport);
                Assert.Empty(info.Fans);
                Assert.Empty(control.GetProfiles().Item2);
                Assert.False(control.ApplyGModeProfile());
                Assert.DoesNotContain("Thermal_Control", Sandbox.LogText);
            });
        }
    }
}
