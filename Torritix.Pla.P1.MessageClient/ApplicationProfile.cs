using Torritix.Pla.SDKPlatformWrapper.Entites;
using System;

namespace Torritix.Pla.P1.MessageClient
{
    /// <summary>
    /// Application Profile
    /// </summary>
    public class ApplicationProfile
    {
        /// <summary>
        /// Api Key received from App Owner
        /// </summary>
        public string ApplicationKey { get; set; }

        /// <summary>
        /// Id uniquely identifies the Device and Application at any point of time.
        /// </summary>
        public Guid DeviceApplicationId { get; set; }

        /// <summary>
        /// Application Version
        /// </summary>
        public string ApplicationVersion { get; set; }
    }
}
