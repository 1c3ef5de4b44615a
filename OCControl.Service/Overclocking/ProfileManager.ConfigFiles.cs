using static OCControl.Contracts.Overclocking;
using System;
using System.Runtime.Serialization;

namespace OCControl.Services.Overclocking
{
    internal static partial class ProfileManager
    {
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
    }
}
