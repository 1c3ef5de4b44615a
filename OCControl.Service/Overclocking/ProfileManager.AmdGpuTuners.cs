using static OCControl.Contracts.Overclocking;

namespace OCControl.Services.Overclocking
{
    internal static partial class ProfileManager
    {
        private sealed class AmdGpuTuner7 : IGpuTuner
        {
            private readonly AMDDisplayLibrary.Library _lib;
            private readonly AMDDisplayLibrary.AdapterInfo _adapter;
            private readonly int _gpuIndex;
            private readonly AmdGpuInfo7 _info;

            public AmdGpuTuner7(AMDDisplayLibrary.Library lib, AMDDisplayLibrary.AdapterInfo adapter, int gpuIndex)
            {
                var info = new AmdGpuInfo7(lib, adapter);
                _lib = lib;
                _adapter = adapter;
                _gpuIndex = gpuIndex;
                _info = info;
            }

            public GpuInfo Info => _info;

            public bool ActivateProfile(Profile profile)
            {
                return !_info.IsOverclockable;
            }

            public bool IsValid(Profile.GpuData gpu)
            {
                return gpu is not null;
            }

            public bool StartTest(Profile.GpuData gpu)
            {
                return !_info.IsOverclockable;
            }

            public void StopTest()
            {
            }

            public void ReportProgress(ref int percentage, out bool result)
            {
                System.Threading.Thread.Sleep(100);
                percentage += 10;
                result = true;
            }
        }

        private sealed class AmdGpuTuner8 : IGpuTuner
        {
            private readonly AMDDisplayLibrary.Library _lib;
            private readonly AMDDisplayLibrary.AdapterInfo _adapter;
            private readonly int _gpuIndex;
            private readonly AmdGpuInfo8 _info;

            public AmdGpuTuner8(AMDDisplayLibrary.Library lib, AMDDisplayLibrary.AdapterInfo adapter, int gpuIndex)
            {
                var info = new AmdGpuInfo8(lib, adapter);
                _lib = lib;
                _adapter = adapter;
                _gpuIndex = gpuIndex;
                _info = info;
            }

            public GpuInfo Info => _info;

            public bool ActivateProfile(Profile profile)
            {
                return !_info.IsOverclockable;
            }

            public bool IsValid(Profile.GpuData gpu)
            {
                return gpu is not null;
            }

            public bool StartTest(Profile.GpuData gpu)
            {
                return !_info.IsOverclockable;
            }

            public void StopTest()
            {
            }

            public void ReportProgress(ref int percentage, out bool result)
            {
                System.Threading.Thread.Sleep(100);
                percentage += 10;
                result = true;
            }
        }
    }
}
