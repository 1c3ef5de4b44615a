// Stand-in for the outside services the program talks to, on http://127.0.0.1:{port}/:
// - the Torritix telemetry web service: POST api/v1/endpointinfo (api key and HMAC checked) answers the event hub
//   endpoint info, pointing at this server, with a fresh SAS token;
// - the Event Hub ingestion: POST {hub}/publishers/{publisher}/messages (token checked) stores each event it receives
//   as one JSON line in {store}/events.jsonl;
// - the update server: GET .../{file} answers the file of that name (Version2.json, Profiles2.zip) from --updates DIR.
// Usage: mono Server.exe --port N --store DIR [--api-key KEY] [--secret SECRET] [--protocols HTTPS,AMQP]
//                        [--token-seconds 3600] [--endpoint-status 403|407] [--messages-status 407] [--updates DIR]
// --endpoint-status and --messages-status make those requests fail with that status (403: with a shutdown policy).
// At start it writes the simulated machine's SMBIOS identity (SIMULATED_MACHINE, see stubs/SimulatedMachine.cs) where
// Windows publishes it, the registry key HKLM\HARDWARE\DESCRIPTION\System\BIOS (Mono: under MONO_REGISTRY_PATH).
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Stubs.Server
{
    public static class Program
    {
        private static readonly object StoreLock = new object();
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings { DateParseHandling = DateParseHandling.None };
        private static string _prefix;
        private static string _store;
        private static string _apiKey;
        private static string _secret;
        private static string _protocols;
        private static int _tokenSeconds;
        private static int _endpointStatus;
        private static int _messagesStatus;
        private static string _updates;

        public static void Main(string[] args)
        {
            string Arg(string name, string fallback) => Array.IndexOf(args, name) is int i && i >= 0 && i + 1 < args.Length ? args[i + 1] : fallback;
            _prefix = $"http://127.0.0.1:{Arg("--port", "8080")}/";
            _store = Arg("--store", ".");
            _apiKey = Arg("--api-key", "<APP_ID>");
            _secret = Arg("--secret", "<APP_KEY>");
            _protocols = Arg("--protocols", "HTTPS,AMQP");
            _tokenSeconds = int.Parse(Arg("--token-seconds", "3600"));
            _endpointStatus = int.Parse(Arg("--endpoint-status", "200"));
            _messagesStatus = int.Parse(Arg("--messages-status", "201"));
            _updates = Arg("--updates", null);
            Directory.CreateDirectory(_store);
            SimulatedMachine.PublishSmbios();

            var listener = new HttpListener();
            listener.Prefixes.Add(_prefix);
            listener.Start();
            Console.WriteLine($"Listening on {_prefix}");
            while (true)
            {
                var context = listener.GetContext();
                Task.Run(() => Handle(context));
            }
        }

        private static void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            string body = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
            string path = request.Url.AbsolutePath.Trim('/');
            var messages = Regex.Match(path, "^([^/]+)/publishers/([^/]+)/messages$", RegexOptions.IgnoreCase);
            try
            {
                if (request.HttpMethod == "POST" && path.Equals("api/v1/endpointinfo", StringComparison.OrdinalIgnoreCase))
                {
                    EndPointInfo(context, body);
                }
                else if (request.HttpMethod == "POST" && messages.Success)
                {
                    Ingest(context, messages.Groups[1].Value, messages.Groups[2].Value, body);
                }
                else if (request.HttpMethod == "GET" && _updates != null && File.Exists(Path.Combine(_updates, Path.GetFileName(path))))
                {
                    var bytes = File.ReadAllBytes(Path.Combine(_updates, Path.GetFileName(path)));
                    context.Response.ContentLength64 = bytes.Length;
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    context.Response.Close();
                }
                else
                {
                    Answer(context, 404, null);
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
                Answer(context, 500, null);
            }
        }

        /// <summary>The endpoint info: the request's HMAC (HMAC-SHA256 of "name=value" pairs joined by '&amp;') checked with the secret.</summary>
        private static void EndPointInfo(HttpListenerContext context, string body)
        {
            var request = JObject.Parse(body);
            string text = string.Join("&", new[] { "Entropy", "SerialNumber", "GeoID" }.Select(n => $"{n}={request[n]}"));
            if (context.Request.Headers["PlatinumAuthorizationKey"] != _apiKey || context.Request.Headers["PlatinumHmac"] != Hmac(text))
            {
                Answer(context, 401, null);
            }
            else if (_endpointStatus == 403)
            {
                Answer(context, 403, new JObject { ["ServiceStatusCode"] = "1205", ["ServiceStatusMessage"] = "Service disabled", ["ShutdownDurationInDays"] = 1 });
            }
            else if (_endpointStatus != 200)
            {
                Answer(context, _endpointStatus, null);
            }
            else
            {
                var now = DateTime.UtcNow;
                string expiry = $"{now.AddSeconds(_tokenSeconds):s}";
                string token = $"SharedAccessSignature sr={Uri.EscapeDataString(_prefix)}&sig={Uri.EscapeDataString(Hmac(_prefix + expiry))}&se={expiry}&skn=send";
                Answer(context, 200, new JArray(new JObject
                {
                    ["NamespaceUrl"] = _prefix,
                    ["EventHubName"] = "telemetry",
                    ["Publisher"] = (string)request["SerialNumber"],
                    ["Token"] = token,
                    ["Priority"] = 1,
                    ["ProtocolOrder"] = _protocols,
                    ["CreatedUtc"] = now,
                    ["ExpiresUtc"] = now.AddSeconds(_tokenSeconds),
                }));
            }
        }

        /// <summary>Event Hub ingestion: a batch (application/vnd.microsoft.servicebus.json) or one event, stored line by line.</summary>
        private static void Ingest(HttpListenerContext context, string hub, string publisher, string body)
        {
            string token = context.Request.Headers["Authorization"] ?? string.Empty;
            var expiry = Regex.Match(token, "&se=([^&]+)").Groups[1].Value;
            if (!token.Contains($"&sig={Uri.EscapeDataString(Hmac(_prefix + expiry))}&") || !DateTime.TryParse(expiry, out DateTime expires) || expires < DateTime.UtcNow)
            {
                Answer(context, 401, null);
                return;
            }
            if (_messagesStatus != 201)
            {
                Answer(context, _messagesStatus, null);
                return;
            }
            var events = (context.Request.ContentType ?? string.Empty).Contains("servicebus.json")
                ? JArray.Parse(body).Select(e => ((string)e["Body"], (string)e["UserProperties"]?["PROTO"]))
                : new[] { (body, context.Request.Headers["PROTO"]) };
            lock (StoreLock)
            {
                foreach (var (data, protocol) in events)
                {
                    var line = new JObject { ["Hub"] = hub, ["Publisher"] = publisher, ["Protocol"] = protocol, ["Token"] = token, ["Event"] = JsonConvert.DeserializeObject<JToken>(data, Settings) };
                    File.AppendAllText(Path.Combine(_store, "events.jsonl"), line.ToString(Formatting.None) + "\n");
                }
            }
            Answer(context, 201, null);
        }

        /// <summary>HMAC-SHA256 with the secret, in base64: the request signatures and the SAS tokens this server issues.</summary>
        private static string Hmac(string text)
        {
            using (var sha = new HMACSHA256(Encoding.UTF8.GetBytes(_secret)))
            {
                return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(text)));
            }
        }

        private static void Answer(HttpListenerContext context, int status, JToken body)
        {
            context.Response.StatusCode = status;
            if (body != null)
            {
                var bytes = Encoding.UTF8.GetBytes(body.ToString(Formatting.None));
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            }
            context.Response.Close();
        }
    }
}
