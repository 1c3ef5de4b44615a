using System.Collections.Generic;
using System.Linq;

namespace IronCity.Common
{
    /// <summary>XTU control ids of the per-core controls (per active-core count for the max turbo ratios; per core
    /// for the others), eight of each.</summary>
    internal static class ControlIdHelper
    {
        private static IReadOnlyList<uint> Ids(uint first) => Enumerable.Range(0, 8).Select(i => first + (uint)i).ToArray();

        public static IReadOnlyList<uint> CoreMaxTurboRatio { get; } = Ids(0x1000);
        public static IReadOnlyList<uint> ProcessorCoreRatioLimit { get; } = Ids(0x1100);
        public static IReadOnlyList<uint> ProcessorCoreVoltageOverride { get; } = Ids(0x1200);
        public static IReadOnlyList<uint> ProcessorCoreVoltageOffset { get; } = Ids(0x1300);
        public static IReadOnlyList<uint> ProcessorCoreVoltageMode { get; } = Ids(0x1400);
    }
}
