using Torritix.Pla.SDKPlatformWrapper.Entites;
using Torritix.Pla.SDKPlatformWrapper.Factory;
using Torritix.Pla.SDKPlatformWrapper.Product;
using System.Security.Cryptography;

namespace Torritix.Pla.SDKPlatformWrapper
{
    /// <summary>
    /// SDK platform client offers interface to get device profile information
    /// </summary>
    public class SDKPlatformClient
    {
        /// <summary>
        /// Both providers are obtained once in the constructor and reused for every call.
        /// </summary>
        IDeviceProfileReader _deviceProfile;
        IDataSecurityProvider _dataSecurity;

        /// <summary>
        /// Constructor that provides the respective profile reader 
        /// </summary>
        /// <returns></returns>
        public SDKPlatformClient(ISDKPLatformProvider sdkFactory)
        {
            // Both getters run here, so a factory that throws, such as UbuntuFactory, fails at
            // construction rather than on later calls.
            _deviceProfile = sdkFactory.GetDeviceProfileReader();
            _dataSecurity = sdkFactory.GetDataSecurity();
        }


        /// <summary>
        /// Returns device profile
        /// </summary>
        /// <returns></returns>
        public DeviceProfile GetDeviceProfile()
        {
            return _deviceProfile.QueryOSToGetProfile();
        }


        /// <summary>
        /// Gets the encrypted data from the respective os provider
        /// </summary>
        /// <param name="data"></param>
        /// <param name="dataProtectionScope"></param>
        /// <returns></returns>
        public byte[] ProtectData(string data, DataProtectionScope dataProtectionScope = DataProtectionScope.LocalMachine)
        {
            // Defaults to LocalMachine, matching WindowsDataSecurity, so any user on the machine
            // can decrypt the result.
            return _dataSecurity.ProtectData(data, dataProtectionScope);
        }
        /// <summary>
        /// Gets the decrypted data from the respective os provider
        /// </summary>
        /// <param name="encryptedData"></param>
        /// <param name="dataProtectionScope"></param>
        /// <returns></returns>
        public string UnprotectData(byte[] encryptedData, DataProtectionScope dataProtectionScope = DataProtectionScope.LocalMachine)
        {
            // Null, empty or undecryptable input surfaces as the provider's exception and is not
            // wrapped again here.
            return _dataSecurity.UnprotectData(encryptedData, dataProtectionScope);
        }

    }
}
