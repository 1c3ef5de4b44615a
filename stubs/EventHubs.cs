// Stand-in for Microsoft.Azure.EventHubs (the event hub client, not served by the package registry): the members the
// Torritix message client calls. A batch is sent to the hub over its REST interface, not AMQP: POST of the events to
// {endpoint}{hub}/publishers/{publisher}/messages with the SAS token in the Authorization header.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Microsoft.Azure.EventHubs
{
    public class EventHubsConnectionStringBuilder
    {
        private readonly Uri _endpoint;
        private readonly string _entityPath;
        private readonly TimeSpan _operationTimeout;

        public EventHubsConnectionStringBuilder(Uri endpointAddress, string entityPath, string sharedAccessSignature, TimeSpan operationTimeout)
        {
            _endpoint = endpointAddress;
            _entityPath = entityPath;
            SharedAccessSignature = sharedAccessSignature;
            _operationTimeout = operationTimeout;
        }

        public string SharedAccessSignature { get; set; }

        public override string ToString() =>
            $"Endpoint={_endpoint};EntityPath={_entityPath};SharedAccessSignature={SharedAccessSignature};OperationTimeout={_operationTimeout}";
    }

    public class EventHubClient
    {
        private readonly string _messagesUri;
        private readonly string _signature;

        private EventHubClient(string connectionString)
        {
            var parts = connectionString.Split(';').Select(p => p.Split(new[] { '=' }, 2)).ToDictionary(p => p[0], p => p[1]);
            _messagesUri = $"{parts["Endpoint"].Replace("sb:", "https:").TrimEnd('/')}/{parts["EntityPath"]}/messages";
            _signature = parts["SharedAccessSignature"];
        }

        public static EventHubClient CreateFromConnectionString(string connectionString) => new EventHubClient(connectionString);

        public bool IsClosed { get; private set; }

        public EventDataBatch CreateBatch() => new EventDataBatch(256 * 1024);

        public Task SendAsync(IEnumerable<EventData> events)
        {
            var batch = events.Select(e => new { Body = Encoding.UTF8.GetString(e.Body), UserProperties = e.Properties });
            using (var client = new WebClient { Encoding = Encoding.UTF8 })
            {
                client.Headers[HttpRequestHeader.Authorization] = _signature;
                client.Headers[HttpRequestHeader.ContentType] = "application/vnd.microsoft.servicebus.json";
                client.UploadString(_messagesUri, JsonConvert.SerializeObject(batch));
            }
            return Task.CompletedTask;
        }

        public Task CloseAsync()
        {
            IsClosed = true;
            return Task.CompletedTask;
        }
    }

    public class EventData
    {
        public EventData(byte[] array)
        {
            Body = array;
        }

        internal byte[] Body { get; }

        public IDictionary<string, object> Properties { get; } = new Dictionary<string, object>();
    }

    public class EventDataBatch : IDisposable
    {
        private readonly long _maxSize;
        private readonly List<EventData> _events = new List<EventData>();
        private long _size;

        public EventDataBatch(long maxSizeInBytes, string partitionKey = null)
        {
            _maxSize = maxSizeInBytes;
        }

        public int Count => _events.Count;

        public bool TryAdd(EventData eventData)
        {
            if (_size + eventData.Body.Length > _maxSize)
            {
                return false;
            }
            _size += eventData.Body.Length;
            _events.Add(eventData);
            return true;
        }

        public IEnumerable<EventData> ToEnumerable() => _events;

        public void Dispose() => _events.Clear();
    }
}
