using System;

namespace Torritix.Pla.P1.MessageClient.Exceptions
{
    /// <summary>
    /// The proxy refused the request (407) or its settings are not usable
    /// </summary>
    public class ProxySettingException : Exception
    {
        public ProxySettingException(string message) : base(message) { }
    }

    /// <summary>
    /// The web service refused the request by its service policy
    /// </summary>
    public class ServicePolicyException : Exception
    {
        public ServicePolicyException(string code, string message) : base($"{code}: {message}") { }
    }

    /// <summary>
    /// The web service has disabled sending (service status 1205 or 1212) until its shutdown policy expires
    /// </summary>
    public class ServiceDisabledException : ServicePolicyException
    {
        public ServiceDisabledException(string statusCode, string statusMessage) : base(statusCode, statusMessage) { }
    }

    /// <summary>
    /// The storage folder cannot be created or written
    /// </summary>
    public class FolderPathException : Exception
    {
        public FolderPathException(string message) : base(message) { }
    }

    /// <summary>
    /// Reading the device's identity through WMI failed
    /// </summary>
    public class WmiException : Exception
    {
    }

    public class ExceptionReachedEventArgs : EventArgs
    {
        public ExceptionReachedEventArgs(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; }
    }
}
