/*
 * Defines the data and service contracts for thermal control. These are serializable types for
 * thermal modes, fan and sensor descriptions, live readings, and user profiles, plus the
 * IThermalControl operation set that exchanges them. Each type is marked for DataContract
 * serialization, and its members carry explicit snake_case wire names, so the C# names can change
 * without changing the wire format. Profiles are identified by the Guid in ProfileId. Operations
 * that only need to find a profile take ProfileId, while adding or updating a profile takes the
 * full Profile.
 */
using System;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace OCControl.Contracts
{
    public static class Thermal
    {
        /// <summary>
        /// EnumMember makes the serializer write member names rather than the numbers, so renaming
        /// a member breaks existing peers. Custom is 0, so it is the value an unset ThermalModes
        /// field holds.
        /// </summary>
        [DataContract]
        public enum ThermalModes
        {
            [EnumMember] Custom = 0,
            [EnumMember] Quiet = 150,
            [EnumMember] Balanced = 151,
            [EnumMember] Performance = 152,
            [EnumMember] FullSpeed = 153,
            [EnumMember] UsttBalanced = 160,
            [EnumMember] UsttPerformance = 161,
            [EnumMember] UsttCool = 162,
            [EnumMember] UsttQuiet = 163,
            [EnumMember] UsttFullSpeed = 164,
            [EnumMember] UsttBatterySaver = 165,
            [EnumMember] GMode = 171,
        }

        /// <summary>
        /// Pairs one thermal mode with four integer ratings; nothing here fixes their range.
        /// </summary>
        [DataContract]
        public sealed class UsttModeRating
        {
            [DataMember(Name = "mode")] public ThermalModes Mode { get; set; }
            [DataMember(Name = "cpu_rating")] public int CpuRating { get; set; }
            [DataMember(Name = "gpu_rating")] public int GpuRating { get; set; }
            [DataMember(Name = "thermal_rating")] public int ThermalRating { get; set; }
            [DataMember(Name = "acoustic_rating")] public int AcousticRating { get; set; }
        }

        [DataContract]
        public sealed class FanInfo
        {
            [DataMember(Name = "id")] public int Id { get; set; }
            [DataMember(Name = "readonly")] public bool IsReadOnly { get; set; }
            [DataMember(Name = "max_rpm")] public int MaxRpm { get; set; }
            [DataMember(Name = "min_rpm")] public int MinRpm { get; set; }
            [DataMember(Name = "gpu_cooler")] public bool IsGpuCooler { get; set; }
            /// <summary>
            /// These array initializers only run for objects built with new. DataContractSerializer
            /// does not run constructors, so a deserialized message that omits the member leaves
            /// the property null.
            /// </summary>
            [DataMember(Name = "sensor_ids")] public int[] SensorIds { get; set; } = Array.Empty<int>();
        }

        [DataContract]
        public sealed class FanSettings
        {
            [DataMember(Name = "id")] public int Id { get; set; }
            [DataMember(Name = "fixed_offset")] public int FixedOffset { get; set; }
            [DataMember(Name = "curve_parameter_a")] public Double CurveParameterA { get; set; }
            [DataMember(Name = "curve_parameter_b")] public Double CurveParameterB { get; set; }
            [DataMember(Name = "curve_parameter_c")] public Double CurveParameterC { get; set; }
            /// <summary>
            /// Mode is stored as a string, not a ControlMode, and is set from
            /// ControlMode.ToString(). The enum member names therefore are the exact strings
            /// expected here, for example "fixed_offset".
            /// </summary>
            [DataMember(Name = "mode")] public String Mode { get; set; } = ControlMode.auto.ToString();
            /// <summary>
            /// A float literal assigned to a double property; 50f converts exactly to 50.0.
            /// </summary>
            [DataMember(Name = "curve_middle_x")] public Double CurveMiddleX { get; set; } = 50f;

            [DataContract]
            public enum ControlMode
            {
                /// <summary>
                /// These members are lowercase because their ToString() text is the value stored in
                /// Mode.
                /// </summary>
                [EnumMember] auto,
                [EnumMember] fixed_offset,
                [EnumMember] curve,
            }
        }

        [DataContract]
        public sealed class FanMonitorData
        {
            [DataMember(Name = "id")] public int Id { get; set; }
            [DataMember(Name = "temperature")] public int Temperature { get; set; }
            [DataMember(Name = "speed")] public int Rpm { get; set; }
        }

        [DataContract]
        public sealed class SensorMonitorData
        {
            [DataMember(Name = "id")] public int Id { get; set; }
            [DataMember(Name = "temperature")] public int Temperature { get; set; }
        }

        [DataContract]
        [KnownType(typeof(Profile))]
        public class ProfileId
        {
            /// <summary>
            /// Every new ProfileId gets a fresh random Guid. To refer to an existing profile, the
            /// caller must overwrite Id with that profile's value.
            /// </summary>
            [DataMember(Name = "id")] public Guid Id { get; set; } = Guid.NewGuid();
        }

        [DataContract]
        public sealed class Profile : ProfileId
        {
            [DataMember(Name = "name")] public String Name { get; set; } = "Profile";
            [DataMember(Name = "thermal_mode")] public ThermalModes ThermalMode { get; set; }
            [DataMember(Name = "is_disabled_overclock")] public bool IsDisabledOverclock { get; set; }
            /// <summary>
            /// New profiles default to read-only.
            /// </summary>
            [DataMember(Name = "readonly")] public bool IsReadOnly { get; set; } = true;
            [DataMember(Name = "fans")] public FanSettings[] Fans { get; set; } = Array.Empty<FanSettings>();
        }

        [DataContract]
        public class SystemInfo
        {
            [DataMember(Name = "platform_name")] public String PlatformName { get; set; }
            [DataMember(Name = "service_version")] public int ServiceVersion { get; set; }
            [DataMember(Name = "max_profiles")] public int MaxProfiles { get; set; }
            [DataMember(Name = "bios_support")] public bool IsBiosSupport { get; set; }
            [DataMember(Name = "fans")] public FanInfo[] Fans { get; set; } = Array.Empty<FanInfo>();
            [DataMember(Name = "sensors")] public int[] Sensors { get; set; } = Array.Empty<int>();
            [DataMember(Name = "thermal_modes")] public ThermalModes[] ThermalModes { get; set; } = Array.Empty<ThermalModes>();
            [DataMember(Name = "ustt_star_ratings")] public UsttModeRating[] UsttStarRating { get; set; } = Array.Empty<UsttModeRating>();
        }

        [DataContract]
        public class SystemState
        {
            /// <summary>
            /// These Guid fields hold profile Id values. Guid.Empty is what an unset field
            /// contains.
            /// </summary>
            [DataMember(Name = "active_profile")] public Guid ActiveProfile { get; set; }
            [DataMember(Name = "g_mode")] public bool IsGMode { get; set; }
            [DataMember(Name = "system_active_profile")] public Guid SystemActiveProfile { get; set; }
        }

        [DataContract]
        public class FanSensorStatus
        {
            [DataMember(Name = "fans")] public FanMonitorData[] FansData { get; set; } = Array.Empty<FanMonitorData>();
            [DataMember(Name = "sensors")] public SensorMonitorData[] SensorsData { get; set; } = Array.Empty<SensorMonitorData>();
        }

        [ServiceContract]
        [ServiceKnownType(typeof(Profile))]
        public interface IThermalControl
        {
            /// <summary>
            /// The query operations return a Boolean together with their payload as a tuple, while
            /// the commands return a Boolean alone.
            /// </summary>
            [OperationContract]
            (Boolean, SystemInfo) GetSystemInfo();

            [OperationContract]
            (Boolean, SystemState) GetSystemState();

            [OperationContract]
            (Boolean, Profile[]) GetProfiles();

            [OperationContract]
            Boolean AddProfile(Profile profile);

            [OperationContract]
            Boolean UpdateProfile(Profile profile);

            /// <summary>
            /// Only the Id of the argument is carried by ProfileId, so a bare ProfileId is enough
            /// to name the target profile.
            /// </summary>
            [OperationContract]
            Boolean RemoveProfile(ProfileId profile);

            [OperationContract]
            Boolean ApplyProfile(ProfileId profile);

            [OperationContract]
            Boolean ApplySystemProfile(ProfileId profile);

            [OperationContract]
            Boolean ApplyGameProfile(ProfileId profile);

            /// <summary>
            /// Unlike the other Apply operations, this one takes no profile argument.
            /// </summary>
            [OperationContract]
            Boolean ApplyGModeProfile();

            [OperationContract]
            (Boolean, FanSensorStatus) GetFanSensorStatus();
        }
    }
}
