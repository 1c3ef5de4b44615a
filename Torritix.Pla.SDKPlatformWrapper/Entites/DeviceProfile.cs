/*
 * Holds a device's serial number, service tag, manufacturer, model, OS details and a list of
 * string key-value pairs as metadata.
 */
using System.Collections.Generic;

namespace Torritix.Pla.SDKPlatformWrapper.Entites
{
    public class DeviceProfile
    {
        public string SerialNumber { get; set; }
        public string ServiceTag { get; set; }
        public string Manufacturer { get; set; }
        public string Model { get; set; }
        public OsProfile OsProfile { get; set; }
        public List<KeyValuePair<string, string>> Metadata { get; set; }
    }
}
