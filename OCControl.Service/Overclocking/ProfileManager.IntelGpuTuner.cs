/*
 * GPU tuner for Intel devices that exposes device info but writes no settings. Activation and test
 * start succeed only when the device is not overclockable, and progress is simulated with a fixed
 * delay.
 */
using System;
using LevelZeroAPI;
using static OCControl.Contracts.Overclocking;

namespace OCControl.Services.Overclocking {
    internal static partial class ProfileManager {
        private sealed class IntelGpuTuner : IGpuTuner {
            private readonly Library _lib;
            private readonly ZesDeviceHandle _device;
            private readonly int _gpuIndex;
            private readonly IntelGpuInfo _info;

            public IntelGpuTuner(Library lib, ZesDeviceHandle device, int gpuIndex) {
                _lib = lib;
                _device = device;
                _gpuIndex = gpuIndex;
                _info = new IntelGpuInfo(lib, device);
            }

            public GpuInfo Info => _info;

            /// <summary>
            /// Returns true only for a non-overclockable device; an overclockable one reports
            /// failure, since no settings are applied.
            /// </summary>
            public Boolean ActivateProfile(Profile profile) {
                return !_info.IsOverclockable;
            }

            /// <summary>
            /// Only rejects null; no range is checked.
            /// </summary>
            public Boolean IsValid(Profile.GpuData gpu) {
                return gpu != null;
            }

            public Boolean StartTest(Profile.GpuData gpu) {
                return !_info.IsOverclockable;
            }

            public void StopTest() {
            }

            /// <summary>
            /// Each call blocks 100 ms and adds 10, so starting from 0 it takes ten calls, about
            /// one second, to reach 100; result is always true.
            /// </summary>
            public void ReportProgress(ref Int32 percentage, out Boolean result) {
                System.Threading.Thread.Sleep(100);
                percentage += 10;
                result = true;
            }
        }
    }
}
