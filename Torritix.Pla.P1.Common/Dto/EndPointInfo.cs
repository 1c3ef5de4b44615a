using System;
using System.Collections.Specialized;
using System.Xml.Serialization;

namespace Torritix.Pla.P1.Common.Dto
{
    /// <summary>
    /// An event hub endpoint the web service hands out, with its SAS token
    /// </summary>
    public class EndPointInfo
    {
        public string NamespaceUrl { get; set; }
        public string EventHubName { get; set; }
        public string Publisher { get; set; }
        public string Token { get; set; }
        public int Priority { get; set; }
        public string ProtocolOrder { get; set; }
        public DateTime CreatedUtc { get; set; }
        public DateTime ExpiresUtc { get; set; }

        [XmlIgnore]
        public TimeSpan TokenTimeToLive { get; set; }

        [XmlElement("TokenTimeToLive")]
        public long TokenTimeToLiveTicks { get => TokenTimeToLive.Ticks; set => TokenTimeToLive = new TimeSpan(value); }

        public bool HasExpired => DateTime.UtcNow >= ExpiresUtc.ToUniversalTime();
    }

    /// <summary>
    /// The request for the endpoint info; its values are what the HMAC is made of
    /// </summary>
    public class EndPointInfoRequest
    {
        public string Entropy { get; set; }
        public string SerialNumber { get; set; }
        public string GeoID { get; set; }

        public NameValueCollection ToNameValueCollection()
        {
            return new NameValueCollection { { nameof(Entropy), Entropy }, { nameof(SerialNumber), SerialNumber }, { nameof(GeoID), GeoID } };
        }
    }
}
