using System.IO;

namespace Torritix.Pla.P1.MessageClient
{
    /// <summary>
    /// Creates the client's folders and files; they keep the permissions of the storage root they are made in
    /// </summary>
    internal static class SecureFileHelper
    {
        internal static void CreateSecureDirectory(string path)
        {
            Directory.CreateDirectory(path);
        }

        internal static void WriteAllBytesSecure(string path, byte[] data)
        {
            File.WriteAllBytes(path, data);
        }
    }
}
