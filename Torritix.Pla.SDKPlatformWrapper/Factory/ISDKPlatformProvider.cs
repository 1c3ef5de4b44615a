using Torritix.Pla.SDKPlatformWrapper.Product;

namespace Torritix.Pla.SDKPlatformWrapper.Factory
{
    /// <summary>
    /// OS Platform provider
    /// </summary>
    public interface ISDKPLatformProvider
    {
        /// <summary>
        /// Returns the respective device profile reader of the os oltaform
        /// </summary>
        /// <returns></returns>
        IDeviceProfileReader GetDeviceProfileReader();

        /// <summary>
        /// Returns the respective data security of the os platform
        /// </summary>
        /// <returns></returns>
        IDataSecurityProvider GetDataSecurity();
    }
}
