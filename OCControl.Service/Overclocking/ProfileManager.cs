/*
 * Keeps the list of overclocking profiles for the CPU, memory and each GPU, and applies, adds,
 * updates and removes them through the CPU tuner and GPU tuners. Initialize must run first: it
 * picks the CPU tuner from the processor manufacturer, sets up the GPU tuners, loads signed config
 * files into the predefined profiles and settings ranges, and then merges in the signed custom
 * profile file. Custom profiles are clamped or reset against those settings. Every change to the
 * list or to a state flag is written back through SaveProfiles, which re-signs the file. All state
 * is static and shared by every caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Threading.Tasks;

using static OCControl.Contracts.Overclocking;
using AMDRyzenMaster;
using Intel.Overclocking.SDK;

namespace OCControl.Services.Overclocking
{
    static partial class ProfileManager
    {
        /// <summary>
        /// Starts as NullCpuTuner and falls back to it on failure, so callers can read Info and
        /// call methods without null checks.
        /// </summary>
        private static ICpuTuner _cpuTuner = new NullCpuTuner();
        /// <summary>
        /// Indexed the same way as each profile's Gpus array, GpuOcSettings and _gpuDisplayNames;
        /// index i in one refers to the same adapter in the others.
        /// </summary>
        private static readonly List<IGpuTuner> _gpuTuners = new List<IGpuTuner>();
        private static string[] _gpuDisplayNames = new string[] { };

        /// <summary>
        /// The first predefined ID, which is also the ID given to the "Off" profile built in
        /// LoadCpuOcSettings, so falling back to it selects that default profile.
        /// </summary>
        private static readonly Guid DefaultProfileId = Cyberel.PredefinedProfileIDs[0];

        public static CpuInfo CpuInfo => _cpuTuner.Info;
        public static GpuInfo[] GpuInfo => _gpuTuners.Select(g => g.Info).ToArray();
        /// <summary>
        /// Largest of three caps. Example: any overclockable GPU gives 11, a CPU tuner reporting 8
        /// gives 8, overclockable memory gives 6, so the cap is 11; with nothing overclockable it
        /// is 0, and LoadCustomProfiles then trims the list to empty.
        /// </summary>
        public static int MaxProfiles => Math.Max(_gpuTuners.Exists(g => g.Info.IsOverclockable) ? 11 : 0,
                Math.Max(_cpuTuner.Info.IsOverclockable ? _cpuTuner.MaxProfiles : 0, _cpuTuner.Info.Memory.IsOverclockable ? 6 : 0));
        public static Profile[] Profiles => _profiles.ToArray();
        /// <summary>
        /// Mutated in place through ActiveProfile.Id rather than replaced, and SaveProfiles writes
        /// this object to the file.
        /// </summary>
        public static ProfileId ActiveProfile { get; private set; } = new ProfileId { Id = DefaultProfileId };
        public static bool HasApplied { get; private set; }

        public static string GetGpuDisplayName(int index)
        {
            // Returns an empty string for out-of-range indexes, including every index while no
            // display names are loaded.
            if(index < 0 || index >= _gpuDisplayNames.Length)
                return string.Empty;
            return _gpuDisplayNames[index];
        }

        private static string CompressedProfilePath { get; } = Path.Combine(Path.GetDirectoryName(typeof(ProfileManager).Assembly.Location), "Profiles2.zip");
        /// <summary>
        /// Swaps the assembly's extension for "Data", so a "Service.dll" assembly gives a sibling
        /// "Service.Data" folder that holds the three JSON files below.
        /// </summary>
        private static string ProfileDirectoryPath { get; } = Path.ChangeExtension(typeof(ProfileManager).Assembly.Location, "Data");
        private static string CpuConfigPath { get; } = Path.Combine(ProfileDirectoryPath, "Config.json");
        private static string GpuConfigPath { get; } = Path.Combine(ProfileDirectoryPath, "GpuConfig.json");
        private static string CustomProfilePath { get; } = Path.Combine(ProfileDirectoryPath, "Profile.json");
        /// <summary>
        /// Read from the application settings, with a built-in value used when the key is absent.
        /// </summary>
        private static string ProfileFileUrl { get; } = System.Configuration.ConfigurationManager.AppSettings["ProfileFileUrl"] ?? "https://updates.example/OCControls/Profiles2.zip";
        private static string VersionFileUrl { get; } = System.Configuration.ConfigurationManager.AppSettings["VersionFileUrl"] ?? "https://updates.example/OCControls/Version2.json";

        public static int CpuConfigVersion { get; private set; }
        public static int GpuConfigVersion { get; private set; }
        public static int MemoryProfileCount { get; private set; }
        public static bool ResumeSuspend { get; set; } = true;

        public static bool IsRebootRequired { get; private set; }
        public static bool BiosResetState { get; private set; }
        /// <summary>
        /// The setter ignores the value it is given and always clears the failsafe state, so
        /// assigning true clears it too.
        /// </summary>
        public static bool IsFailsafeTriggered {
            get => Cyberel.IsFailsafeTriggered;
            private set => Cyberel.ClearFailsafeState(); 
        }
        public static bool IsInvalidPredefinedProfile { get; private set; }
        public static bool IsInvalidCustomProfile { get; private set; }
        public static bool IsInvalidOcMode { get; private set; }
        /// <summary>
        /// Reports manual mode as disabled when no tuner is set.
        /// </summary>
        public static bool IsManualModeDisabled => _cpuTuner?.IsManualModeDisabled ?? true;

        public static bool IsCpuChanged { get; private set; }
        public static bool IsGpuChanged { get; private set; }

        /// <summary>
        /// Each Clear method resets its flag, and most persist right away so the flag does not come
        /// back from the saved file.
        /// </summary>
        public static void ClearBiosResetState()
        {
            BiosResetState = false;
            SaveProfiles();
        }

        public static void ClearFailsafeState()
        {
            // After the failsafe flag is cleared, the saved active profile is applied again so the
            // hardware matches it.
            IsFailsafeTriggered = false;
            ApplyProfile(ActiveProfile.Id, out _);
        }

        public static void ClearInvalidCustomProfileState()
        {
            IsInvalidCustomProfile = false;
            SaveProfiles();
        }

        public static void ClearInvalidOcModeState()
        {
            // Not saved, because IsInvalidOcMode is recomputed by each Initialize and never read
            // from the file.
            IsInvalidOcMode = false;
        }

        public static void ClearCpuChangedState()
        {
            IsCpuChanged = false;
            SaveProfiles();
        }

        public static void ClearGpuChangedState()
        {
            IsGpuChanged = false;
            SaveProfiles();
        }

        /// <summary>
        /// Runs once on the first use of the class, before any Initialize call, so config
        /// extraction and the version check happen before profiles load.
        /// </summary>
        static ProfileManager()
        {
            ExtractConfig();
            VersionControl();
        }

        public static void Initialize()
        {
            // Order matters: the tuners must exist before loading, because loading checks their
            // Info for overclockability and sizes the GPU data to the tuner count.
            InitCpuTuner();
            InitGpuTuners();
            LoadProfilesSettings();

            // ActiveProfile.Id was restored by LoadCustomProfiles. If that profile is gone, the
            // default is treated as active.
            var activeProfile = _profiles.Find(p => p.Id == ActiveProfile.Id);
            if(activeProfile == null)
                ActiveProfile.Id = DefaultProfileId;
            bool isDefault = activeProfile == null ? true : activeProfile.IsDefault;

            // Applying a profile sets IsBiosUiEnabled to whether it is the default. Finding the
            // flag set while a non-default profile is saved is treated as a BIOS reset.
            BiosResetState = Cyberel.IsBiosUiEnabled && !isDefault;
            // The failsafe state is cleared only when the default profile is active and the custom
            // file loaded without error.
            if (isDefault && !IsInvalidCustomProfile)
            {
                Cyberel.ClearFailsafeState();
            }

            bool isInvalidOcMode = false;
            // On a BIOS reset or failsafe, selection falls back to the default profile. It is
            // applied only when Cyberel.Software also reports a failsafe.
            if (BiosResetState || IsFailsafeTriggered)
            {
                ActiveProfile.Id = _profiles.Find(p => p.IsDefault)?.Id ?? DefaultProfileId;
                if(Cyberel.Software.IsFailsafeTriggered)
                    ApplyProfile(ActiveProfile.Id, out isInvalidOcMode);
            }
            else if (!isDefault)    // if it isn't default profile
            {
                // A non-default profile is re-applied at start-up. The out value that ApplyProfile
                // gives back becomes IsInvalidOcMode below.
                ApplyProfile(ActiveProfile.Id, out isInvalidOcMode);
            }

            IsInvalidOcMode = isInvalidOcMode;
        }

        public static void Uninitialize()
        {
            // Restores the null tuner and drops all GPU tuners and loaded profiles, so later calls
            // see an empty, locked list until Initialize runs again.
            _cpuTuner = new NullCpuTuner();
            _gpuTuners.Clear();
            ClearProfilesSettings();
        }

        /// <summary>
        /// Edits and applies are refused while the list is empty (nothing loaded, or MaxProfiles is
        /// 0) or while a stress test runs.
        /// </summary>
        private static bool IsProfileLocked => _profiles.Count == 0 || Stressor.IsTesting;

        private static readonly List<Profile> _profiles = new List<Profile>();
        /// <summary>
        /// Verifies the signature of every config and profile file read here and signs the custom
        /// profile file on save.
        /// </summary>
        private static readonly Cyberel.Signer _signer = new Cyberel.Signer(typeof(ProfileManager).Assembly.Location);

        public static Profile[] PredefinedProfiles { get; private set; } = new Profile[] { };
        public static OcSettings.Cpu CpuOcSettings { get; private set; } = new OcSettings.Cpu();
        public static OcSettings.Gpu[] GpuOcSettings { get; private set; } = new OcSettings.Gpu[] { };

        /// <summary>
        /// Returns false at the first failing step. After a CPU or GPU settings failure everything
        /// is cleared, but after a custom profile failure the predefined profiles stay loaded.
        /// </summary>
        private static bool LoadProfilesSettings()
        {
            Directory.CreateDirectory(ProfileDirectoryPath);
            ClearProfilesSettings();

            Logger.WriteEntry($"LoadProfiles({{ Platform = {Cyberel.Platform.Name}, SKU = {Cyberel.Platform.Sku}, Processor = {Cyberel.Processor.Name} }})");

            if (!ExtractConfig()) { Logger.WriteEntry("ExtractConfig() -> false"); return false; }
            RemoveExternalGpu();
            DisableGpuOverclocking();
            // Assignment binds last, so the flag takes the result of the whole ||. Because ||
            // short-circuits, GPU settings are not loaded when CPU settings fail.
            if (IsInvalidPredefinedProfile = !LoadCpuOcSettings() || !LoadGpuOcSettings())
            {
                ClearProfilesSettings();
                Logger.WriteEntry("Invalid Predefined Profile");
                return false;
            }
            LoadGpuDisplayNames();
            // The flag is set from the load result. A missing file counts as success.
            if (IsInvalidCustomProfile = !LoadCustomProfiles())
            {
                Logger.WriteEntry("Invalid Custom Profile");
                return false;
            }
            return true;
        }

        private static void ClearProfilesSettings()
        {
            // Resets the values to their empty defaults. The ActiveProfile object is kept and only
            // its Id is reset.
            ActiveProfile.Id = DefaultProfileId;
            PredefinedProfiles = new Profile[] { };
            CpuOcSettings = new OcSettings.Cpu();
            GpuOcSettings = new OcSettings.Gpu[] { };
            _gpuDisplayNames = new string[] { };
            _profiles.Clear();
        }

        private static bool LoadCustomProfiles()
        {
            // Rebuilds the list with the predefined profiles first, so custom profiles always
            // follow them and are the first to go when trimming to MaxProfiles.
            _profiles.Clear();
            _profiles.AddRange(PredefinedProfiles);

            try
            {
                using (var fs = new FileStream(CustomProfilePath, FileMode.Open, FileAccess.Read, FileShare.None))
                {
                    // Verify reads the stream, so it is rewound to position 0 before the JSON is
                    // parsed.
                    if (!_signer.Verify(fs)) { Logger.WriteEntry("Invalid Signature Detected (" + CustomProfilePath + ")"); return false; }

                    fs.Position = 0;
                    var file = (CustomProfileFile)new DataContractJsonSerializer(typeof(CustomProfileFile)).ReadObject(fs);
                    foreach(var customProfile in file.CustomProfiles)
                    {
                        if(_cpuTuner.Info.IsOverclockable)
                        {
                            // Saved CPU values are kept only when the file was written on the same
                            // platform and processor; otherwise they are replaced by the second
                            // predefined profile's CPU data.
                            if (Cyberel.Platform.IsSame(file.Platform) && Cyberel.Processor.IsSame(file.Processor))
                            {
                                decimal Clamp(decimal value, decimal min, decimal max) => Math.Min(Math.Max(min, value), max);
                                // The frequency is clamped to the span from the first range's
                                // Begin to the last range's End, then matched to a range. Example:
                                // ranges 3.0–4.0 and 4.1–5.0 and a saved 5.5 give 5.0, which is in
                                // the second range; a saved 4.05 falls between the ranges, so no
                                // range matches and voltages stay unchanged.
                                customProfile.Cpu.Frequency = Clamp(customProfile.Cpu.Frequency, CpuOcSettings.Frequency.FirstOrDefault().Begin, CpuOcSettings.Frequency.LastOrDefault().End);
                                var frequencySetting = CpuOcSettings.Frequency.FirstOrDefault(f => customProfile.Cpu.Frequency >= f.Begin && customProfile.Cpu.Frequency <= f.End);
                                if(frequencySetting != null)
                                {
                                    // A voltage of 0 or less is left as is and is not clamped; the
                                    // offset is always clamped when its range exists.
                                    if (frequencySetting.Voltage != null && customProfile.Cpu.Voltage > 0)
                                        customProfile.Cpu.Voltage = Clamp(customProfile.Cpu.Voltage, frequencySetting.Voltage.Begin, frequencySetting.Voltage.End);
                                    if (frequencySetting.VoltageOffset != null)
                                        customProfile.Cpu.VoltageOffset = Clamp(customProfile.Cpu.VoltageOffset, frequencySetting.VoltageOffset.Begin, frequencySetting.VoltageOffset.End);
                                }
                            }
                            else
                            {
                                customProfile.Cpu = Cyberel.Json.Parse<Profile.CpuData>(Cyberel.Json.Stringify(PredefinedProfiles[1].Cpu));
                            }
                        }
                        else
                        {
                            customProfile.Cpu = new Profile.CpuData();
                        }
                        
                        if(_cpuTuner.Info.Memory.IsOverclockable)
                        {
                            // An index outside the known XMP entries is reset to 0. Example: with
                            // 3 entries, a saved index 5 becomes 0. Index 0 always disables memory
                            // overclocking.
                            if(customProfile.Memory.Index < 0 || customProfile.Memory.Index >= _cpuTuner.Info.Memory.Xmp.Length)
                                customProfile.Memory.Index = 0;

                            if(customProfile.Memory.Index == 0) customProfile.Memory.IsEnabled = false;
                        }
                        else
                        {
                            customProfile.Memory = new Profile.MemoryData();
                        }

                        // A missing GPU array, or one whose length differs from the current tuner
                        // count, is replaced with null entries. These are then filled from
                        // defaults below.
                        if (customProfile.Gpus == null || customProfile.Gpus.Length != _gpuTuners.Count)
                            customProfile.Gpus = new Profile.GpuData[_gpuTuners.Count];

                        for (int i = 0; i < customProfile.Gpus.Length; ++i)
                        {
                            if(_gpuTuners[i].Info.IsOverclockable)
                            {
                                // Saved GPU values are kept only if the file lists the same number
                                // of adapters and the adapter at this index has the same device
                                // ID, compared ignoring case; otherwise the second predefined
                                // profile's values are used.
                                if (customProfile.Gpus[i] != null && file.DisplayAdapters != null && file.DisplayAdapters.Length == _gpuTuners.Count && file.DisplayAdapters[i].DeviceId.Equals(_gpuTuners[i].Info.DeviceId, StringComparison.InvariantCultureIgnoreCase))
                                {
                                    // Each value outside its configured range is replaced by that
                                    // setting's default, through InRangeOrDefault.
                                    customProfile.Gpus[i].GpuClockOffset = InRangeOrDefault(customProfile.Gpus[i].GpuClockOffset, GpuOcSettings[i].GpuClockOffsetDefault, GpuOcSettings[i].GpuClockOffsetRange);
                                    customProfile.Gpus[i].MemClockOffset = InRangeOrDefault(customProfile.Gpus[i].MemClockOffset, GpuOcSettings[i].MemClockOffsetDefault, GpuOcSettings[i].MemClockOffsetRange);
                                    customProfile.Gpus[i].PowerLimit = InRangeOrDefault(customProfile.Gpus[i].PowerLimit, GpuOcSettings[i].PowerLimitDefault, GpuOcSettings[i].PowerLimitRange);
                                    customProfile.Gpus[i].ThermalLimit = InRangeOrDefault(customProfile.Gpus[i].ThermalLimit, GpuOcSettings[i].ThermalLimitDefault, GpuOcSettings[i].ThermalLimitRange);
                                }
                                else
                                {
                                    customProfile.Gpus[i] = Cyberel.Json.Parse<Profile.GpuData>(Cyberel.Json.Stringify(PredefinedProfiles[1].Gpus[i]));
                                }
                            }
                            else
                            {
                                customProfile.Gpus[i] = new Profile.GpuData();
                            }
                        }
                    }
                    
                    // Extra profiles past MaxProfiles are cut from the end of the list, so the
                    // last custom profiles are the ones dropped.
                    _profiles.AddRange(file.CustomProfiles);

                    if (_profiles.Count > MaxProfiles)
                        _profiles.RemoveRange(MaxProfiles, _profiles.Count - MaxProfiles);

                    // The saved active ID is kept only if that profile survived trimming;
                    // otherwise the default ID is used.
                    ActiveProfile.Id = _profiles.Exists(p => p.Id == file.ActiveProfile.Id) ? file.ActiveProfile.Id : DefaultProfileId;

                    // These flags tell the caller that the hardware differs from what was saved.
                    // IsGpuChanged stays false when the file has no adapter list.
                    IsCpuChanged = !Cyberel.Platform.IsSame(file.Platform) || !Cyberel.Processor.IsSame(file.Processor);
                    IsGpuChanged = file.DisplayAdapters != null && (file.DisplayAdapters.Length != _gpuTuners.Count || !file.DisplayAdapters.Select(a => a.DeviceId).SequenceEqual(_gpuTuners.Select(g => g.Info.DeviceId)));
                }
            }
            catch (FileNotFoundException) { }
            catch (Exception ex)
            {
                // Any other failure, including a parse error or too few predefined profiles to
                // copy from, is logged and reported as an invalid custom profile.
                Logger.WriteEntry(ex.ToString());
                return false;
            }

            // Trims again for the missing-file case, which skips the trim inside the try block.
            if (_profiles.Count > MaxProfiles)
                _profiles.RemoveRange(MaxProfiles, _profiles.Count - MaxProfiles);

            return true;
        }

        private static bool SaveProfiles()
        {
            Directory.CreateDirectory(ProfileDirectoryPath);
            try
            {
                // FileMode.Create truncates any old file. ReadWrite access lets the signer work on
                // the same open stream after the JSON is written.
                using (var fs = new FileStream(CustomProfilePath, FileMode.Create, FileAccess.ReadWrite, FileShare.None))
                {
                    fs.Position = 0;
                    // Only profiles that are not read-only are written, because the predefined
                    // ones are rebuilt from the config on every load. The current platform,
                    // processor and adapters are stored so the next load can detect hardware
                    // changes.
                    new DataContractJsonSerializer(typeof(CustomProfileFile)).WriteObject(fs, new CustomProfileFile
                    {
                        Platform = Cyberel.Platform.Name,
                        Processor = Cyberel.Processor.Name,
                        DisplayAdapters = _gpuTuners.Select(g => new CustomProfileFile.DisplayAdapter { Name = g.Info.Name, DeviceId = g.Info.DeviceId }).ToArray(),
                        ActiveProfile = ActiveProfile,
                        CustomProfiles = _profiles.FindAll(p => !p.IsReadOnly).ToArray() });
                    _signer.Sign(fs);
                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.WriteEntry(ex.ToString());
            }
            return false;
        }
        
        /// <summary>
        /// Checks a profile and normalizes it in place. Sections for hardware that cannot be
        /// overclocked are replaced with empty data instead of being checked, so the stored profile
        /// always fits the current hardware.
        /// </summary>
        private static bool ValidateCustomProfile(Profile profile)
        {
            if(profile == null || profile.IsDefault || profile.IsReadOnly)
                return false;

            if(_cpuTuner.Info.IsOverclockable)
            {
                if(profile.Cpu == null || !_cpuTuner.IsValid(profile.Cpu))
                    return false;
            }
            else profile.Cpu = new Profile.CpuData();

            if (_cpuTuner.Info.Memory.IsOverclockable)
            {
                if (profile.Memory == null || !_cpuTuner.IsValid(profile.Memory))
                    return false;
            }
            else profile.Memory = new Profile.MemoryData();

            if(_gpuTuners.Exists(g => g.Info.IsOverclockable))
            {
                // The array length must equal the tuner count; IsValidGpuProfile then checks each
                // overclockable GPU with its own tuner.
                if (profile.Gpus == null || profile.Gpus.Length != _gpuTuners.Count || !IsValidGpuProfile())
                    return false;
            }
            else
            {
                // With no overclockable GPU, the array is rebuilt with one empty entry per tuner,
                // whatever the caller sent.
                profile.Gpus = new Profile.GpuData[_gpuTuners.Count];
                for (int i = 0; i < profile.Gpus.Length; ++i)
                    profile.Gpus[i] = new Profile.GpuData();
            }

            return true;

            bool IsValidGpuProfile()
            {
                for (int i = 0; i < profile.Gpus.Length && i < _gpuTuners.Count ; ++i)
                {
                    if (_gpuTuners[i].Info.IsOverclockable)
                    {
                        if (profile.Gpus[i] == null || !_gpuTuners[i].IsValid(profile.Gpus[i]))
                            return false;
                    }
                    else profile.Gpus[i] = new Profile.GpuData();
                }
                return true;
            }
        }

        public static bool RefreshProfilesSettings()
        {
            // Reloading is refused during a stress test so the profiles do not change under it.
            return !Stressor.IsTesting && LoadProfilesSettings();
        }

        public static bool ApplyProfile(Guid profileId, out bool rebootRequired)
        {
            // Set first so the out parameter has a value on every early return.
            rebootRequired = false;

            var profile = _profiles.Find(p => p.Id == profileId);

            // Conditions are checked left to right: the CPU tuner activates first, then each GPU
            // tuner in order. TrueForAll stops at the first GPU tuner that returns false, so later
            // GPUs are not asked.
            if (IsProfileLocked || profile == null || !_cpuTuner.ActivateProfile(profile, out rebootRequired) || !_gpuTuners.TrueForAll(g => g.ActivateProfile(profile)))
                return false;

            // This flag is compared against the saved active profile in Initialize to detect a
            // BIOS reset.
            Cyberel.IsBiosUiEnabled = profile.IsDefault;
            ActiveProfile.Id = profile.Id;
            IsRebootRequired = rebootRequired;
            SaveProfiles();
            HasApplied = true;
            if (_cpuTuner.Info.IsOverclockable && Cyberel.IsThermalSupported(Cyberel.Platform.Name))
            {
                // Runs in the background about one second after applying, and ApplyProfile returns
                // without waiting for the thermal mode refresh.
                Task.Delay(1000).ContinueWith(_ => { ThermalControl.RefreshThermalMode(); });
            }

            return true;
        }

        public static bool AddProfile(Profile profile)
        {
            Directory.CreateDirectory(ProfileDirectoryPath);

            // Checked in order: lock, capacity, validity, duplicate ID, then the CPU tuner's own
            // CreateProfile. The profile is added to the list only after the tuner accepts it.
            if (IsProfileLocked || _profiles.Count >= MaxProfiles || !ValidateCustomProfile(profile) || _profiles.Exists(p => p.Id == profile.Id) || !_cpuTuner.CreateProfile(profile))
                return false;

            _profiles.Add(profile);
            return SaveProfiles();
        }

        public static bool UpdateProfile(Profile profile)
        {
            Directory.CreateDirectory(ProfileDirectoryPath);

            int index = -1;
            // index is assigned inside the condition. Only an existing profile that is neither
            // default nor read-only can be replaced, and the tuner must accept the change first.
            if (IsProfileLocked || !ValidateCustomProfile(profile) || (index = _profiles.FindIndex(p => p.Id == profile.Id && !p.IsDefault && !p.IsReadOnly)) < 0 || !_cpuTuner.ModifyProfile(profile))
                return false;

            _profiles[index] = profile;
            return SaveProfiles();
        }

        public static bool RemoveProfile(Guid profileId)
        {
            Directory.CreateDirectory(ProfileDirectoryPath);

            int index = -1;
            // Predefined and default profiles cannot be removed because the search skips them.
            if (IsProfileLocked || (index = _profiles.FindIndex(p => p.Id == profileId && !p.IsDefault && !p.IsReadOnly)) < 0)
                return false;

            // The tuner's copy is deleted before the list entry, and the file is rewritten
            // afterwards.
            _cpuTuner.DeleteProfile(profileId);
            _profiles.RemoveAt(index);
            return SaveProfiles();
        }

        public static void Reset()
        {
            // Same as a full Initialize: tuners are rebuilt, files reloaded and the active profile
            // re-applied.
            Initialize();
        }

        private static void InitCpuTuner()
        {
            _cpuTuner = new NullCpuTuner();

            try
            {
                // Any manufacturer string other than the two listed keeps the null tuner.
                switch (Cyberel.Processor.Manufacturer)
                {
                case "GenuineIntel": InitIntel(); break;
                case "AuthenticAMD": InitAmd(); break;
                }
            }
            catch (Exception ex)
            {
                // Any exception while setting up a tuner leaves the null tuner in place, so a
                // partly built tuner is never used.
                _cpuTuner = new NullCpuTuner();
                Logger.WriteEntry(ex.ToString());
            }
        }

        private static void InitIntel()
        {
            var library = new IntelOverclockingLibrary();

            library.Initialize();
            // The tuner is created only if the library's own check passes after Initialize.
            if (library.InitializeCheck())
            {
                _cpuTuner = new IntelCpuTuner(library);
            }
        }

        private static void InitAmd()
        {
            var library = new Library();

            if (library.Initialize())
            {
                // Mobile parts take the first branch; other parts choose their tuner by whether
                // the platform is first generation.
                if (Cyberel.Platform.IsMobileRyzen) _cpuTuner = new AmdRyzenTuner(library, true);
                else if (!Cyberel.Platform.Is1stGenAmdRyzen) _cpuTuner = new AmdRyzenTuner(library, false);
                else _cpuTuner = new AmdCpuTuner(library);
            }
        }

        private static bool LoadCpuOcSettings()
        {
            // Built-in fallback of three read-only profiles: "Off" (the default), "Overclock 01"
            // with memory off, and "Overclock 02" with memory at XMP index 1. These are used
            // unchanged when the CPU cannot be overclocked.
            PredefinedProfiles = new Profile[3];
            for (int i = 0; i < PredefinedProfiles.Length; ++i)
            {
                PredefinedProfiles[i] = new Profile
                {
                    Id = Cyberel.PredefinedProfileIDs[i],
                    Name = i == 0 ? "Off" : $"Overclock {i:D2}",
                    IsDefault = i == 0,
                    IsReadOnly = true,
                    Memory = new Profile.MemoryData
                    {
                        IsEnabled = i >= 2,
                        Index = i < 2 ? 0 : 1
                    }
                };
            }

            if (!_cpuTuner.Info.IsOverclockable)
                return true;

            try
            {
                // A missing config file throws here and is caught below, so load fails.
                using (var fs = new FileStream(CpuConfigPath, FileMode.Open, FileAccess.Read, FileShare.None))
                {
                    if (!_signer.Verify(fs))
                    {
                        Logger.WriteEntry("Invalid Signature Detected (" + CpuConfigPath + ")");
                        return false;
                    }

                    fs.Position = 0;
                    var file = (CpuConfigFile)new DataContractJsonSerializer(typeof(CpuConfigFile)).ReadObject(fs);
                    // A config written for another platform or processor is rejected without
                    // replacing the fallback profiles.
                    if (!Cyberel.Platform.IsSame(file.Platform) || !Cyberel.Processor.IsSame(file.Processor)) return false;
                    PredefinedProfiles = file.PredefinedProfiles;
                    CpuOcSettings = file.OcSettings;
                }
                // The CPU tuner loads its predefined profiles after the new profiles and ranges
                // are set; if it refuses, the whole load fails.
                if(!_cpuTuner.LoadPredefinedProfiles())
                    return false;
                return true;
            }
            catch (Exception ex)
            {
                Logger.WriteEntry(ex.ToString());
            }
            return false;
        }
    }
}
