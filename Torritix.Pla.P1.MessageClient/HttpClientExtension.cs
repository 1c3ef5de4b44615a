/*
 * Adds PostAsJsonAsync to HttpClient: the value is serialized with Newtonsoft.Json and posted as
 * UTF-8 application/json content, which is disposed once the response arrives.
 */
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace Torritix.Pla.P1.MessageClient
{
    internal static class HttpClientExtension
    {
        public static async Task<HttpResponseMessage> PostAsJsonAsync<T>(this HttpClient client, string uri, T value)
        {
            using (var stringContent = new StringContent(JsonConvert.SerializeObject(value), Encoding.UTF8, "application/json"))
            {
                return await client.PostAsync(uri, stringContent).ConfigureAwait(false);
            }
        }
    }
}
