using System;
using System.IO;
using System.Net;

namespace OCControl.Services.Overclocking
{
    internal static partial class ProfileManager
    {
        public static class Downloader
        {
            public static int ProgressPercentage { get; private set; } = 100;
            public static bool Result { get; private set; } = true;
            public static bool IsDownloading => ProgressPercentage < 100;

            public static bool Start()
            {
                if (IsDownloading)
                    return true;

                ProgressPercentage = 1;
                Result = true;

                using (var client = new WebClient())
                {
                    var tempPath = Path.ChangeExtension(CompressedProfilePath, "tmp");
                    client.DownloadProgressChanged += (sender, e) => ProgressPercentage = Math.Max(e.ProgressPercentage, 1);
                    client.DownloadFileCompleted += (sender, e) =>
                    {
                        Result = (!e.Cancelled && e.Error == null);
                        if (Result == true)
                        {
                            lock (CompressedProfilePath)
                            {
                                try { File.Delete(CompressedProfilePath); } catch { }
                                try { File.Move(tempPath, CompressedProfilePath); } catch { Result = false; }
                            }
                        }
                        ProgressPercentage = 100;
                    };

                    try
                    {
                        Directory.CreateDirectory(ProfileDirectoryPath);
                        client.DownloadFileAsync(new Uri(ProfileFileUrl), tempPath);
                    }
                    catch
                    {
                        Result = false;
                        ProgressPercentage = 100;
                        return false;
                    }
                }
                return true;
            }
        }
    }
}
