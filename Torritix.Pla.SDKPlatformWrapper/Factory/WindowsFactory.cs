using Torritix.Pla.SDKPlatformWrapper.Product;

namespace Torritix.Pla.SDKPlatformWrapper.Factory
{
    /// <summary>
    /// Windows factory offers windows device statistics reader and windows data security provider
    /// </summary>
    public class WindowsFactory : ISDKPLatformProvider
    {
        /// <summary>
        /// Each call returns a new instance; nothing is cached or shared between callers.
        /// </summary>
        public IDeviceProfileReader GetDeviceProfileReader()
        {
            return new WindowsDeviceProfile();
        }

        public IDataSecurityProvider GetDataSecurity()
        {
            return new WindowsDataSecurity();
        }
    }
}
