/*
 * Internal exception that the data security code throws for empty input, and that wraps failures
 * raised by the encryption or decryption calls.
 */
using System;

namespace Torritix.Pla.SDKPlatformWrapper.Exceptions
{
    class DataSecurityException: Exception 
    {
        public DataSecurityException()
        {
        }

        public DataSecurityException(String message)
            : base(message)
        {
        }

        public DataSecurityException(String message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
