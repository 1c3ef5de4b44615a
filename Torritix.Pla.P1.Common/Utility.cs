using Newtonsoft.Json.Linq;
using System;
using System.Text.RegularExpressions;

namespace Torritix.Pla.P1.Common
{
    internal static class Utility
    {
        /// <summary>
        /// True when the text is one JSON value; throws Newtonsoft's JsonException otherwise
        /// </summary>
        internal static bool ValidateJson(string json)
        {
            JToken.Parse(json);
            return true;
        }
    }

    internal static class ExceptionAnalyzer
    {
        private static readonly Regex Sensitive = new Regex(@"(SharedAccessSignature|sig=|PlatinumHmac|PlatinumAuthorizationKey)[^\s;,]*", RegexOptions.IgnoreCase);

        /// <summary>
        /// The exception as is, or a copy whose message has tokens and keys masked
        /// </summary>
        internal static Exception HideSensitiveData(Exception ex)
        {
            if (ex == null || !Sensitive.IsMatch(ex.Message))
            {
                return ex;
            }
            return new Exception(Sensitive.Replace(ex.Message, "$1***"));
        }
    }
}
