using System;

namespace Torritix.Pla.P1.Common.Dto
{
    /// <summary>
    /// The web service's order to stop sending for a number of days
    /// </summary>
    public class ShutdownPolicy
    {
        public string ServiceStatusCode { get; set; }
        public string ServiceStatusMessage { get; set; }
        public int ShutdownDurationInDays { get; set; }
        public DateTime CreatedUtc { get; set; }
        public DateTime ExpiresUtc { get; set; }

        public bool HasExpired => DateTime.UtcNow >= ExpiresUtc.ToUniversalTime();
    }
}
