/*
 * Encrypts strings to bytes and back with the Windows DPAPI through ProtectedData, using UTF-8 for
 * the text and no extra entropy. Empty input is rejected up front, and any failure inside the API
 * surfaces as DataSecurityException with the original exception kept as the inner exception.
 */
using Torritix.Pla.SDKPlatformWrapper.Exceptions;
using System;
using System.Security.Cryptography;
using System.Text;

namespace Torritix.Pla.SDKPlatformWrapper.Product
{
    public class WindowsDataSecurity : IDataSecurityProvider
    {
        /// <summary>
        /// Defaults to machine scope, which lets any user on the same machine unprotect the result;
        /// decryption must use the same scope that was used here.
        /// </summary>
        public byte[] ProtectData(string data, DataProtectionScope dataProtectionScope = DataProtectionScope.LocalMachine)
        {
            if (String.IsNullOrEmpty(data))
                throw new DataSecurityException("Data for encryption is null or empty");
            try
            {
                return ProtectedData.Protect(Encoding.UTF8.GetBytes(data), null, dataProtectionScope);
            }
            catch (Exception e)
            {
                throw new DataSecurityException("Error occurred while encrypting the data.", e);
            }
        }

        /// <summary>
        /// After decoding, the plaintext byte buffer is zeroed so the decrypted bytes do not stay
        /// in that array, although the returned string still holds the text.
        /// </summary>
        public string UnprotectData(byte[] data, DataProtectionScope dataProtectionScope = DataProtectionScope.LocalMachine)
        {
            if (data == null || data.Length == 0)
                throw new DataSecurityException("Data for decryption is null or empty");
            try
            {
                var unprotectedData = ProtectedData.Unprotect(data, null, dataProtectionScope);
                var unprotectString = Encoding.UTF8.GetString(unprotectedData);

                // Clear byte array
                Array.Clear(unprotectedData, 0, unprotectedData.Length);
                unprotectedData = null;
                return unprotectString;
            }
            catch (Exception e)
            {
                throw new DataSecurityException("Error occurred while decrypting the data.", e);
            }
        }
    }
}
