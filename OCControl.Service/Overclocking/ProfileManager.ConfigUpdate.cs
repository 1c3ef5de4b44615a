/*
 * Keeps the CPU and GPU tuning profiles current. A background loop polls a remote version list and
 * starts a download when a newer CPU or GPU config version appears. ExtractConfig unpacks the
 * downloaded archive and accepts a config directory only when every file in it matches its ECDSA
 * signature. Extracted files are signed again through _signer, and the stored version numbers are
 * raised to the extracted ones. InRangeOrDefault falls back to a default when a value lies outside
 * a GPU risk range list.
 */
using static OCControl.Services.Cyberel;
using static OCControl.Contracts.Overclocking;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace OCControl.Services.Overclocking
{
    internal static partial class ProfileManager
    {
        /// <summary>
        /// Runs as a fire-and-forget loop. Each pass downloads and parses the version list, then
        /// waits 30 minutes (30 * 60 * 1000 ms) and calls itself again. Any failure in downloading
        /// or parsing is ignored, and the loop simply waits for the next pass.
        /// </summary>
        private static async void VersionControl()
        {
            try
            {
                using var client = new System.Net.WebClient();
                using var stream = new MemoryStream(await client.DownloadDataTaskAsync(VersionFileUrl));
                var versionFile = (VersionFile)new DataContractJsonSerializer(typeof(VersionFile)).ReadObject(stream);
                // The CPU entry is the first one whose platform and processor both match this
                // machine; the GPU entry is the first with platform "Gpu" in any letter case. A
                // missing entry yields a null version, and a lifted comparison with null is false,
                // so a missing entry never starts a download.
                if (versionFile.Items.FirstOrDefault(i => Platform.IsSame(i.Platform) && Processor.IsSame(i.Processor))?.Version > CpuConfigVersion
                 || versionFile.Items.FirstOrDefault(i => i.Platform.Equals("Gpu", StringComparison.InvariantCultureIgnoreCase))?.Version > GpuConfigVersion)
                {
                    Downloader.Start();
                    Logger.WriteEntry("Download Profiles2.zip");
                }
            }
            catch { }
            await Task.Delay(30 * 60 * 1000);
            VersionControl();
        }

        private static bool ExtractConfig()
        {
            // Verifies and copies one archive directory. Every entry there except Signature.json
            // must verify against the base64 signature listed under its own name in that
            // directory's Signature.json, using ECDSA with SHA-512. Files are written only if all
            // entries pass, so one bad file leaves the profile directory untouched.
            bool Extract(System.IO.Compression.ZipArchive archive, string dirname)
            {
                bool verified = true;
                using var cngKey = CngKey.Import(Convert.FromBase64String("RUNTNUIAAAAAl9XC4Dg9+/p59OP1GpWI0wHgSa81otMIBv20ID6z21qbE7l+xz0EcvD9O7oE+z7cGsSJkbGXcxjYyi9spRm3sgMBX7OrCQoUNmmr1MQSAxf9L7hhl7o/hlj02zXSM3L2/KJebDgf1Gmx6YM+h7RV7ImItC5dQRRUSGx5EbRjk4MIXWg="), CngKeyBlobFormat.EccPublicBlob);
                using var ecdsa = new ECDsaCng(cngKey) { HashAlgorithm = CngAlgorithm.Sha512 };
                {
                    // Matching uses the entry's directory name exactly, so entries in deeper
                    // subdirectories are not included.
                    var entries = archive.Entries.Where(e => Path.GetDirectoryName(e.FullName).Equals(dirname, StringComparison.InvariantCultureIgnoreCase)
                                                          && e.Name.Equals("Signature.json", StringComparison.InvariantCultureIgnoreCase) is false);
                    // If the directory has no Signature.json, or a file has no entry in it, a null
                    // is dereferenced. The exception reaches the outer catch, and ExtractConfig
                    // returns false.
                    var signatureFile = (SignatureFile)new DataContractJsonSerializer(typeof(SignatureFile))
                        .ReadObject(archive.Entries.FirstOrDefault(e => Path.GetDirectoryName(e.FullName).Equals(dirname, StringComparison.InvariantCultureIgnoreCase) && e.Name.Equals("Signature.json", StringComparison.InvariantCultureIgnoreCase)).Open());
                    // An empty directory passes, because All is true for no elements, and then
                    // nothing is copied.
                    verified = entries.All(entry =>
                    {
                        using var fstream = entry.Open();
                        return ecdsa.VerifyData(fstream, Convert.FromBase64String(signatureFile.SignedFiles.FirstOrDefault(f => f.Name.Equals(entry.Name, StringComparison.InvariantCultureIgnoreCase)).Signature));
                    });
                    if (verified)
                    {
                        foreach (var entry in entries)
                        {
                            using var stream = entry.Open();
                            // Files are written flat by bare name into the profile directory, and
                            // FileMode.Create replaces any existing file.
                            using var fstream = new FileStream(Path.Combine(ProfileDirectoryPath, entry.Name), FileMode.Create, FileAccess.ReadWrite, FileShare.None);
                            fstream.Position = 0;
                            stream.CopyTo(fstream);
                            // Each written file is signed in place through _signer;
                            // ReadGpuConfigFile later checks that signature with _signer.Verify.
                            _signer.Sign(fstream);
                        }
                        return true;
                    }
                }
                return verified;
            }

            try
            {
                // The lock is taken on the path string object, so extraction is serialized only
                // among callers that lock that same instance.
                lock (CompressedProfilePath)
                {
                    using var stream = new FileStream(CompressedProfilePath, FileMode.Open, FileAccess.Read, FileShare.None);
                    using var archive = new System.IO.Compression.ZipArchive(stream, System.IO.Compression.ZipArchiveMode.Read);

                    VersionFile.Item item = default;
                    // Each CPU config file is read as a version item. Only the first one whose
                    // platform and processor match is extracted, and its version then becomes
                    // CpuConfigVersion; non-matching ones are skipped.
                    foreach (var e in archive.Entries.Where(e => e.Name.Equals(Path.GetFileName(CpuConfigPath), StringComparison.InvariantCultureIgnoreCase)))
                    {
                        using var estream = e.Open();
                        item = (VersionFile.Item)new DataContractJsonSerializer(typeof(VersionFile.Item)).ReadObject(estream);
                        if (Platform.IsSame(item.Platform) && Processor.IsSame(item.Processor))
                        {
                            if (Extract(archive, Path.GetDirectoryName(e.FullName)) is false) return false;
                            CpuConfigVersion = item.Version;
                            break;
                        }
                    }

                    // For the GPU, the first entry with the GPU config file name is used without
                    // any platform check, and the loop ends after that one pass.
                    foreach (var e in archive.Entries.Where(e => e.Name.Equals(Path.GetFileName(GpuConfigPath), StringComparison.InvariantCultureIgnoreCase)))
                    {
                        using var estream = e.Open();
                        item = (VersionFile.Item)new DataContractJsonSerializer(typeof(VersionFile.Item)).ReadObject(estream);
                        if (Extract(archive, Path.GetDirectoryName(e.FullName)) is false) return false;
                        GpuConfigVersion = item.Version;
                        break;
                    }
                }
            }
            catch { return false; }

            // Also reached when the archive has no matching CPU or GPU entry, so the absence of
            // either one does not count as a failure.
            return true;
        }
    }

    internal static partial class ProfileManager
    {
        /// <summary>
        /// Returns currentValue when it lies between the first range's Begin and the last range's
        /// End, inclusive, ignoring any gaps in between. For example, ranges
        /// [-500,100],[100,200],[200,1000] keep 250 but turn 1200 into defaultValue. Null or empty
        /// ranges make the bounds null, so the comparison is false and defaultValue is returned.
        /// </summary>
        internal static int InRangeOrDefault(int currentValue, int defaultValue, OcSettings.Gpu.RiskRange[] ranges)
            => currentValue >= ranges?.FirstOrDefault()?.Begin && currentValue <= ranges?.LastOrDefault()?.End ? currentValue : defaultValue;
    }
}
