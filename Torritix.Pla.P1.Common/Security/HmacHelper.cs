using System;
using System.Collections.Specialized;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Torritix.Pla.P1.Common.Security
{
    internal static class HmacHelper
    {
        /// <summary>
        /// Base64 HMAC-SHA256, keyed with the secret, of the values as "name=value" pairs joined by '&amp;'
        /// </summary>
        internal static string GenerateHmac(string secretKey, NameValueCollection values)
        {
            string text = string.Join("&", values.AllKeys.Select(k => $"{k}={values[k]}"));
            using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(secretKey)))
            {
                return Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(text)));
            }
        }

        internal static string MakeRandomString()
        {
            var bytes = new byte[16];
            using (var random = RandomNumberGenerator.Create())
            {
                random.GetBytes(bytes);
            }
            return Convert.ToBase64String(bytes);
        }
    }
}
