using System;
using System.Linq;
using static OCControl.Contracts.Thermal;

namespace OCControl.Services
{
    public class ThermalControl : IThermalControl
    {
        private static readonly Lazy<bool> _isReady = new Lazy<bool>(() =>
        {
            if (Cyberel.Thermal.Initialize() != Cyberel.Thermal.ApiStatus.Success)
            {
                return false;
            }

            Thermal.ProfileManager.LoadPredefinedProfile(Cyberel.Thermal.ThermalModes, Cyberel.Thermal.Fans);
            Thermal.ProfileManager.LoadCurActive();
            RefreshThermalMode();

            return true;
        });

        public ThermalControl()
        {
            Initialize();
        }

        public static bool Initialize() => _isReady.Value;

        public static void RefreshThermalMode()
        {
            if (Thermal.ProfileManager.IsGMode)
            {
                Cyberel.Thermal.ApplyThermalMode((int)Cyberel.Thermal.ThermalMode.GMode);
            }
            else
            {
                Apply(Thermal.ProfileManager.GetCurActiveProfile());
            }
        }

        private static bool Apply(Profile profile)
        {
            return profile != null
                && Cyberel.Thermal.ApplyThermalMode((int)profile.ThermalMode) == Cyberel.Thermal.ApiStatus.Success
                && (profile.Fans ?? new FanSettings[0])
                    .Where(f => f.Mode == FanSettings.ControlMode.fixed_offset.ToString())
                    .All(f => Cyberel.Thermal.SetAddonSpeedPercent(f.Id, f.FixedOffset) == Cyberel.Thermal.ApiStatus.Success);
        }

        private static bool Apply(ProfileId profileId, Func<Guid, ProfileId> getSystemProfileId)
        {
            var profile = Initialize() ? Thermal.ProfileManager.GetProfileById(profileId?.Id ?? Guid.Empty) : null;

            return Apply(profile) && Thermal.ProfileManager.ApplyProfile(new ProfileId { Id = profile.Id }, getSystemProfileId(profile.Id));
        }

        public (bool, SystemInfo) GetSystemInfo()
        {
            return (Initialize(), new SystemInfo
            {
                PlatformName = Cyberel.Platform.Name,
                MaxProfiles = Thermal.ProfileManager.MaxProfiles,
                IsBiosSupport = Cyberel.Thermal.IsSystemSupport,
                Fans = Cyberel.Thermal.Fans.Select(f => new FanInfo
                {
                    Id = f.Info.Id,
                    IsReadOnly = f.Info.IsReadOnly,
                    MinRpm = f.Info.MinRpm,
                    MaxRpm = f.Info.MaxRpm,
                    SensorIds = f.Info.SensorIds ?? new int[0]
                }).ToArray(),
                Sensors = Cyberel.Thermal.Sensors.Select(s => s.Id).ToArray(),
                ThermalModes = Cyberel.Thermal.ThermalModes.Select(m => (ThermalModes)m).ToArray(),
                UsttStarRating = Cyberel.Thermal.UsttRatings.Select(r => new UsttModeRating
                {
                    Mode = (ThermalModes)r.Mode,
                    CpuRating = r.Cpu,
                    GpuRating = r.Gpu,
                    ThermalRating = r.Thermal,
                    AcousticRating = r.Acoustic
                }).ToArray()
            });
        }

        public (bool, SystemState) GetSystemState()
        {
            return (Initialize(), new SystemState
            {
                ActiveProfile = Thermal.ProfileManager.ActiveProfileId?.Id ?? Guid.Empty,
                IsGMode = Thermal.ProfileManager.IsGMode,
                SystemActiveProfile = Thermal.ProfileManager.SystemActiveProfileId?.Id ?? Guid.Empty
            });
        }

        public (bool, Profile[]) GetProfiles() => (Initialize(), Thermal.ProfileManager.Profiles);

        public bool AddProfile(Profile profile) => Thermal.ProfileManager.AddProfile(profile);

        public bool UpdateProfile(Profile profile) => Thermal.ProfileManager.UpdateProfile(profile);

        public bool RemoveProfile(ProfileId profile) => Thermal.ProfileManager.RemoveProfile(profile);

        public bool ApplyProfile(ProfileId profile) => Apply(profile, id => new ProfileId { Id = id });

        public bool ApplySystemProfile(ProfileId profile) => Apply(profile, id => new ProfileId { Id = id });

        public bool ApplyGameProfile(ProfileId profile) => Apply(profile, id => Thermal.ProfileManager.SystemActiveProfileId);

        public bool ApplyGModeProfile()
        {
            if (!Initialize() || Cyberel.Thermal.ApplyThermalMode((int)Cyberel.Thermal.ThermalMode.GMode) != Cyberel.Thermal.ApiStatus.Success)
            {
                return false;
            }

            Thermal.ProfileManager.ApplyGMode();

            return true;
        }

        public (bool, FanSensorStatus) GetFanSensorStatus()
        {
            var status = Initialize() && Cyberel.Thermal.Monitoring() == Cyberel.Thermal.ApiStatus.Success;

            return (status, new FanSensorStatus
            {
                FansData = Cyberel.Thermal.Fans.Select(f => new FanMonitorData { Id = f.Id, Temperature = f.Data.Temperature, Rpm = f.Data.Rpm }).ToArray(),
                SensorsData = Cyberel.Thermal.Sensors.Select(s => new SensorMonitorData { Id = s.Id, Temperature = s.Data.Temperature }).ToArray()
            });
        }
    }
}
