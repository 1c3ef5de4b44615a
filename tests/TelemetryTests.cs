using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Torritix.Pla.P1.Common;
using Torritix.Pla.P1.MessageClient;
using Torritix.Pla.P1.MessageClient.Exceptions;
using Xunit;

namespace OCControl.Tests
{
    public class TelemetryTests
    {
        private const string ApiKey = "app-key";
        private const string Secret = "app-secret";

        public TelemetryTests() => Sandbox.Prepare(); // the sample machine

        /// <summary>stubs/Server started on a free loopback port, storing what it receives in a folder of its own.</summary>
        internal sealed class TelemetryServer : IDisposable
        {
            private readonly Process _process;

            public TelemetryServer(params string[] args)
            {
                var listener = new TcpListener(IPAddress.Loopback, 0);
                listener.Start();
                Port = ((IPEndPoint)listener.LocalEndpoint).Port;
                listener.Stop();
                var exe = Path.Combine(Sandbox.BaseDirectory, "Server.exe");
                var arguments = $"\"{exe}\" {string.Join(" ", args)} --port {Port} --store \"{Store}\" --api-key {ApiKey} --secret {Secret}";
                _process = Process.Start(new ProcessStartInfo("mono", arguments) { UseShellExecute = false, RedirectStandardOutput = true });
                Assert.StartsWith("Listening", _process.StandardOutput.ReadLine());
            }

            public int Port { get; }

            public string Store { get; } = NewFolder();

            public List<JObject> Events => File.Exists(Path.Combine(Store, "events.jsonl"))
                ? File.ReadAllLines(Path.Combine(Store, "events.jsonl")).Select(JObject.Parse).ToList()
                : new List<JObject>();

            public void Dispose() => _process.Kill();
        }

        private static string NewFolder() => Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "telemetry-tests", Guid.NewGuid().ToString("N"))).FullName;

        private static QueueMessageClient Client(TelemetryServer server, string secret = Secret) => new QueueMessageClient(new MessageClientConfiguration
        {
            WebSvcEndPoint = $"http://127.0.0.1:{server.Port}/",
            ApiKey = ApiKey,
            SecretKey = secret,
            FolderPath = NewFolder(),
            ApplicationVersion = "2.1.0",
        });

        private static string Event(string value) => new JObject { ["EUID"] = Guid.NewGuid().ToString(), ["ET"] = "Heartbeat", ["EV"] = value }.ToString();

        private static string[] StoredFiles(QueueMessageClient client) => Directory.GetFiles(Path.Combine(client.Configuration.FolderPath, ApiKey), "*.txt", SearchOption.AllDirectories);

        [Fact]
        public void QueuedEventIsStoredEncrypted()
        {
            using (var server = new TelemetryServer())
            {
                var client = Client(server);
                var json = Event("first run");

                client.QueueEvent(json);

                var file = StoredFiles(client).Single();
                Assert.DoesNotContain("first run", File.ReadAllText(file));
                Assert.Equal(json, client.SDKPlatformClient.UnprotectData(File.ReadAllBytes(file)));
                Assert.Empty(server.Events);
            }
        }

        [Theory]
        [InlineData("HTTPS,AMQP", "HTTPS")]
        [InlineData("AMQP,HTTPS", "AMQP")]
        public void StoredEventsArriveEnrichedOverTheFirstProtocol(string protocolOrder, string protocol)
        {
            using (var server = new TelemetryServer("--protocols", protocolOrder))
            {
                var client = Client(server);
                var euids = new[] { Event("one"), Event("two") }.Select(e => { client.QueueEvent(e); return (string)JObject.Parse(e)["EUID"]; }).ToList();

                client.SendStoredEvents();

                Assert.Equal(euids, server.Events.Select(e => (string)e["Event"]["EUID"]));
                Assert.All(server.Events, e => Assert.Equal(new[] { "telemetry", "CYB7X2K93", protocol }, new[] { (string)e["Hub"], (string)e["Publisher"], (string)e["Protocol"] }));
                var sent = server.Events[0]["Event"];
                Assert.Equal(new[] { "one", "7X2K93J", "CYB7X2K93", "Cyberel", "Cyberel Aurora Ryzen Edition R14", "10.0.22631", "48", ApiKey, "2.1.0", "1.0" },
                    new[] { "EV", "ST", "SN", "MFR", "PN", "OSVer", "OSSku", "AppKey", "AppVersion", "SV" }.Select(f => (string)sent[f]));
                Assert.True(Guid.TryParse((string)sent["DAID"], out _));
                Assert.Empty(StoredFiles(client));
            }
        }

        [Fact]
        public void EventThatDoesNotFitTheBatchIsSentInTheNext()
        {
            using (var server = new TelemetryServer())
            {
                var client = Client(server);
                var events = Enumerable.Range(0, 5).Select(i => Event(new string('x', 60000))).ToList();
                events.ForEach(client.QueueEvent);

                client.SendStoredEvents();

                Assert.Equal(5, server.Events.Count);
                Assert.Empty(StoredFiles(client));
            }
        }

        [Fact]
        public void EventSentNowArrivesOverHttps()
        {
            using (var server = new TelemetryServer())
            {
                var client = Client(server);
                var json = Event("now");

                var result = client.SendEvent(json);

                Assert.True(result.Success, result.Message);
                Assert.Equal(EventSentType.Direct, result.SentType);
                Assert.Equal((string)JObject.Parse(json)["EUID"], result.EUID);
                var received = server.Events.Single();
                Assert.Equal("HTTPS", (string)received["Protocol"]);
                Assert.Equal(new[] { "now", "CYB7X2K93" }, new[] { (string)received["Event"]["EV"], (string)received["Event"]["SN"] });
            }
        }

        [Fact]
        public void ScheduledProfileRefreshSavesTheDeviceProfile()
        {
            using (var server = new TelemetryServer())
            {
                var client = Client(server);
                var settings = Path.Combine(client.Configuration.FolderPath, ApiKey, "Settings.dat");

                client.StartProfileRefresh(TimeSpan.FromHours(1));
                for (int i = 0; i < 100 && !File.Exists(settings); i++)
                {
                    Thread.Sleep(100);
                }
                client.StopProfileRefresh();

                Assert.Contains("<SerialNumber>CYB7X2K93</SerialNumber>", client.SDKPlatformClient.UnprotectData(File.ReadAllBytes(settings)));
            }
        }

        [Fact]
        public void LogFileEventArrivesWithTheCompressedXml()
        {
            using (var server = new TelemetryServer())
            {
                var client = Client(server);
                var xml = Path.Combine(client.Configuration.FolderPath, "log.xml");
                File.WriteAllText(xml, "<log><entry level=\"info\">started</entry></log>");

                client.QueueLogFile(xml, EventTelementryType.LOG, "ServiceLog");
                client.SendStoredEvents();

                var sent = server.Events.Single()["Event"];
                Assert.Equal(new[] { "ServiceLog", "LOG" }, new[] { (string)sent["ET"], (string)sent["ETT"] });
                using (var unzip = new GZipStream(new MemoryStream(Convert.FromBase64String((string)sent["EV"])), CompressionMode.Decompress))
                {
                    Assert.Equal("<log><entry level=\"info\">started</entry></log>", new StreamReader(unzip).ReadToEnd());
                }
            }
        }

        [Fact]
        public void HardwareEventArrivesWithItsData()
        {
            using (var server = new TelemetryServer())
            {
                var client = Client(server);

                client.QueueHardwareEvent(HardwareEventType.Fan, new byte[] { 1, 2, 3 });
                client.SendStoredEvents();

                var sent = server.Events.Single()["Event"];
                Assert.Equal(new[] { "Fan", "HW", "AQID" }, new[] { (string)sent["ET"], (string)sent["ETT"], (string)sent["EV"] });
                Assert.StartsWith("SDK-", (string)sent["SRC"]);
            }
        }

        [Fact]
        public void JsonInputsAreValidOnlyWhenEachIsJson()
        {
            using (var server = new TelemetryServer())
            {
                var client = Client(server);

                Assert.True(client.ValidateJsonInputs("{\"fan\":50}", "42", "\"text\""));
                Assert.False(client.ValidateJsonInputs("{\"fan\":50}", "{fan"));
            }
        }

        [Fact]
        public void FieldRulesUpdateInPlaceAndEmbedComplexValues()
        {
            var fields = MessageTransformer.MessageToFields("{\"EUID\":\"1\",\"TS\":\"2024-01-02 03:04:05.000\",\"N\":7,\"EV\":{\"a\":\"b\"}}");
            var first = fields[0];

            MessageTransformer.FieldsUpdate(fields, "euid", "2", false, false);
            MessageTransformer.FieldsUpdate(fields, "Quote", "say \"hi\"");
            MessageTransformer.FieldsUpdate(fields, "EV", MessageTransformer.ValueFromFields(fields, "EV"), true, false);
            fields = MessageTransformer.RemoveField(fields, "N");

            Assert.Same(first, fields[0]);
            Assert.Equal("{\"EUID\":\"2\",\"TS\":\"2024-01-02 03:04:05.000\",\"EV\":{\"a\":\"b\"},\"Quote\":\"say \\\"hi\\\"\"}", MessageTransformer.FieldsToMessage(fields));
            Assert.Equal("{\"EUID\":\"3\",\"SN\":\"X\"}", MessageTransformer.JsonAddUpdate("{\"EUID\":\"1\"}", "{\"EUID\":\"3\",\"SN\":\"X\"}"));
            Assert.Null(MessageTransformer.ValueFromFields(fields, "N"));
            Assert.ThrowsAny<JsonException>(() => MessageTransformer.MessageToFields("[1]"));
        }

        [Fact]
        public void WrongSecretFailsTheHmacAndTheEventIsStored()
        {
            using (var server = new TelemetryServer())
            {
                var client = Client(server, "other-secret");

                var result = client.SendEvent(Event("now"));

                Assert.False(result.Success);
                Assert.Equal(EventSentType.StoreAndFwd, result.SentType);
                Assert.Single(StoredFiles(client));
                Assert.Empty(server.Events);
            }
        }

        [Fact]
        public void ShutdownPolicyOn403StopsSendingUntilItExpires()
        {
            QueueMessageClient client;
            using (var server = new TelemetryServer("--endpoint-status", "403"))
            {
                client = Client(server);
                client.QueueEvent(Event("one"));

                Assert.Throws<ServiceDisabledException>(() => client.SendStoredEvents());
            }
            using (var server = new TelemetryServer())
            {
                client.Configuration.WebSvcEndPoint = $"http://127.0.0.1:{server.Port}/";

                Assert.Throws<ServiceDisabledException>(() => client.SendStoredEvents());
                Assert.Throws<ServiceDisabledException>(() => client.SendEvent(Event("two")));
                Assert.Empty(server.Events);
                Assert.Single(StoredFiles(client));
            }
        }

        [Fact]
        public void ExpiredEndpointIsFetchedAgain()
        {
            using (var server = new TelemetryServer("--token-seconds", "1"))
            {
                var client = Client(server);
                client.QueueEvent(Event("one"));
                client.SendStoredEvents();
                Thread.Sleep(1500);
                client.QueueEvent(Event("two"));
                client.SendStoredEvents();

                Assert.Equal(new[] { "one", "two" }, server.Events.Select(e => (string)e["Event"]["EV"]));
                Assert.NotEqual((string)server.Events[0]["Token"], (string)server.Events[1]["Token"]);
            }
        }

        [Fact]
        public void UnreadableStoredEventIsCleanedUp()
        {
            using (var server = new TelemetryServer())
            {
                var client = Client(server);
                client.QueueEvent(Event("good"));
                var bad = Path.Combine(Path.GetDirectoryName(StoredFiles(client)[0]), "bad.txt");
                File.WriteAllBytes(bad, new byte[] { 1, 2, 3, 4 });

                client.SendStoredEvents();

                Assert.Equal("good", (string)server.Events.Single()["Event"]["EV"]);
                Assert.Empty(StoredFiles(client));
            }
        }

        [Fact]
        public void ProxyRefusal407RaisesProxySettingExceptionAndKeepsTheEvent()
        {
            using (var server = new TelemetryServer("--messages-status", "407"))
            {
                var client = Client(server);
                client.QueueEvent(Event("one"));

                Assert.Throws<ProxySettingException>(() => client.SendStoredEvents());
                Assert.Single(StoredFiles(client));
            }
        }

        [Fact]
        public void PlatformClientReadsTheDeviceProfileAndProtectsData()
        {
            using (var server = new TelemetryServer())
            {
                var platform = Client(server).SDKPlatformClient;

                var device = platform.GetDeviceProfile();

                Assert.Equal(new[] { "CYB7X2K93", "7X2K93J", "Cyberel", "Cyberel Aurora Ryzen Edition R14", "10.0.22631", "48" },
                    new[] { device.SerialNumber, device.ServiceTag, device.Manufacturer, device.Model, device.OsProfile.OsVersion, device.OsProfile.OSSKU });
                var secret = platform.ProtectData("secret data", DataProtectionScope.LocalMachine);
                Assert.DoesNotContain("secret data", Encoding.UTF8.GetString(secret));
                Assert.Equal("secret data", platform.UnprotectData(secret, DataProtectionScope.LocalMachine));
            }
        }
    }
}
