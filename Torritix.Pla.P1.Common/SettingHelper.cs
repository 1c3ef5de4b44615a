using System;
using System.IO;
using Torritix.Pla.P1.MessageClient;
using Torritix.Pla.P1.MessageClient.Exceptions;

namespace Torritix.Pla.P1.Common
{
    /// <summary>
    /// Names and paths the message client keeps its files under
    /// </summary>
    internal static class SettingHelper
    {
        internal static string GetApiPath() => "api/v1/endpointinfo";

        /// <summary>
        /// The storage root: the given folder, or the common application data folder when none is given
        /// </summary>
        internal static string GetFolderPath(string folderPath)
        {
            string path = string.IsNullOrWhiteSpace(folderPath)
                ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Torritix", "Telemetry")
                : folderPath;
            if (!FileHelper.CheckPath(path))
            {
                throw new FolderPathException($"Folder Path ({path}) not accessible");
            }
            return path;
        }

        internal static string GetSubFolderName(string apiKey) => apiKey;

        internal static string GetApplicationFileExtension() => ".daid";

        internal static string GetSchemaVersion() => "1.0";

        internal static string GetOfflineExceptionName() => "Offline";

        internal static string GetWorkingFolderName() => "Working";

        internal static string GetSettingsFileName() => "Settings.dat";

        internal static string GetEventHubProfileName() => "EventHub.dat";

        internal static string GetShutdownPolicyFileName() => "ShutdownPolicy.dat";
    }
}
