/*
 * Holds an optional decryption callback: Decrypt passes the input through it, or returns the input
 * unchanged when the callback is null, which the private constructor always leaves it.
 */
using System;

namespace Torritix.Pla.P1.MessageClient
{
    internal class DecryptionHelper
    {
        Func<string, string> _decryptor;

        private DecryptionHelper()
        {
        }

        internal DecryptionHelper(Func<string, string> decryptionCallback)
        {
            _decryptor = decryptionCallback;
        }

        internal string Decrypt(string encryptedData)
        {
            if (this._decryptor != null)
            {
                return this._decryptor(encryptedData);
            }
            return encryptedData;
        }
    }
}
