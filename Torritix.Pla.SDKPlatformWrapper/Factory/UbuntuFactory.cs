/*
 * Platform provider whose reader and data security methods both throw
 * PlatformNotSupportedException, so constructing an SDKPlatformClient with it throws immediately.
 */
using Torritix.Pla.SDKPlatformWrapper.Product;
using System;

namespace Torritix.Pla.SDKPlatformWrapper.Factory
{
    /// <summary>
    /// Yet to implemented
    /// </summary>
    public class UbuntuFactory : ISDKPLatformProvider
    {
        public IDataSecurityProvider GetDataSecurity()
        {
            throw new PlatformNotSupportedException();
        }

        public IDeviceProfileReader GetDeviceProfileReader()
        {
            throw new PlatformNotSupportedException();
        }
    }
}
