/*
 * Declares the AMD CPU tuner's readonly state: the Ryzen Master library object, its array of
 * per-core devices, and BIOS CPU and memory profile counts.
 */
namespace OCControl.Services.Overclocking
{
    internal static partial class ProfileManager
    {
        private sealed partial class AmdCpuTuner : ICpuTuner
        {
            private readonly AMDRyzenMaster.Library _lib;
            private readonly AMDRyzenMaster.Device.Cpu[] _cores;
            private readonly int _biosCpuProfileCount;
            private readonly int _biosMemProfileCount;
        }
    }
}
