/*
 * Public, serializable exception thrown when a required device profile field, such as manufacturer
 * or serial number, stays empty after repeated OS queries.
 */
using System;

namespace Torritix.Pla.SDKPlatformWrapper.Exceptions
{
    /// <summary>
    /// Exception implementation for device profile exception
    /// </summary>
    [Serializable]
    public class DeviceProfileQueryException : Exception
    {
        public DeviceProfileQueryException()
        {
        }

        public DeviceProfileQueryException(String message) : base(message)
        {
        }

        public DeviceProfileQueryException(String message, Exception inner) : base(message, inner)
        {
        }
    }
}
