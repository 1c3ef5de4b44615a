using System;
using System.Net;
using Torritix.Pla.P1.MessageClient.Exceptions;

namespace Torritix.Pla.P1.MessageClient
{
    internal static class InternetProxyExceptionHandler
    {
        /// <summary>
        /// Throws ProxySettingException when the exception, or one inside it, is a proxy's refusal (407)
        /// </summary>
        internal static void CheckForAndThrowProxySettingsException(ProxySettings proxy, Exception ex)
        {
            for (Exception e = ex; e != null; e = e.InnerException)
            {
                if ((e as WebException)?.Response is HttpWebResponse response && response.StatusCode == HttpStatusCode.ProxyAuthenticationRequired)
                {
                    throw new ProxySettingException($"{(int)response.StatusCode}:{response.StatusDescription}");
                }
            }
        }
    }
}
