/*
 * Keeps the service's thermal profiles in one shared in-memory list that is saved as signed JSON
 * inside a data folder beside the assembly. The static constructor loads the file on first use,
 * and the file is read only when the signer's Verify accepts it. LoadPredefinedProfile puts
 * generated profiles at the front of the list, and LoadCurActive moves stale active ids to the
 * first profile. Add, update, remove and apply each rewrite the whole file after changing memory.
 * Lookups return JSON round-trip copies rather than the stored objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Runtime.Serialization.Json;
using System.Runtime.Serialization;
using static OCControl.Contracts.Thermal;

namespace OCControl.Services.Thermal
{
    static class ProfileManager
    {
        /// <summary>
        /// For an assembly at Service.dll this gives Service.Data\Profile.json, so the extension is
        /// swapped for a directory name.
        /// </summary>
        static readonly string ProfilePath = Path.Combine(Path.ChangeExtension(typeof(ProfileManager).Assembly.Location, "Data"), "Profile.json");
        /// <summary>
        /// Built from the assembly location and used to verify the file on load and sign it on
        /// save.
        /// </summary>
        static readonly Cyberel.Signer _signer = new Cyberel.Signer(typeof(ProfileManager).Assembly.Location);
        static readonly List<Profile> _profiles = new List<Profile>();
        /// <summary>
        /// AddProfile checks this against the whole list, so generated profiles count toward the
        /// limit too.
        /// </summary>
        public static readonly int MaxProfiles = 10;

        /// <summary>
        /// Root object written to disk, whose JSON keys are fixed by the DataMember names below.
        /// </summary>
        [DataContract]
        sealed class ProfileFile
        {
            [DataMember(Name = "active_profile")]
            public ProfileId ActiveProfile;

            [DataMember(Name = "system_active_profile")]
            public ProfileId SystemActiveProfile;

            [DataMember(Name = "profiles")]
            public Profile[] Profiles;
        }

        /// <summary>
        /// Copies by turning the profile into a JSON string and parsing it back, and any exception
        /// yields null instead of a copy.
        /// </summary>
        private static Profile Clone(this Profile profile)
        {
            try
            {
                return Cyberel.Json.Parse<Profile>(Cyberel.Json.Stringify(profile));
            }
            catch
            {
                return null;
            }
        }

        public static Profile[] Profiles
        {
            // ToArray copies the list, so changes to the returned array do not alter the list, but
            // the elements are the stored profile objects.
            get { return _profiles.ToArray(); }
        }

        /// <summary>
        /// Holds Guid.Empty until a load, LoadCurActive or ApplyProfile replaces it.
        /// </summary>
        public static ProfileId ActiveProfileId = new ProfileId() { Id = Guid.Empty };
        public static ProfileId SystemActiveProfileId = new ProfileId() { Id = Guid.Empty };
        /// <summary>
        /// Set only by ApplyGMode and cleared by a matching ApplyProfile, and it is never written
        /// to the file.
        /// </summary>
        public static bool IsGMode { private set; get; }

        static ProfileManager()
        {
            Initialize();
        }

        internal static void Initialize()
        {

            // The directory must exist before SaveProfiles can create the file inside it.
            Directory.CreateDirectory(Path.GetDirectoryName(ProfilePath));
            LoadProfiles();
        }

        private static bool IsValidProfile(Profile profile)
        {
            // Only writable custom-mode profiles with at least one fan pass. Each fan's Mode must
            // be a defined ControlMode, so "auto" passes, and its FixedOffset must lie in 0..100.
            if (profile != null &&
                !profile.IsReadOnly &&
                profile.ThermalMode == ThermalModes.Custom &&
                profile.Fans != null && profile.Fans.Any() && profile.Fans.All(x => Enum.IsDefined(typeof(FanSettings.ControlMode), x.Mode) && x.FixedOffset >= 0 && x.FixedOffset <= 100)
               )
            {
                return true;
            }

            return false;
        }

        static bool LoadProfiles()
        {
            try
            {
                // A missing or locked file throws here, lands in the empty catch and ends with an
                // empty list.
                using (var file = new FileStream(ProfilePath, FileMode.Open, FileAccess.Read, FileShare.None))
                using (var memory = new MemoryStream())
                {
                    if (_signer.Verify(file))
                    {
                        // Rewinds before copying so the whole file is parsed wherever Verify left
                        // the position.
                        file.Position = 0;
                        file.CopyTo(memory);
                        memory.Position = 0;

                        var profileFile = new DataContractJsonSerializer(typeof(ProfileFile)).ReadObject(memory) as ProfileFile;
                        ActiveProfileId = profileFile.ActiveProfile;
                        // A file with no system_active_profile value falls back to the active
                        // profile.
                        SystemActiveProfileId = profileFile.SystemActiveProfile ?? profileFile.ActiveProfile;
                        _profiles.Clear();
                        _profiles.AddRange(profileFile.Profiles);
                        return true;
                    }
                }
            }
            catch
            {
            }
            // Reached on a failed verify or any exception; the list is emptied but the active ids
            // keep their previous values.
            _profiles.Clear();
            return false;
        }

        static bool SaveProfiles()
        {
            try
            {
                // FileMode.Create truncates any existing file, and read access is requested along
                // with write for the signer.
                using (var file = new FileStream(ProfilePath, FileMode.Create, FileAccess.ReadWrite, FileShare.None))
                using (var memory = new MemoryStream())
                {
                    var rootObject = new ProfileFile()
                    {
                        ActiveProfile = ActiveProfileId,
                        SystemActiveProfile = SystemActiveProfileId,
                        Profiles = _profiles.ToArray()
                    };

                    // Serializes into memory first and then copies the bytes, leaving the file
                    // stream at its end when Sign is called.
                    new DataContractJsonSerializer(rootObject.GetType()).WriteObject(memory, rootObject);
                    memory.Position = 0;
                    memory.CopyTo(file);
                    _signer.Sign(file);

                    return true;
                }
            }
            catch
            {
            }
            return false;
        }

        public static bool LoadPredefinedProfile(IReadOnlyList<Cyberel.Thermal.ThermalMode> ThermalModes, IReadOnlyList<Cyberel.Thermal.Fan> Fans)
        {
            if (ThermalModes == null || ThermalModes.Count == 0 || Fans == null || Fans.Count == 0)
            {
                return false;
            }
            
            // Drops existing read-only entries so repeated calls do not pile up duplicates.
            _profiles.RemoveAll(x => x.IsReadOnly);

            List<Profile> _predefined_profiles = new List<Profile>();
            int counter = 0;
            foreach (Cyberel.Thermal.ThermalMode ThermalMode in ThermalModes)
            {
                // Produces at most one profile per predefined id; with five modes and three ids,
                // only three profiles are made.
                if (counter >= Cyberel.PredefinedProfileIDs.Count())
                {
                    break;
                }
                Profile _profile = new Profile
                {
                    Id = Cyberel.PredefinedProfileIDs[counter],
                    Name = ThermalMode.ToString(),
                    ThermalMode = (ThermalModes)ThermalMode,
                    IsDisabledOverclock = Cyberel.IsOverclockingSupported(Cyberel.Platform.Name) ? Cyberel.Thermal.IsOcDisabled(ThermalMode) : false,
                    Fans = new FanSettings[Fans.Count]
                };
                ++counter;
                for (int i = 0; i < Fans.Count; ++i)
                {
                    _profile.Fans[i] = new FanSettings
                    {
                        Id = Fans[i].Id,
                        Mode = FanSettings.ControlMode.auto.ToString()
                        //No fixed offset needed for now
                    };
                }
                _predefined_profiles.Add(_profile);
            }
            // Inserted at index 0 in mode order, ahead of user profiles; nothing is saved here.
            _profiles.InsertRange(0, _predefined_profiles);
            return true;
        }

        public static void LoadCurActive()
        {
            // Changes the Id inside the existing ProfileId object, and with an empty list both ids
            // are left unchanged.
            if (!_profiles.Exists(x => x.Id == ActiveProfileId.Id) && _profiles.Count() > 0)
            {
                ActiveProfileId.Id = _profiles[0].Id;
            }
            if (!_profiles.Exists(x => x.Id == SystemActiveProfileId.Id) && _profiles.Count() > 0)
            {
                SystemActiveProfileId.Id = _profiles[0].Id;
            }
        }

        public static Profile GetCurActiveProfile()
        {
            Profile ActiveProfile = _profiles.FirstOrDefault(x => x.Id == ActiveProfileId.Id);
            if (ActiveProfile == null)
                return null;
            // May return null if cloning fails, not only when no profile matches.
            return ActiveProfile.Clone();
        }

        public static Profile GetProfileById(Guid profileId)
        {
            Profile profile = _profiles.FirstOrDefault(x => x.Id == profileId);
            if (profile == null)
                return null;
            return profile.Clone();
        }

        public static bool AddProfile(Profile profile)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(ProfilePath));
            // Rejected when invalid, at the limit or a duplicate id, and the caller's object is
            // stored without copying.
            if (IsValidProfile(profile) &&
                _profiles.Count < MaxProfiles &&
                !_profiles.Exists(p => p.Id == profile?.Id)
                )
            {
                _profiles.Add(profile);
                // The list keeps the new profile even if saving fails and false is returned.
                return SaveProfiles();
            }

            return false;
        }

        public static bool UpdateProfile(Profile profile)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(ProfilePath));
            int index = -1;
            if (IsValidProfile(profile))
            {
                // Matches only a writable profile, so an id belonging to a read-only profile
                // yields false.
                index = _profiles.FindIndex(p => p.Id == profile.Id && !p.IsReadOnly);
                if (index != -1)
                {
                    _profiles[index] = profile;
                    return SaveProfiles();
                }
            }
            return false;
        }

        public static bool RemoveProfile(ProfileId profileId)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(ProfilePath));
            int index = -1;
            // A null profileId compares a null Guid? with each Id, finds nothing and returns
            // false.
            if ((index = _profiles.FindIndex(p => p.Id == profileId?.Id && !p.IsReadOnly)) > -1)
            {
                _profiles.RemoveAt(index);
                return SaveProfiles();
            }

            return false;
        }

        public static bool ApplyProfile(ProfileId profileId, ProfileId systemProfileId)
        {
            // Only profileId is checked, and systemProfileId is stored as given even if unknown or
            // null.
            if (_profiles.Find(p => p.Id == profileId?.Id) != null)
            {
                ActiveProfileId = profileId;
                SystemActiveProfileId = systemProfileId;
                IsGMode = false;
                return SaveProfiles();
            }

            return false;
        }

        public static void ApplyGMode()
        {
            // Only sets the flag; the active ids and the file stay as they were.
            IsGMode = true;
        }
    }
}
