using System;
using System.Net;

namespace Torritix.Pla.P1.MessageClient
{
    /// <summary>
    /// Settings of a message client
    /// </summary>
    public class MessageClientConfiguration
    {
        /// <summary>
        /// Base address of the telemetry web service that hands out the event hub endpoints
        /// </summary>
        public string WebSvcEndPoint { get; set; }

        /// <summary>
        /// Api key received from the app owner
        /// </summary>
        public string ApiKey { get; set; }

        /// <summary>
        /// Secret key the endpoint requests are signed with (HMAC)
        /// </summary>
        public string SecretKey { get; set; }

        /// <summary>
        /// Folder the events, the device profile and the endpoint are stored in (default: common application data)
        /// </summary>
        public string FolderPath { get; set; }

        public string ApplicationVersion { get; set; }

        /// <summary>
        /// Timeout of the web requests in seconds
        /// </summary>
        public int Timeout { get; set; } = 30;

        /// <summary>
        /// Proxy to use; none: the system's proxy
        /// </summary>
        public ProxySettings UserProxy { get; set; }
    }

    /// <summary>
    /// A proxy, given either as an IWebProxy or as its address with credentials
    /// </summary>
    public class ProxySettings
    {
        public IWebProxy Proxy { get; set; }
        public Uri ProxyUri { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string Domain { get; set; }
    }

    internal class PlatinumBatchOptions
    {
        internal static PlatinumBatchOptions _instance = new PlatinumBatchOptions();

        internal int MaxStoredMessages { get; set; } = 1000;
        internal int SendThresholdInSeconds { get; set; } = 0;
        internal int BatchSendRetryCount { get; set; } = 3;
        internal int ProfileExpirationInSeconds { get; set; } = 24 * 60 * 60;
    }
}
