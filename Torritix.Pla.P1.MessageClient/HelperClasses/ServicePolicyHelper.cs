using System.IO;
using Torritix.Pla.P1.Common;
using Torritix.Pla.P1.Common.Dto;

namespace Torritix.Pla.P1.MessageClient
{
    internal static class ServicePolicyHelper
    {
        internal static ShutdownPolicy _shutdownPolicy;

        /// <summary>
        /// Reads the saved shutdown policy of the client's application, or none
        /// </summary>
        internal static void LoadShutdownPolicy(string folderPath)
        {
            string path = FileHelper.GetFolderPath(folderPath, QueueMessageClient._instance.Configuration.ApiKey) + Path.DirectorySeparatorChar + SettingHelper.GetShutdownPolicyFileName();
            _shutdownPolicy = FileHelper.FileExists(path) ? FileHelper.GetErrorProfileFromFile(path) : null;
        }
    }
}
