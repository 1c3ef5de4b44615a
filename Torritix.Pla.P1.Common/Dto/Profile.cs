using Torritix.Pla.SDKPlatformWrapper.Entites;

namespace Torritix.Pla.P1.Common.Dto
{
    /// <summary>
    /// The saved device profile
    /// </summary>
    public class Profile
    {
        public DeviceProfile Device { get; set; }
        public string lastSavedDateTime { get; set; }
    }
}
