/*
 * CPU tuner that does nothing and reports success for every operation. It offers zero profile
 * slots, never requires a reboot, accepts all data as valid and advances test progress without
 * delay.
 */
using System;
using static OCControl.Contracts.Overclocking;

namespace OCControl.Services.Overclocking {
    internal static partial class ProfileManager {
        private sealed class NullCpuTuner : ICpuTuner {
            public CpuInfo Info { get; } = new NullCpuInfo();

            /// <summary>
            /// Zero slots, so callers that size storage from this get none.
            /// </summary>
            public Int32 MaxProfiles => 0;

            public bool LoadPredefinedProfiles() {
                return true;
            }

            /// <summary>
            /// Success with no reboot, even though nothing is written.
            /// </summary>
            public Boolean ActivateProfile(Profile profile, out Boolean rebootRequired) {
                rebootRequired = false;
                return true;
            }

            public Boolean CreateProfile(Profile profile) {
                return true;
            }

            public Boolean ModifyProfile(Profile profile) {
                return true;
            }

            public void DeleteProfile(Guid profileId) {
            }

            public Boolean IsValid(Profile.CpuData cpu) {
                return true;
            }

            public Boolean IsValid(Profile.MemoryData memory) {
                return true;
            }

            /// <summary>
            /// Manual mode stays enabled for this tuner.
            /// </summary>
            public Boolean IsManualModeDisabled => false;

            public Boolean StartTest(Profile.CpuData cpu) {
                return true;
            }

            public void StopTest() {
            }

            /// <summary>
            /// No delay and no upper clamp: from 0, ten calls reach 100, and the caller must decide
            /// when to stop.
            /// </summary>
            public void ReportProgress(ref Int32 percentage, out Boolean result) {
                percentage += 10;
                result = true;
            }
        }
    }
}
