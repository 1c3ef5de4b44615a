/*
 * Static file helpers for the message client. Settings profiles, endpoint info and shutdown
 * policies are stored as XML that the platform client's ProtectData encrypts with machine scope;
 * the readers decrypt into a SecureString, deserialize, and on any failure delete the file and
 * return null so callers can rebuild it. A device application id is kept as plain text in its own
 * file. Queued event files live in date-named subfolders of a root folder and are read, capped and
 * pruned oldest folder first, then by file creation time. One lock object per file kind keeps this
 * process's readers and writers of that kind from overlapping.
 */
using Torritix.Pla.P1.Common;
using Torritix.Pla.P1.Common.Dto;
using Torritix.Pla.SDKPlatformWrapper.Entites;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace Torritix.Pla.P1.MessageClient
{
    internal class FileHelper
    {
        /// <summary>
        /// Shared by SaveSettings and GetDeviceProfileFromFile, so a profile read and write in this
        /// process never overlap.
        /// </summary>
        private static readonly object _profileLock = new object();
        private static readonly object _endPointInfoLock = new object();
        /// <summary>
        /// Makes the check-then-create of the application id file one step, so two threads here
        /// cannot each generate a different id.
        /// </summary>
        private static readonly object _deviceAppLock = new object();
        /// <summary>
        /// Month, day, four-digit year. Because month comes first, name order is not date order,
        /// which is why the queue scans parse and sort the names; folders that fail to parse are
        /// ignored.
        /// </summary>
        internal static string Date_Folder_Format = "MMddyyyy";
        /// <summary>
        /// Held by VerifyAndSaveFile so counting, pruning and saving a queued file happen as one
        /// step.
        /// </summary>
        private static readonly object _writeLock = new object();
        private static readonly object _errorProfileLock = new object();

        internal static bool FileExists(string filePath)
        {
            return File.Exists(filePath);
        }
        internal static bool DirectoryExists(string path)
        {
            return Directory.Exists(path);
        }
        /// <summary>
        /// Returns the id stored on the file's first line, or creates, stores and returns a new one
        /// when the file is missing, empty or unreadable.
        /// </summary>
        internal static Guid GetDeviceApplicationIdFromFile(string filePath)
        {
            var deviceApplicationId = Guid.Empty;
            bool isFileBased = false;
            lock (_deviceAppLock)
            {
                if (File.Exists(filePath)) // Check if app id file exists
                {
                    try // Read file to get app id
                    {
                        string[] textData = File.ReadAllLines(filePath);
                        if (textData.Length > 0)
                        {
                            // A first line that is not a valid Guid throws FormatException, which
                            // lands in the catch below.
                            deviceApplicationId = new Guid(textData[0]);
                            isFileBased = true;
                        }
                    }
                    catch (Exception) // Delete file if not accessible or data is corrupted
                    {
                        // Deleting the bad file lets the block below write a fresh id; if the
                        // delete itself fails, that exception leaves the method.
                        File.Delete(filePath);
                        isFileBased = false;
                    }
                }
                if (!isFileBased) // Create a App id file if not exists
                {
                    deviceApplicationId = Guid.NewGuid();
                    SecureFileHelper.CreateSecureDirectory(Path.GetDirectoryName(filePath));
                    SecureFileHelper.WriteAllBytesSecure(filePath, Encoding.UTF8.GetBytes(deviceApplicationId.ToString()));
                }
            }
            return deviceApplicationId;
        }
        /// <summary>
        /// Serializes the profile to XML, encrypts it and writes it, creating the folder first when
        /// it is missing.
        /// </summary>
        internal static void SaveSettings(Profile settings, string path)
        {
            lock (_profileLock)
            {

                SecureFileHelper.CreateSecureDirectory(Path.GetDirectoryName(path));
                string xmlProfile = null;
                XmlSerializer serializer = new XmlSerializer(typeof(Profile));
                byte[] encryptData;
                // CustomStringWriter makes the XML declaration say UTF-8 instead of the UTF-16 a
                // plain StringWriter reports.
                using (var stringWriter = new CustomStringWriter())
                {
                    serializer.Serialize(stringWriter, settings);
                    xmlProfile = stringWriter.ToString();
                }
                // LocalMachine scope ties the bytes to this machine rather than one user;
                // GetEncryptedMessageFromFile reverses it with the same scope.
                encryptData = QueueMessageClient.GetInstance().SDKPlatformClient.ProtectData(xmlProfile, DataProtectionScope.LocalMachine);
                SecureFileHelper.WriteAllBytesSecure(path, encryptData);
            }
        }
        /// <summary>
        /// Returns the stored profile, or null after deleting the file when it can't be decrypted
        /// or parsed.
        /// </summary>
        internal static Profile GetDeviceProfileFromFile(string path)
        {

            Profile apiProfile = null;
            lock (_profileLock)
            {
                SecureString data = new SecureString();
                try
                {
                    data = GetEncryptedMessageFromFile(path);
                    XmlSerializer serializer = new XmlSerializer(typeof(Profile));
                    // NetworkCredential turns the SecureString back into a plain string for the
                    // XML reader.
                    using (StringReader reader = new StringReader(new NetworkCredential("", data).Password))
                    {
                        apiProfile = (Profile)serializer.Deserialize(reader);
                        reader.Close();
                    }
                }
                catch (Exception)
                {
                    // A missing file reaches this point too: the empty string fails to
                    // deserialize, and File.Delete on an absent path does nothing, so the result
                    // is null.
                    File.Delete(path);
                }
            }
            return apiProfile;
        }

        internal static EndPointInfo GetEndPointInfoFromFile(string path)
        {
            EndPointInfo endPointInfo = null;
            SecureString data = new SecureString();
            lock (_endPointInfoLock)
            {
                try
                {

                    data = GetEncryptedMessageFromFile(path);
                    XmlSerializer serializer = new XmlSerializer(typeof(EndPointInfo));
                    using (StringReader reader = new StringReader(new NetworkCredential("", data).Password))
                    {
                        endPointInfo = (EndPointInfo)serializer.Deserialize(reader);
                        reader.Close();
                    }
                }
                catch (Exception)
                {
                    File.Delete(path);
                }
                finally
                {
                    // Disposing clears the decrypted copy held in the SecureString once parsing is
                    // done.
                    data.Dispose();
                }
            }
            return endPointInfo;
        }

        /// <summary>
        /// Same serialize, encrypt and write steps as SaveSettings, applied to endpoint info under
        /// the endpoint lock, followed by an info log.
        /// </summary>
        internal static void SaveEndPointDataFile(string filePath, EndPointInfo data)
        {
            lock (_endPointInfoLock)
            {
                string endPointXmlString = null;
                SecureFileHelper.CreateSecureDirectory(Path.GetDirectoryName(filePath));
                XmlSerializer endPointSerializer = new XmlSerializer(typeof(EndPointInfo));
                byte[] endPointEncryptData;
                using (var stringWriter = new CustomStringWriter())
                {
                    endPointSerializer.Serialize(stringWriter, data);
                    endPointXmlString = stringWriter.ToString();
                }
                endPointEncryptData = QueueMessageClient.GetInstance().SDKPlatformClient.ProtectData(endPointXmlString, DataProtectionScope.LocalMachine);
                File.WriteAllBytes(filePath, endPointEncryptData);
                SDKLogger.Info("EventHub info refreshed");
            }
        }

        /// <summary>
        /// Encrypts a ready-made string and writes it; it takes no lock, so VerifyAndSaveFile calls
        /// it under _writeLock.
        /// </summary>
        internal static void SaveDataFile(string filePath, string data)
        {
            SecureFileHelper.CreateSecureDirectory(Path.GetDirectoryName(filePath));
            byte[] encryptedData = QueueMessageClient.GetInstance().SDKPlatformClient.ProtectData(data, DataProtectionScope.LocalMachine);
            File.WriteAllBytes(filePath, encryptedData);
        }

        /// <summary>
        /// Saves one queued file while holding subfolder files near a cap: at allowedMaxMsgCount or
        /// more, the oldest is removed first. With a cap of 100, two root files and 102 in total,
        /// 100 count, one is deleted and the new file brings it back to 100. Only one file goes per
        /// call, so a tree already above the cap stays above it.
        /// </summary>
        internal static void VerifyAndSaveFile(string rootFolderPath, int allowedMaxMsgCount, string filePath, string data)
        {
            lock (_writeLock)
            {
                DirectoryInfo rootDir = new DirectoryInfo(rootFolderPath);
                if (!rootDir.Exists)
                {
                    rootDir.Create();
                }
                // Files sitting directly in the root are subtracted, so only files in subfolders
                // count toward the cap.
                int rootFileCount = rootDir.GetFiles("*", SearchOption.TopDirectoryOnly).Length;
                if ((rootDir.GetFiles("*", SearchOption.AllDirectories).Length - rootFileCount) >= allowedMaxMsgCount)
                {
                    DeleteOldestFile(rootFolderPath);
                }
                SaveDataFile(filePath, data);
            }
        }

        /// <summary>
        /// Lists up to size queued files as paths relative to folderPath, oldest date folder first
        /// and by creation time inside each; a size of zero or less yields an empty list.
        /// </summary>
        internal static List<string> GetNextEventFileDetails(int size, string folderPath)
        {
            List<string> fileNames = new List<string>();
            int count = 0;
            bool shouldTerminate = false;

            // Get files from date time sorted folders
            List<DateTime> folderDates = new List<DateTime>();
            // A missing root folder throws from GetDirectories, since only the per-folder reads
            // below are inside a try.
            DirectoryInfo rootFolder = new DirectoryInfo(folderPath);
            //Read all folders
            foreach (DirectoryInfo folder in rootFolder.GetDirectories())
            {
                if (DateTime.TryParseExact(folder.Name, Date_Folder_Format, null, DateTimeStyles.None, out DateTime dateCreated))
                {
                    folderDates.Add(dateCreated);
                }
            }
            // sort folders
            folderDates.Sort(delegate (DateTime a, DateTime b)
            {
                return a.CompareTo(b);
            });
            //Read data from sorted folders
            foreach (var currentFolder in folderDates)
            {
                if (shouldTerminate)
                {
                    break;
                }
                try
                {

                    var fileEntries = new DirectoryInfo(folderPath + Path.DirectorySeparatorChar + currentFolder.ToString(Date_Folder_Format)).GetFiles()
                        .OrderBy(file => file.CreationTime);

                    foreach (FileInfo fileInfo in fileEntries)
                    {
                        if (count < size)
                        {
                            // Paths are relative so DeleteFiles can join them back onto the same
                            // root.
                            fileNames.Add(currentFolder.ToString(Date_Folder_Format) + Path.DirectorySeparatorChar + fileInfo.Name);
                            count = count + 1;

                        }
                        else
                        {
                            // file limit reached                        
                            shouldTerminate = true;
                            // Leaves this folder; the shouldTerminate flag set above stops the
                            // outer loop on its next pass.
                            break;
                        }
                    }
                }
                catch (Exception)
                {
                    // ignored. (directory may not exists)
                }
            }

            return fileNames;
        }

        /// <summary>
        /// Returns the decrypted file content as a SecureString, or an empty SecureString when the
        /// file does not exist; decryption errors propagate to the caller.
        /// </summary>
        internal static SecureString GetEncryptedMessageFromFile(string filePath)
        {
            SecureString encryptedMessage = new SecureString();
            try
            {
                FileInfo encryptedMessageFile = new FileInfo(filePath);
                if (encryptedMessageFile.Exists)
                {
                    byte[] encryptedData = File.ReadAllBytes(filePath);
                    encryptedMessage = new NetworkCredential("", QueueMessageClient.GetInstance().SDKPlatformClient.UnprotectData(encryptedData, DataProtectionScope.LocalMachine)).SecurePassword;
                }
                return encryptedMessage;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Copies the whole tree under SourcePath to DestinationPath, overwriting files with the
        /// same names; the source files stay in place.
        /// </summary>
        internal static void MoveFiles(string SourcePath, string DestinationPath)
        {
            //Now Create all of the directories
            foreach (string dirPath in Directory.GetDirectories(SourcePath, "*",
                SearchOption.AllDirectories))
            {
                // All directories are made before any copy so every target folder already exists.
                Directory.CreateDirectory(dirPath.Replace(SourcePath, DestinationPath));
            }

            //Copy all the files & Replaces any files with the same name
            foreach (string newPath in Directory.GetFiles(SourcePath, "*.*",
                SearchOption.AllDirectories))
            {
                File.Copy(newPath, newPath.Replace(SourcePath, DestinationPath), true);
            }

        }

        /// <summary>
        /// Deletes each entry, a path relative to filePath as returned by GetNextEventFileDetails;
        /// a failure on one entry is ignored and the rest still go.
        /// </summary>
        internal static void DeleteFiles(string filePath, List<string> deletionlist)
        {
            foreach (string fileName in deletionlist)
            {
                try
                {
                    if (new FileInfo(filePath + Path.DirectorySeparatorChar + fileName).Exists)
                    {
                        File.Delete(filePath + Path.DirectorySeparatorChar + fileName);
                    }
                }
                catch (Exception)
                {
                    // ignored - file may have already removed
                }
            }
        }

        /// <summary>
        /// Walks depth first and removes child folders before testing their parent, so for root/a/b
        /// with b empty, b goes and then a, now empty, goes too; startLocation itself is kept.
        /// </summary>
        internal static void DeleteEmptyDirectory(string startLocation)
        {
            foreach (var directory in Directory.GetDirectories(startLocation))
            {
                DeleteEmptyDirectory(directory);
                if (Directory.GetFiles(directory).Length == 0 &&
                    Directory.GetDirectories(directory).Length == 0)
                {
                    Directory.Delete(directory, false);
                }
            }


        }

        /// <summary>
        /// Removes date folders that are at least one day older than today's UTC date and hold no
        /// files; today's folder is kept even when empty.
        /// </summary>
        internal static void DeleteEmptyFolders(string filePath)
        {
            DirectoryInfo rootDir = new DirectoryInfo(filePath);
            foreach (var folder in rootDir.GetDirectories().ToList())
            {
                try
                {
                    bool result = DateTime.TryParseExact(folder.Name, "MMddyyyy",
                      System.Globalization.CultureInfo.InvariantCulture,
                      DateTimeStyles.None, out DateTime datetime);
                    if (result)
                    {
                        // Only whole days count: a folder dated the day before the UTC date gives
                        // exactly one day and qualifies.
                        if ((DateTime.UtcNow.Date - datetime.Date) >= new TimeSpan(1, 0, 0, 0))
                        {
                            DirectoryInfo subdir = new DirectoryInfo(filePath + Path.DirectorySeparatorChar + folder);

                            // Only top-level files are counted; a folder with subfolders makes the
                            // non-recursive Directory.Delete throw, which the catch ignores.
                            if (subdir.Exists && subdir.GetFiles().Count() <= 0)
                            {
                                Directory.Delete(filePath + Path.DirectorySeparatorChar + folder);
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    // ignored. (directory may not exists)
                }
            }
        }

        /// <summary>
        /// Deletes the earliest-created file in the oldest date folder that has any files, and that
        /// folder too when the file was its last; date folders with no files are skipped, and at
        /// most one file is removed per call.
        /// </summary>
        internal static void DeleteOldestFile(string rootFolderPath)
        {
            List<DateTime> folderDates = new List<DateTime>();
            DirectoryInfo rootFolder = new DirectoryInfo(rootFolderPath);
            // get all folders
            foreach (DirectoryInfo folder in rootFolder.GetDirectories())
            {
                if (DateTime.TryParseExact(folder.Name, Date_Folder_Format, null, DateTimeStyles.None, out DateTime dValue))
                {
                    folderDates.Add(dValue);
                }
            }
            // sort folder
            folderDates.Sort(delegate (DateTime a, DateTime b)
            {
                return a.CompareTo(b);
            });
            // delete oldest file
            if (folderDates.Any())
            {
                foreach (var currentFolder in folderDates)
                {
                    DirectoryInfo currentFolderInfo = new DirectoryInfo(rootFolderPath + Path.DirectorySeparatorChar + currentFolder.ToString(Date_Folder_Format));
                    var files = currentFolderInfo.GetFiles().ToList();
                    files = files.OrderBy(file => file.CreationTime).ToList();
                    if (files.Any())
                    {
                        int fileCount = files.Count();
                        File.Delete(files.First().FullName);
                        if (fileCount == 1)
                        {
                            // Non-recursive DirectoryInfo.Delete, so it throws if the folder still
                            // holds subfolders; that exception is not caught here.
                            currentFolderInfo.Delete();
                            break;
                        }
                        break;
                    }
                }
            }


        }

        /// <summary>
        /// Reports whether any date folder old enough by sendThresholdInSeconds holds a file
        /// directly inside it; an unreadable folder counts as empty.
        /// </summary>
        internal static bool IsMessagesAvailableToSend(string folderPath, int sendThresholdInSeconds)
        {
            bool result = false;
            List<DateTime> folderDates = new List<DateTime>();
            DirectoryInfo rootFolder = new DirectoryInfo(folderPath);
            //Read all folders
            foreach (DirectoryInfo folder in rootFolder.GetDirectories())
            {
                if (DateTime.TryParseExact(folder.Name, Date_Folder_Format, null, DateTimeStyles.None, out DateTime dateCreated))
                    {
                    // The parsed date is midnight of that day and is compared against the UTC
                    // clock; with a threshold of 3600, today's folder qualifies once UTC time
                    // passes 01:00.
                    if (((DateTime.UtcNow) - dateCreated).TotalSeconds >= sendThresholdInSeconds)
                    {
                        folderDates.Add(dateCreated);
                    }
                }
            }
            // sort folders
            folderDates.Sort(delegate (DateTime a, DateTime b)
            {
                return a.CompareTo(b);
            });
            foreach (var currentFolder in folderDates)
            {

                try
                {
                    int filesCount = new DirectoryInfo(folderPath + Path.DirectorySeparatorChar + currentFolder.ToString(Date_Folder_Format)).GetFiles("*", SearchOption.TopDirectoryOnly).Count();
                    if (filesCount > 0)
                    {
                        result = true;

                        break;
                    }
                }
                catch (Exception)
                {
                    // ignored. (directory may not exists)
                }
            }
            return result;
        }

        /// <summary>
        /// Probes write access by writing and then deleting a file with a random name; any failure
        /// is logged and returns false.
        /// </summary>
        internal static bool CheckPathAccess(string path)
        {
            try
            {
                string testFilePath =  path + Path.DirectorySeparatorChar + Guid.NewGuid().ToString() + ".txt";
                SecureFileHelper.WriteAllBytesSecure(testFilePath, Encoding.UTF8.GetBytes("test"));
                File.Delete(testFilePath);
                return true;
            }
            catch (Exception ex)
            {
                SDKLogger.Error("Path access error", ex);
                return false;
            }
        }

        /// <summary>
        /// Loads an XML file and returns its text GZip-compressed as UTF-8 bytes, or null when the
        /// file is missing or loading fails; a null XmlResolver keeps external resources from being
        /// resolved.
        /// </summary>
        internal static byte[] GetCompressedXmlFile(string filePath)
        {
            try
            {
                var xmlDocument = new XmlDocument { XmlResolver = null };
                if (FileExists(filePath))
                {
                    xmlDocument.Load(filePath);
                    using (MemoryStream compressedStream = new MemoryStream())
                    {

                        // leaveOpen is true so the memory stream outlives the GZip stream; closing
                        // the GZip stream first writes its final block, which is why ToArray comes
                        // after this block.
                        using (GZipStream zipStream = new GZipStream(compressedStream, CompressionMode.Compress, true))
                        {
                            zipStream.Write(Encoding.UTF8.GetBytes(xmlDocument.OuterXml),
                                0, Encoding.UTF8.GetBytes(xmlDocument.OuterXml).Length);
                        }
                        return compressedStream.ToArray();
                    }
                }
                else
                {
                    SDKLogger.Error("File cannot be accesed access - " + filePath);
                }
            }
            catch (Exception ex)
            {
                SDKLogger.Error("File access error", ex);
            }
            return null;
        }
        /// <summary>
        /// Writes the shutdown policy into the API key's subfolder. Every branch ends in the same
        /// write, so the file is overwritten whatever it held, though reading it first deletes an
        /// unreadable file. Errors are logged with the step reached and rethrown.
        /// </summary>
        public static void SaveErrorProfile(string path, string apiKey, ShutdownPolicy errorPolicy)
        {
            var step = string.Empty;
            try
            {
                // If GetFolderPath throws here, step is still empty and the log shows only the
                // prefix.
                string errorProfilePath = GetFolderPath(path, apiKey) + Path.DirectorySeparatorChar + SettingHelper.GetShutdownPolicyFileName();
                step = $"Check if Error profile file exists";
                if (FileExists(errorProfilePath))
                {
                    step = $"Get Error profile Data";
                    var errorProfile = GetErrorProfileFromFile(errorProfilePath);
                    if (errorProfile != null && errorProfile.HasExpired)
                    {
                        SaveErrorProfile(errorPolicy, errorProfilePath);
                    }
                    else
                    {
                        SaveErrorProfile(errorPolicy, errorProfilePath); // Update old error profile

                    }
                }
                else // Create error profile file fresh
                {
                    SaveErrorProfile(errorPolicy, errorProfilePath);
                }
            }
            catch (Exception ex)
            {
                SDKLogger.Error("Refresh Error Policy : " + step, ex);
                throw;
            }
        }

        /// <summary>
        /// Deletes the shutdown policy file if present; unlike SaveErrorProfile, errors are logged
        /// and not rethrown.
        /// </summary>
        public static void RemoveErrorProfile(string path, string apiKey)
        {
            var step = string.Empty;
            try
            {
                string errorProfilePath = GetFolderPath(path, apiKey) + Path.DirectorySeparatorChar + SettingHelper.GetShutdownPolicyFileName();
                step = $"Check if Error profile file exists";
                if (FileExists(errorProfilePath))
                {
                    File.Delete(errorProfilePath);
                }
            }
            catch (Exception ex)
            {
                SDKLogger.Error("Remove Error Policy - " + step, ex);
            }
        }

        /// <summary>
        /// Builds the API key's subfolder path, then creates it and probes write access on every
        /// call, throwing DirectoryNotFoundException with an AccessViolationException inside when
        /// either fails.
        /// </summary>
        internal static string GetFolderPath(string folderPath, string apiKey)
        {
            var resultPath = folderPath + Path.DirectorySeparatorChar + SettingHelper.GetSubFolderName(apiKey);

            if (!CheckPath(resultPath))
            {
                throw new DirectoryNotFoundException($"Folder Path ({resultPath}) not accessible", new AccessViolationException($"Folder Path({resultPath}) not accessible"));
            }
            return resultPath;

        }

        /// <summary>
        /// Returns the stored policy, or null after deleting the file when it is missing, can't be
        /// decrypted or won't deserialize.
        /// </summary>
        internal static ShutdownPolicy GetErrorProfileFromFile(string path)
        {
            ShutdownPolicy errorProfile = null;
            lock (_errorProfileLock)
            {
                SecureString data = new SecureString();
                try
                {
                    data = GetEncryptedMessageFromFile(path);
                    XmlSerializer serializer = new XmlSerializer(typeof(ShutdownPolicy));
                    using (StringReader reader = new StringReader(new NetworkCredential("", data).Password))
                    {
                        errorProfile = (ShutdownPolicy)serializer.Deserialize(reader);
                        reader.Close();
                    }
                }
                catch (Exception)
                {
                    File.Delete(path);
                }
            }
            return errorProfile;
        }

        /// <summary>
        /// Writes the policy as encrypted XML under _errorProfileLock; its argument order, data
        /// then path, differs from the public overload.
        /// </summary>
        internal static void SaveErrorProfile(ShutdownPolicy data, string filePath)
        {
            lock (_errorProfileLock)
            {
                string xmlString = null;
                SecureFileHelper.CreateSecureDirectory(Path.GetDirectoryName(filePath));
                XmlSerializer serializer = new XmlSerializer(typeof(ShutdownPolicy));
                byte[] encryptData;
                using (var stringWriter = new CustomStringWriter())
                {
                    serializer.Serialize(stringWriter, data);
                    xmlString = stringWriter.ToString();
                }
                encryptData = QueueMessageClient.GetInstance().SDKPlatformClient.ProtectData(xmlString, DataProtectionScope.LocalMachine);
                File.WriteAllBytes(filePath, encryptData);
            }
        }

        /// <summary>
        /// Creates the folder if needed and then probes write access; a failure to create returns
        /// false, and probe failures are logged by CheckPathAccess.
        /// </summary>
        internal static bool CheckPath(string path)
        {
            try
            {
                SecureFileHelper.CreateSecureDirectory(path);
                return CheckPathAccess(path);
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
