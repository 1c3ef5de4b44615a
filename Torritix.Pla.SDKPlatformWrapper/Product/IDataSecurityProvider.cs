using System.Security.Cryptography;

namespace Torritix.Pla.SDKPlatformWrapper.Product
{
    /// <summary>
    /// Data security provider interface to encrypt and decrypt any sort of data
    /// </summary>
    public interface IDataSecurityProvider
    {
        /// <summary>
        /// Protects the data with the provided data protection scope (from the Windows DPAPI)
        /// </summary>
        /// <param name="data"></param>
        /// <param name="dataProtectionScope"></param>
        /// <returns>System is more secure using CurrentUser where each user context has 1-to-1 key to infoSec</returns>
        byte[] ProtectData(string data, DataProtectionScope dataProtectionScope);

        /// <summary>
        /// Unprotects the data with the provided data protection scope (from the Windows DPAPI)
        /// </summary>
        /// <param name="encryptedData"></param>
        /// <param name="dataProtectionScope"></param>
        /// <returns>System is more secure using CurrentUser where each user context has 1-to-1 key to infoSec</returns>
        string UnprotectData(byte[] encryptedData, DataProtectionScope dataProtectionScope);
    }
}
