using Torritix.Pla.SDKPlatformWrapper.Entites;

namespace Torritix.Pla.SDKPlatformWrapper.Product
{
    /// <summary>
    /// Device profile reader which helps to interface os to get its statistics information
    /// </summary>
    public interface IDeviceProfileReader
    {
        /// <summary>
        /// Returns the device profile statistics of an OS
        /// </summary>
        /// <returns></returns>
        DeviceProfile QueryOSToGetProfile();
    }
}
