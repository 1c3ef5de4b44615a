using Intel.Overclocking.SDK.Tuning;
using System;
using System.Collections.Generic;
using System.Linq;

namespace OCControl.Services.Overclocking
{
    internal static partial class ProfileManager
    {
        private sealed partial class IntelCpuTuner : ICpuTuner
        {
            private readonly Intel.Overclocking.SDK.IIntelOverclockingLibrary _lib;
            private readonly IntelCpuInfo _info;
            private readonly ClientTuningProposal[] _allPCoreDelta;
            private readonly ClientTuningProposal[] _perPCoreDelta;
            private bool _perCoreTunable = false;
            private Action<(List<ClientTuningProposal> tuningProposal,
                List<ClientTuningProposalResult> tuningProposalResult)> OnPropose;

            private JsonProfile[] JsonProfiles { get; set; }

            private bool IsControlTunable(uint controlId) => _tunableControlIDs.Contains(controlId);

            private bool AllowOc(uint controlId) => IsControlTunable(controlId);
        }
    }
}
