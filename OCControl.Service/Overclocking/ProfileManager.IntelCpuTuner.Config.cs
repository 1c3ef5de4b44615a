/*
 * Holds the numeric control ids and the serialized data shapes used by the Intel CPU tuner.
 * ControlId turns the id sequences from ControlIdHelper into arrays once, then combines them with
 * fixed ids into grouped lists. JsonProfile, its nested XtuControl and XtuConfigFile are data
 * contracts whose DataMember names set the JSON keys of a config file.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;

namespace OCControl.Services.Overclocking {
    internal static partial class ProfileManager {
        private sealed partial class IntelCpuTuner : ICpuTuner {
            private static class ControlId {
                /// <summary>
                /// Each sequence is turned into a new array once, during static initialization, so
                /// later reads don't re-enumerate the helper.
                /// </summary>
                public static readonly uint[] AllPCoreMaxTurboRatio = IronCity.Common.ControlIdHelper.CoreMaxTurboRatio.ToArray();
                public static readonly uint[] PerPCoreRatioLimit = IronCity.Common.ControlIdHelper.ProcessorCoreRatioLimit.ToArray();
                public static readonly uint[] PerPCoreVoltageOverride = IronCity.Common.ControlIdHelper.ProcessorCoreVoltageOverride.ToArray();
                public static readonly uint[] PerPCoreVoltageOffset = IronCity.Common.ControlIdHelper.ProcessorCoreVoltageOffset.ToArray();
                public static readonly uint[] PerPCoreVoltageMode = IronCity.Common.ControlIdHelper.ProcessorCoreVoltageMode.ToArray();
                /// <summary>
                /// Static initializers run in textual order, so All must stay below its two source
                /// arrays; moved above them, it would call Concat on null and fail when the type
                /// initializes.
                /// </summary>
                public static readonly uint[] All = AllPCoreMaxTurboRatio.Concat(PerPCoreRatioLimit).ToArray();
                public static readonly uint CacheRatio = 76;
                public static readonly uint CpuVoltageOverride = 2;
                public static readonly uint CpuVoltageOffset = 34;
                public static readonly uint CpuVoltageMode = 88;
                public static readonly uint PCoreCacheVoltageOverride = 77;
                public static readonly uint PCoreCacheVoltageOffset = 79;
                public static readonly uint PCoreCacheVoltageMode = 78;
                public static readonly uint TurboPackageTdpShort = 47;
                public static readonly uint TurboPackageTdpExtended = 48;
                public static readonly uint XmpProfileSelection = 64;
                public static readonly uint CpuIccMax = 102;
                public static readonly uint CacheIccMax = 106;
                public static readonly uint VccIn = 190;
                public static readonly uint Tvb = 250;

                /// <summary>
                /// Built in the order literal ids, named scalar ids, then the five per-core arrays;
                /// Concat keeps duplicates, so an id present in two groups appears twice. Like All,
                /// it depends on every field declared above it.
                /// </summary>
                public static readonly uint[] ExclusiveXtuControls = new uint[] {
                        26, 41, 0xD0000000u, 0xD0000002u, 0xD0000005u,
                        CpuVoltageOverride, CpuVoltageOffset,
                        PCoreCacheVoltageOverride, PCoreCacheVoltageOffset, PCoreCacheVoltageMode,
                        TurboPackageTdpShort, TurboPackageTdpExtended, XmpProfileSelection, VccIn, Tvb
                    }
                    .Concat(AllPCoreMaxTurboRatio)
                    .Concat(PerPCoreRatioLimit)
                    .Concat(PerPCoreVoltageOverride)
                    .Concat(PerPCoreVoltageOffset)
                    .Concat(PerPCoreVoltageMode)
                    .ToArray();
            }

            /// <summary>
            /// Property initializers give new instances a fresh Guid, an empty name and an empty
            /// control array; a serializer that skips constructors, as the DataContract serializers
            /// do, leaves missing members at Guid.Empty or null.
            /// </summary>
            [DataContract]
            public sealed class JsonProfile {
                [DataMember(Name = "id")]
                public Guid Id { get; set; } = Guid.NewGuid();

                [DataMember(Name = "name")]
                public string Name { get; set; } = String.Empty;

                /// <summary>
                /// One control entry: a numeric id, a display name and a decimal value, written
                /// under the keys "id", "name" and "value".
                /// </summary>
                [DataContract]
                public sealed class XtuControl {
                    [DataMember(Name = "id")]
                    public uint Id { get; set; }

                    [DataMember(Name = "name")]
                    public string Name { get; set; } = String.Empty;

                    [DataMember(Name = "value")]
                    public decimal Value { get; set; }
                }

                [DataMember(Name = "xtu")]
                public XtuControl[] XtuControls { get; set; } = new XtuControl[0];
            }

            /// <summary>
            /// Root of the config file; both settings members are jagged, so each inner decimal
            /// array may have its own length.
            /// </summary>
            [DataContract]
            private sealed class XtuConfigFile {
                [DataMember(Name = "predefined_profiles")]
                public JsonProfile[] JsonProfiles { get; set; } = new JsonProfile[0];

                [DataMember(Name = "all_core_settings")]
                public decimal[][] AllCoreSettings { get; set; } = new decimal[0][];

                [DataMember(Name = "per_core_settings")]
                public decimal[][] PerCoreSettings { get; set; } = new decimal[0][];
            }
        }
    }
}
