/*
 * String-valued OS details for a device profile: geo ID, version, SKU, UI language and OOBE date.
 */
namespace Torritix.Pla.SDKPlatformWrapper.Entites
{
    public class OsProfile
    {
        public string GeoId { get; set; }
        public string OsVersion { get; set; }
        public string OSSKU { get; set; }
        public string OsLanguage { get; set; }
        public string OobeDate { get; set; }
    }
}
