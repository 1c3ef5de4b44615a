/*
 * Builds the HTTP clients and proxy setup used to reach a signed web service and an Azure Event
 * Hub. It keeps a device profile and endpoint data as files on disk, queues events as text files
 * and later sends them in batches. The send path runs SendBatchEvents, then GetEventHubEndpoint,
 * GetEndPointInfo and EndPointInfoGet, which calls MakeEndpointClient and MakeHttpClient. Events
 * go out through SendEventViaHttp or SendEventViaAMQP, in the order the endpoint allows.
 * BuildMessage and SendEvent do the same enrichment and HTTPS post for a single event. Shared
 * state comes from static instances: QueueMessageClient._instance for folder and API key,
 * PlatinumBatchOptions._instance for limits, and ServicePolicyHelper._shutdownPolicy for a stored
 * shutdown policy.
 */
using Torritix.Pla.P1.Common;
using Torritix.Pla.P1.Common.Dto;
using Torritix.Pla.P1.Common.Security;
using Torritix.Pla.P1.MessageClient.Exceptions;
using Torritix.Pla.SDKPlatformWrapper.Entites;
using Microsoft.Azure.EventHubs;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security;
using System.Text;
using System.Threading.Tasks;

namespace Torritix.Pla.P1.MessageClient
{
    internal class MessageHelper
    {
        #region MagicValues
        private const char Data_Separator = '|';
        /// <summary>
        /// Extension for each queued event file; QueueEvent appends it after the time prefix and
        /// the event's EUID.
        /// </summary>
        private const string Text_File_Extension = ".txt";

        /// <summary>
        /// Key that records which protocol carried an event. It is a request header in
        /// MakeEventHubClient, an EventData property in the AMQP batch, and a user property in each
        /// element of the HTTP batch body.
        /// </summary>
        private const string EVENT_SENDING_PROTOCOL_KEY = "PROTO";
        private const string AMQP_PROTOCOL = "AMQP";
        private const string HTTP_PROTOCOL = "HTTPS";
        /// <summary>
        /// Byte limit, 256000, used in three places: the capacity of each EventDataBatch in
        /// SendBatchEvents, and the per-message size checks in SendBatchEvents and SendEvent.
        /// </summary>
        private const int BATCH_MEMORY_SIZE = 256000;

        #endregion MagicValues

        /// <summary>
        /// Retrieves Http Client for the endpoint web service, with the api key and hmac headers set
        /// </summary>
        /// <param name="webSvcEndPoint">web service endpoint</param>
        /// <param name="apiKey">application api key</param>
        /// <param name="hmac">hmac of the request</param>
        /// <param name="timeOut">timeout in seconds</param>
        /// <param name="proxySetting">proxy settings</param>
        /// <returns>in memory reference for the client to be used.</returns>
        private static HttpClient MakeEndpointClient(string webSvcEndPoint, string apiKey, string hmac, int timeOut, ProxySettings proxySetting)
        {
            // The proxy choice is made in MakeHttpClient. If the settings have no Proxy object and
            // a blank ProxyUri, that call throws ProxySettingException before any header is set.
            HttpClient client = MakeHttpClient(webSvcEndPoint, proxySetting);
            // The API key and the HMAC are sent as two custom default headers. The caller computes
            // the HMAC over the request's name-value fields with the secret key, so the header
            // matches one specific request body.
            client.DefaultRequestHeaders.Add("PlatinumAuthorizationKey", apiKey); 
            client.DefaultRequestHeaders.Add("PlatinumHmac", hmac);
            client.BaseAddress = new Uri(webSvcEndPoint);
            // The timeout is given in whole seconds. For example, a configured value of 30 gives
            // TimeSpan(0, 0, 30), so each request is abandoned after 30 seconds.
            client.Timeout = new TimeSpan(0, 0, timeOut);
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));            
            return client;
        }

        /// <summary>
        /// Event Hub REST calls carry the endpoint's token in this header, both in
        /// MakeEventHubClient and on the WebClient in SendEventViaHttp.
        /// </summary>
        private const string AUTHORIZATION_HEADER = "Authorization";
        /// <summary>
        /// Key for the event text in each element of the JSON array posted by SendEventViaHttp.
        /// </summary>
        private const string HTTP_EVENT_BATCH_BODY_TAG = "Body";
        /// <summary>
        /// Pair added next to the protocol key in each HTTP-sent event's user properties.
        /// </summary>
        private const string AMQP_FAILURE_TAG = "FLAG";
        private const string AMQP_FAILURE_TAG_VALUE = "QUARTZ";
        /// <summary>
        /// Key for the per-event property dictionary in the HTTP batch body.
        /// </summary>
        private const string HTTP_EVENT_USER_PROPERTY_TAG = "UserProperties";
        /// <summary>
        /// Content type set on the WebClient for the batched JSON array post.
        /// </summary>
        private const string HTTP_BATCH_SEND_CONTENT_TYPE = "application/vnd.microsoft.servicebus.json";
        /// <summary>
        /// Wait between the three HTTP upload attempts. It is multiplied by 1000 to give
        /// milliseconds for Task.Delay, so 15 becomes a 15000 ms wait.
        /// </summary>
        private const int EVENTHUB_WEBCLIENT_RETRY_INTERVAL = 15; // in seconds

        /// <summary>
        /// Retrieves Http Client for the defined eventHub
        /// </summary>
        /// <param name="eventHubUri">event hub Uri</param>
        /// <param name="endpoint">event hub endpoint</param>
        /// <returns>in memory reference for the client to be used.</returns>
        private static HttpClient MakeEventHubClient(string eventHubUri, EndPointInfo endpoint, int timeOut, ProxySettings proxySetting)
        {
            HttpClient client = MakeHttpClient(eventHubUri, proxySetting);
            client.Timeout = new TimeSpan(0, 0, timeOut);
            // TryAddWithoutValidation puts the token text in as-is. Add would first parse it as an
            // authorization header value.
            client.DefaultRequestHeaders.TryAddWithoutValidation(AUTHORIZATION_HEADER, endpoint.Token);
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            // Marks every request from this client as sent over HTTPS, matching the property key
            // used for AMQP events.
            client.DefaultRequestHeaders.Add(MessageHelper.EVENT_SENDING_PROTOCOL_KEY, MessageHelper.HTTP_PROTOCOL);
            return client;
        }

        /// <summary>
        /// Picks a proxy for the client in one of three ways. With no settings at all, it uses the
        /// system default proxy for requestUri with the current user's default credentials. When
        /// the settings carry a ready Proxy object, that object is used. Otherwise it builds a
        /// WebProxy from ProxyUri and the username, password and domain, after ValidateProxy
        /// confirms ProxyUri is present.
        /// </summary>
        private static HttpClient MakeHttpClient(string requestUri, ProxySettings proxySetting)
        {
            HttpClient client = null;
            // The second test is reached only when proxySetting is not null, so this branch covers
            // "no settings" and "explicit proxy object". The else-if covers settings given as
            // separate fields.
            if (proxySetting == null || proxySetting?.Proxy != null)
            {
                HttpClientHandler handler = new HttpClientHandler();
                if (proxySetting?.Proxy == null)
                {
                    // HttpWebRequest exposes the system default proxy chosen for this address. The
                    // cast assumes requestUri is an http or https URI, so any other scheme fails
                    // here.
                    var proxyURL = ((HttpWebRequest)WebRequest.Create(requestUri)).Proxy;
                    proxyURL.Credentials = CredentialCache.DefaultCredentials;
                    handler.Proxy = proxyURL;
                }
                else
                {
                    handler.Proxy = proxySetting.Proxy;
                }
                client = new HttpClient(handler);
            }
            else if (ValidateProxy(proxySetting))
            {
                // The address is the URI text followed by a colon and the URI's port.
                string proxyAddress = string.Format("{0}:{1}", proxySetting.ProxyUri.ToString(), proxySetting?.ProxyUri?.Port);
                var credentials = new NetworkCredential(proxySetting?.Username, proxySetting?.Password, proxySetting.Domain);
                // The false argument sets BypassOnLocal off, so local addresses also go through
                // this proxy.
                var webProxy = new WebProxy(proxyAddress, false)
                {
                    UseDefaultCredentials = false,
                    Credentials = credentials
                };

                // With UseDefaultCredentials and PreAuthenticate turned off, the only credentials
                // offered are the ones on the WebProxy.
                client = new HttpClient(new HttpClientHandler()
                {
                    Proxy = webProxy,
                    PreAuthenticate = false,
                    UseDefaultCredentials = false,
                });
            }

            return client;
        }

        /// <summary>
        /// Posts an endpoint request to the configured web service and returns the raw JSON body on
        /// success. A success also removes any saved error profile. Failures are mapped by status
        /// code. A 403 is read as a ShutdownPolicy. A 407 becomes ProxySettingException. A 503
        /// becomes a WebException carrying the numeric code. Every other failure, including a 403
        /// whose policy code is not one of the two handled, ends as a WebException with
        /// ReceiveFailure.
        /// </summary>
        private static string EndPointInfoGet(EndPointInfoRequest endPointRequest, MessageClientConfiguration configuration)
        {
            string path = SettingHelper.GetApiPath();
            string response = null;
            ShutdownPolicy shutdownPolicy = null;
            // The HMAC is computed over the same request object that is posted as the body, so it
            // has to be rebuilt whenever the request's fields change.
            string hmac = HmacHelper.GenerateHmac(configuration.SecretKey, endPointRequest.ToNameValueCollection());
            try
            {
                using (var client = MakeEndpointClient(configuration.WebSvcEndPoint, configuration.ApiKey, hmac, configuration.Timeout, configuration.UserProxy))
                {
                    // Blocking on .Result runs the request synchronously. Any transport failure
                    // surfaces as an AggregateException, which reaches the general catch below.
                    var result = client.PostAsJsonAsync(path, endPointRequest).Result;
                    response = result.Content.ReadAsStringAsync().Result;
                    if (!result.IsSuccessStatusCode)
                    {
                        response = result.Content.ReadAsStringAsync().Result;
                        SDKLogger.Error($"Getting endpoint info failed with status code {result.StatusCode}-{result.ReasonPhrase}");

                        if (result.StatusCode == HttpStatusCode.Forbidden)
                        {
                            response = result.Content.ReadAsStringAsync().Result;
                            // Only a 403 body is read as a policy. A body that deserializes to
                            // null yields ServicePolicyException with the status code and reason
                            // phrase.
                            shutdownPolicy = JsonConvert.DeserializeObject<ShutdownPolicy>(response);
                            if (shutdownPolicy == null)
                            {

                                throw new ServicePolicyException(result.StatusCode.ToString(), result.ReasonPhrase);
                            }
                            // For these two service status codes the policy is stamped with the
                            // local time and saved, and sending is disabled by throwing
                            // ServiceDisabledException. SendBatchEvents later loads this saved
                            // policy and refuses to send until it has expired.
                            if (shutdownPolicy != null && (shutdownPolicy.ServiceStatusCode == "1205" || shutdownPolicy.ServiceStatusCode == "1212"))
                            {
                                shutdownPolicy.CreatedUtc = DateTime.UtcNow;
                                // The expiry is counted from now. For example, a
                                // ShutdownDurationInDays of 3 sets ExpiresUtc to three days after
                                // CreatedUtc.
                                shutdownPolicy.ExpiresUtc = DateTime.UtcNow.AddDays(shutdownPolicy.ShutdownDurationInDays);
                                // The folder and key come from the QueueMessageClient singleton,
                                // not from the configuration argument, so that instance must
                                // already exist.
                                FileHelper.SaveErrorProfile(QueueMessageClient._instance.Configuration.FolderPath, QueueMessageClient._instance.Configuration.ApiKey, shutdownPolicy);
                                throw new ServiceDisabledException(shutdownPolicy.ServiceStatusCode, shutdownPolicy.ServiceStatusMessage);
                            }
                        }
                        else if (result.StatusCode == HttpStatusCode.ProxyAuthenticationRequired)
                        {
                            throw new ProxySettingException($"{(int)result.StatusCode}:{result.ReasonPhrase}");
                        }
                        else if (result.StatusCode == HttpStatusCode.ServiceUnavailable)
                        {
                            throw new WebException($"Status code :{(int)result.StatusCode} Reason : {result.ReasonPhrase}");
                        }
                        throw new WebException(result.ReasonPhrase, WebExceptionStatus.ReceiveFailure);
                    }
                    else
                    {
                        // A successful response clears any stored error profile, so an earlier
                        // shutdown stops applying as soon as the service answers normally again.
                        FileHelper.RemoveErrorProfile(QueueMessageClient._instance.Configuration.FolderPath, QueueMessageClient._instance.Configuration.ApiKey);
                    }

                }
            }

            catch (ProxySettingException) { throw; }
            catch (Exception ex)
            {
                // Every non-proxy exception, including the ServiceDisabledException and
                // WebException thrown above, first passes through the proxy handler. The handler
                // may replace it with a proxy exception; if it does not, the original is rethrown
                // unchanged.
                InternetProxyExceptionHandler.CheckForAndThrowProxySettingsException(configuration.UserProxy, ex);
                throw;
            }
            return response;
        }

        /// <summary>
        /// Collects the current device profile, stamps it with the current UTC time and saves it to
        /// the given settings path. Failures are logged, not thrown. The profile is assigned before
        /// SaveSettings, so a failed save still returns the in-memory profile, while a failure in
        /// DeviceProfileHelper returns null.
        /// </summary>
        internal static Profile BuildAndSaveProfile(string path)
        {
            string traceId = string.Empty;
            Profile profile = null;
            try
            {
                DeviceProfile deviceProfile = DeviceProfileHelper.GetProfile();
                profile = new Profile
                {
                    Device = deviceProfile,
                    lastSavedDateTime = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss.fff")
                };

                FileHelper.SaveSettings(profile, path);
                SDKLogger.Info("Device profile refreshed");
            }
            catch (WmiException ex)
            {
                SDKLogger.Error("Building Device Profile: WMI exception", ex);
            }
            catch (Exception ex)
            {
                SDKLogger.Error("Building Device Profile", ex);
            }
            return profile;
        }

        internal static Guid GetDeviceApplicationId(string apiKey, string folderPath = null)
        {
            Guid deviceApplicationId = Guid.Empty;
            string rootPath = SettingHelper.GetFolderPath(folderPath);
            // The ID file path is the root folder, then the API key's subfolder, then the API key
            // plus the application file extension. For example, root R, subfolder S and key K give
            // R/S/K followed by that extension.
            return FileHelper.GetDeviceApplicationIdFromFile($"{rootPath}{Path.DirectorySeparatorChar}{SettingHelper.GetSubFolderName(apiKey)}{Path.DirectorySeparatorChar}{apiKey}{SettingHelper.GetApplicationFileExtension()}");
        }

        /// <summary>
        /// Asks the web service for the list of event hub endpoints for one device and geo ID, then
        /// sorts it by Priority. Every exception is rethrown unchanged to the caller. A body that
        /// deserializes to a null list makes the Sort call throw.
        /// </summary>
        internal static List<EndPointInfo> GetEndPointInfo(MessageClientConfiguration configuration, string deviceId, string geoId)
        {
            string traceId = string.Empty;
            List<EndPointInfo> endPointInfo = null;
            try
            {
                EndPointInfoRequest endPointRequest = new EndPointInfoRequest()
                {
                    Entropy = HmacHelper.MakeRandomString(),
                    SerialNumber = deviceId,
                    GeoID = geoId
                };
                var hmacString = HmacHelper.GenerateHmac(configuration.SecretKey, endPointRequest.ToNameValueCollection());
                traceId = $"EndPointInfoGet({configuration.ApiKey})";
                var result = EndPointInfoGet(endPointRequest, configuration);
                endPointInfo = JsonConvert.DeserializeObject<List<EndPointInfo>>(result);
                //Sort to get the prioritized End Point list.
                endPointInfo.Sort((EndPointInfo a, EndPointInfo b) =>
                {
                    // Ascending order puts the lowest Priority value first. For example,
                    // priorities 3, 1, 2 become 1, 2, 3, and GetEventHubEndpoint takes the first.
                    // List.Sort is not stable, so endpoints with equal priority may come back in
                    // any order.
                    return a.Priority.CompareTo(b.Priority);
                });

            }
            catch (ProxySettingException) { throw; }
            catch (ServicePolicyException) { throw; }
            catch (WebException) { throw; }
            catch (HttpRequestException) { throw; }
            catch (Exception) { throw; }
            return endPointInfo;
        }

        /// <summary>
        /// Flattens device, OS and application identity into short-named fields, plus the schema
        /// version. The result is merged into every outgoing event by JsonAddUpdate.
        /// deviceProfile.OsProfile must be non-null, because five of these lines read from it.
        /// </summary>
        internal static List<JsonFieldItem> GetProfilesJsonList(DeviceProfile deviceProfile, ApplicationProfile applicationProfile)
        {
            List<JsonFieldItem> fields = new List<JsonFieldItem>();
            MessageTransformer.FieldsUpdate(fields, "ST", deviceProfile.ServiceTag, false, true);
            MessageTransformer.FieldsUpdate(fields, "SN", deviceProfile.SerialNumber, false, true);
            MessageTransformer.FieldsUpdate(fields, "MFR", deviceProfile.Manufacturer, false, true);
            MessageTransformer.FieldsUpdate(fields, "PN", deviceProfile.Model, false, true);
            MessageTransformer.FieldsUpdate(fields, "OSVer", deviceProfile.OsProfile.OsVersion, false, true);
            MessageTransformer.FieldsUpdate(fields, "OSSku", deviceProfile.OsProfile.OSSKU, false, true);
            MessageTransformer.FieldsUpdate(fields, "LC", deviceProfile.OsProfile.OsLanguage, false, true);
            MessageTransformer.FieldsUpdate(fields, "GeoId", deviceProfile.OsProfile.GeoId, false, true);
            MessageTransformer.FieldsUpdate(fields, "OCD", deviceProfile.OsProfile.OobeDate, false, true);
            MessageTransformer.FieldsUpdate(fields, "AppKey", applicationProfile.ApplicationKey, false, true);
            MessageTransformer.FieldsUpdate(fields, "DAID", applicationProfile.DeviceApplicationId.ToString(), false, true);
            MessageTransformer.FieldsUpdate(fields, "AppVersion", applicationProfile.ApplicationVersion, false, true);
            MessageTransformer.FieldsUpdate(fields, "SV", SettingHelper.GetSchemaVersion(), false, true);
            return fields;
        }

        private static bool ValidateProxy(ProxySettings proxy)
        {
            // Throws ProxySettingException when ProxyUri is missing or its text is blank. It never
            // returns false, so the callers' else-if branch always runs unless this throws.
            if (string.IsNullOrEmpty(proxy?.ProxyUri?.ToString()) || string.IsNullOrWhiteSpace(proxy?.ProxyUri?.ToString()))
            {
                throw new ProxySettingException("Invalid Proxy Configuration.");
            }
            return true;
        }

        /// <summary>
        /// Stores one event as a text file so that SendBatchEvents can send it later.
        /// FolderPathException is logged and rethrown. Any other failure is only logged, so the
        /// caller gets no sign that the event was not stored.
        /// </summary>
        internal static void QueueEvent(string eventJson, string apiKey, string path)
        {
            string traceId = string.Empty;
            try
            {
                traceId = "Get Root FolderPath";
                // traceId is set before each step, so the log entry names the step that failed.
                string rootPath = $"{SettingHelper.GetFolderPath(path)}{Path.DirectorySeparatorChar}{SettingHelper.GetSubFolderName(apiKey)}";
                traceId = "Get Event unique ID";
                // The event's unique ID is parsed out of the JSON. Invalid JSON fails here and
                // ends in the general catch.
                var eventId = MessageTransformer.ValueFromFields(MessageTransformer.MessageToFields(eventJson), "EUID");
                traceId = "Get current date time in UTC";
                DateTime utcTime = DateTime.UtcNow;
                traceId = "Build file name and folder path";
                // The path is the root, then a date folder, then a file named with the UTC hour
                // and minute followed by the EUID. For example, an event with EUID abc queued at
                // 14:05 UTC is saved as 1405abc.txt in that day's folder.
                string messageFilePath = $"{rootPath}{Path.DirectorySeparatorChar}{utcTime.Date.ToString(FileHelper.Date_Folder_Format)}{Path.DirectorySeparatorChar}{utcTime.ToString("HHmm")}{eventId}{Text_File_Extension}";
                traceId = "Save message file";
                // The cap on stored messages is passed to FileHelper along with the root folder
                // and the file contents.
                FileHelper.VerifyAndSaveFile(rootPath, PlatinumBatchOptions._instance.MaxStoredMessages, messageFilePath, eventJson);
            }
            catch (FolderPathException ex)
            {
                SDKLogger.Error($"Queue Event-{traceId}", ex);
                throw;
            }
            catch (Exception ex)
            {
                SDKLogger.Error($"Queue Event:{traceId}", ex);
            }
        }

        /// <summary>
        /// Takes the highest-priority endpoint and moves its expiry onto the local clock. Any
        /// failure, including an empty endpoint list, is marked as an offline exception before it
        /// is rethrown.
        /// </summary>
        internal static EndPointInfo GetEventHubEndpoint(MessageClientConfiguration configuration, Profile profile)
        {
            string traceId = string.Empty;
            try
            {
                var result = GetEndPointInfo(configuration, profile.Device.SerialNumber, profile.Device.OsProfile.GeoId).FirstOrDefault();
                // The token lifetime comes from the service's own timestamps. For example, Created
                // 10:00 and Expires 11:00 give one hour.
                result.TokenTimeToLive = result.ExpiresUtc - result.CreatedUtc;
                // The expiry is recomputed from local UtcNow. With a one-hour lifetime fetched at
                // 10:05 local time, ExpiresUtc becomes 11:05, whatever the service's clock says.
                result.ExpiresUtc = DateTime.UtcNow.Add(result.TokenTimeToLive);
                return result;
            }
            catch (Exception ex)
            {
                // This marker is what lets SendBatchEvents' general catch rethrow the failure
                // instead of swallowing it.
                ex.Data.Add(SettingHelper.GetOfflineExceptionName(), true);
                throw;
            }
        }

        /// <summary>
        /// Creates an AMQP client that publishes to the endpoint's publisher path and authenticates
        /// with the shared access signature token, not with a key.
        /// </summary>
        private static EventHubClient GetEventHubClient(EndPointInfo endpoint)
        {
            string traceId = string.Empty;
            try
            {
                // The entity path is the hub name, then /Publishers/, then the publisher. For
                // example, hub h and publisher p give h/Publishers/p.
                EventHubsConnectionStringBuilder builder = new EventHubsConnectionStringBuilder(new Uri(endpoint.NamespaceUrl), $"{endpoint.EventHubName}/Publishers/{endpoint.Publisher}", endpoint.Token, endpoint.TokenTimeToLive)
                {
                    SharedAccessSignature = endpoint.Token,
                };
                return EventHubClient.CreateFromConnectionString(builder.ToString());
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Sends stored event files in rounds, until FileHelper no longer reports messages
        /// available. Each round moves up to batchSize files into a working folder and rebuilds
        /// each event with decrypted values and device fields. It then tries the allowed protocols
        /// in order. Sent files are deleted; if every protocol fails, all working files are moved
        /// back and an offline exception is thrown. A saved shutdown policy that has not expired
        /// stops the run before any endpoint is contacted.
        /// </summary>
        internal static void SendBatchEvents(MessageClientConfiguration configuration, string path, int batchSize, DecryptionHelper helper)
        {
            var traceId = new Dictionary<string, string>();
            // One correlation ID is shared by every log entry of this run, so a whole batch run
            // can be followed in the logs.
            traceId["CorrelationId"] = Guid.NewGuid().ToString();
            traceId["SentType"] = EventSentType.StoreAndFwd.ToString();
            string traceMessage = string.Empty;
            var operationId = string.Empty;
            Profile profile = null;
            EndPointInfo endpointInfo = null;
            int failureRetryAttempts = 0;
            // processedMessages holds the file names added to the current batch, messagesToSend
            // holds their JSON for HTTP, and unreadableFilesToCleanup holds files to delete rather
            // than send.
            List<string> processedMessages = new List<string>();
            List<string> messagesToSend = new List<string>();
            List<string> unreadableFilesToCleanup = new List<string>();
            bool isProfileToBeCreated = true;
            EventHubClient eventHubClient = null;
            // The default order is HTTPS first, then AMQP. The endpoint's ProtocolOrder can
            // replace it.
            List<string> transmissionProtocolList = new List<string>() { HTTP_PROTOCOL, AMQP_PROTOCOL };
            EventDataBatch batch = new EventDataBatch(BATCH_MEMORY_SIZE);
            try
            {
                traceMessage = "Build File Paths";
                string rootPath = path + Path.DirectorySeparatorChar + SettingHelper.GetSubFolderName(configuration.ApiKey);
                string workingFolder = $"{rootPath}{Path.DirectorySeparatorChar}{SettingHelper.GetWorkingFolderName()}";
                // The run does nothing at all unless at least one stored event file exists. No
                // policy file, profile or endpoint is read otherwise.
                if (FileHelper.GetNextEventFileDetails(1, rootPath).Count() > 0)
                {

                    EndPointInfo endPointToUse = null;
                    traceMessage = "Load Shutdown Policy";
                    ServicePolicyHelper.LoadShutdownPolicy(QueueMessageClient._instance.Configuration.FolderPath);
                    // A stored shutdown policy blocks sending until it has expired.
                    // EndPointInfoGet is what writes this policy.
                    if (ServicePolicyHelper._shutdownPolicy != null && !ServicePolicyHelper._shutdownPolicy.HasExpired)
                    {
                        throw new ServiceDisabledException(ServicePolicyHelper._shutdownPolicy.ServiceStatusCode, ServicePolicyHelper._shutdownPolicy.ServiceStatusMessage);
                    }
                    string settingsFilePath = $"{rootPath}{Path.DirectorySeparatorChar}{SettingHelper.GetSettingsFileName()}";

                    traceMessage = "Get Device Profile";
                    // The settings file is read only when the root folder exists. Otherwise, or
                    // when the file yields no profile, the profile is rebuilt and saved.
                    if (FileHelper.DirectoryExists(rootPath))
                    {
                        traceMessage = "Get Settings File Data";
                        profile = FileHelper.GetDeviceProfileFromFile(settingsFilePath);
                        if (profile == null)
                        {
                            isProfileToBeCreated = true;
                        }
                        else
                        {
                            isProfileToBeCreated = false;
                        }
                    }

                    if (isProfileToBeCreated)
                    {
                        traceMessage = "Building device profile";
                        profile = BuildAndSaveProfile(settingsFilePath);
                    }

                    traceMessage = "Validate Device Profile";
                    // This plain exception has no offline marker. The general catch below
                    // therefore logs it and returns, and the stored files stay where they are.
                    if (profile == null || profile.Device == null)
                    {
                        throw new Exception("Device Profile is not valid");
                    }

                    traceMessage = "Build Application Profile";
                    ApplicationProfile applicationProfile = new ApplicationProfile()
                    {
                        DeviceApplicationId = GetDeviceApplicationId(configuration.ApiKey, path),
                        ApplicationKey = configuration.ApiKey,
                        ApplicationVersion = configuration.ApplicationVersion
                    };

                    string eventHubSourcePath = $"{rootPath}{Path.DirectorySeparatorChar}{SettingHelper.GetEventHubProfileName()}";

                    traceMessage = "Read Event Hub Endpoint";
                    if (FileHelper.FileExists(eventHubSourcePath))
                    {
                        endpointInfo = FileHelper.GetEndPointInfoFromFile(eventHubSourcePath);
                    }

                    traceMessage = "Validate Event Hub Endpoint";
                    // The cached endpoint file is reused while its token has not expired.
                    // Otherwise a new endpoint is fetched and written over the cache.
                    if (endpointInfo != null && !endpointInfo.HasExpired)
                    {
                        endPointToUse = endpointInfo;
                    }
                    else
                    {
                        SDKLogger.Info(traceId, "Event hub token expired.");
                        traceMessage = "Get Event Hub Endpoint";
                        endpointInfo = GetEventHubEndpoint(configuration, profile);
                        FileHelper.SaveEndPointDataFile(eventHubSourcePath, endpointInfo);
                        endPointToUse = endpointInfo;
                    }

                    // ProtocolOrder is a comma-separated list. If any entry matches a known
                    // protocol ignoring case, the service's whole list replaces the default,
                    // unknown entries included. For example, "amqp, https" gives ["amqp", "
                    // https"]. The second entry keeps its leading space, matches no switch case
                    // and is skipped, so only AMQP is tried.
                    if (!string.IsNullOrEmpty(endPointToUse.ProtocolOrder) && !string.IsNullOrWhiteSpace(endPointToUse.ProtocolOrder))
                    {

                        List<string> protocolOrder = endPointToUse.ProtocolOrder.Split(',').ToList();
                        List<string> validProtocolFromService = new List<string>();
                        foreach (var item in protocolOrder)
                        {
                            if (transmissionProtocolList.Contains(item.ToUpper()))
                            {
                                validProtocolFromService.Add(item);
                            }
                        }
                        if (validProtocolFromService.Count > 0)
                        {
                            transmissionProtocolList = protocolOrder;
                        }
                    }
                    // Files in flight live in this working folder. Every failure path moves them
                    // back to the root with MoveFiles.
                    SecureFileHelper.CreateSecureDirectory(workingFolder);
                    do
                    {
                        batch.Dispose();
                        // A new batch each round starts the 256000-byte size count from zero.
                        batch = new EventDataBatch(BATCH_MEMORY_SIZE);
                        List<EventData> messagesForEhSend = new List<EventData>();
                        traceMessage = "Get next event details for sending";
                        // Up to batchSize names are returned relative to rootPath. They may
                        // include subfolders, so the working path mirrors them.
                        List<string> nextEvents = FileHelper.GetNextEventFileDetails(batchSize, rootPath);
                        traceMessage = "Get next events messages";
                        List<string> euids = new List<string>();
                        if (nextEvents != null && nextEvents.Count > 0)
                        {
                            foreach (var file in nextEvents)
                            {
                                //process the file contents and add to batch
                                try
                                {
                                    traceMessage = "Build File Path";
                                    string storedFilePath = $"{rootPath}{Path.DirectorySeparatorChar}{file}";
                                    string workingFilePath = $"{workingFolder}{Path.DirectorySeparatorChar}{file}";
                                    traceMessage = "Check if file can be deleted by current user";
                                    // Creates the nested directory under the working folder that
                                    // the stored file's relative path needs, so File.Move has a
                                    // target.
                                    new FileInfo(workingFilePath).Directory.Create();
                                    // Moving the file before reading it keeps the stored copy out
                                    // of any later listing of the root while it is being sent.
                                    File.Move(storedFilePath, workingFilePath);
                                    traceMessage = "get encrypted message from file";
                                    SecureString secureString = FileHelper.GetEncryptedMessageFromFile(workingFilePath);
                                    // A file with empty content is not added to any list, so it
                                    // stays in the working folder.
                                    if (secureString.Length > 0)
                                    {
                                        traceMessage = "Check decryption requirement";
                                        List<JsonFieldItem> fields = MessageTransformer.MessageToSecureFields(secureString);
                                        // The secure string is disposed as soon as the fields are
                                        // parsed out of it.
                                        secureString.Dispose();

                                        // TryParse leaves the flag false when the field is missing
                                        // or is not a boolean.
                                        Boolean.TryParse(MessageTransformer.ValueFromFields(fields, "IsEncryptionSupported"), out bool encryptionRequired);
                                        Boolean.TryParse(MessageTransformer.ValueFromFields(fields, "IsComplexEvent"), out bool isComplexEvent);

                                        traceMessage = "Refine eventJson";
                                        // The internal control fields are removed, so they are
                                        // never sent.
                                        fields = MessageTransformer.RemoveField(fields, "IsEncryptionSupported");
                                        fields = MessageTransformer.RemoveField(fields, "IsComplexEvent");
                                        fields = MessageTransformer.RemoveField(fields, "isEvEmpty");
                                        traceMessage = "Update Event sent time";
                                        // ESTS is set to the send time in the same millisecond
                                        // format used for profile timestamps.
                                        MessageTransformer.FieldsUpdate(fields, "ESTS", DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss.fff"), false, true);

                                        var eventValueData = MessageTransformer.ValueFromFields(fields, "EV");
                                        // A complex event decrypts each non-blank value inside EV
                                        // separately and sets blank values to empty. A simple
                                        // event decrypts EV as a whole, and only when it is
                                        // flagged and non-blank. With no helper, EV stays as
                                        // stored.
                                        if (isComplexEvent)
                                        {
                                            if (helper != null)
                                            {
                                                traceMessage = "Decrypt eventJson";
                                                List<JsonFieldItem> eventvalues = MessageTransformer.EventValueToFields(eventValueData);
                                                foreach (JsonFieldItem fieldItem in eventvalues)
                                                {
                                                    var decryptedValue = string.Empty;
                                                    if (!string.IsNullOrWhiteSpace(fieldItem.Value))
                                                    {
                                                        decryptedValue = helper.Decrypt(fieldItem.Value);
                                                    }
                                                    MessageTransformer.FieldsUpdate(eventvalues, fieldItem.Name, decryptedValue, false, true);
                                                }
                                                eventValueData = MessageTransformer.FieldsToMessage(eventvalues);
                                            }
                                        }
                                        else if ((encryptionRequired) && (!string.IsNullOrWhiteSpace(eventValueData)) && helper != null)
                                        {
                                            traceMessage = "Decrypt eventJson";
                                            eventValueData = helper.Decrypt(eventValueData);
                                        }

                                        traceMessage = " Update Decrypted value";
                                        MessageTransformer.FieldsUpdate(fields, "EV", eventValueData, isComplexEvent, false);
                                        traceMessage = "Build event json";
                                        string eventMessage = MessageTransformer.FieldsToMessage(fields);
                                        traceMessage = "Enrich message with device and OS info";
                                        // The device and application fields are rebuilt for every
                                        // file and merged into the event JSON by JsonAddUpdate.
                                        List<JsonFieldItem> deviceFields = GetProfilesJsonList(profile.Device, applicationProfile);
                                        traceMessage = "JSON the message";
                                        string deviceInfo = MessageTransformer.FieldsToMessage(deviceFields);
                                        traceMessage = "Enrich Message with event details";
                                        var eventJson = MessageTransformer.JsonAddUpdate(eventMessage, deviceInfo);
                                        traceMessage = "Create EventData()";
                                        EventData ed = new EventData(Encoding.UTF8.GetBytes(eventJson));
                                        // Every EventData starts out tagged as AMQP. The HTTP path
                                        // sends the JSON strings instead and sets its own
                                        // properties.
                                        ed.Properties[EVENT_SENDING_PROTOCOL_KEY] = AMQP_PROTOCOL; //Setting the Default Value
                                        // A message of 256000 bytes or more can never fit in a
                                        // batch, so it is marked for deletion instead of being
                                        // sent.
                                        if (Encoding.UTF8.GetByteCount(eventJson) < BATCH_MEMORY_SIZE)
                                        {
                                            // When TryAdd fails the batch is full. This file goes
                                            // back to its stored path and the round stops. Later
                                            // files in nextEvents were never moved, so they stay
                                            // in place. For example, with batchSize 100 and file
                                            // 40 not fitting, files 1 to 39 are sent and files 40
                                            // to 100 wait for the next round.
                                            if (batch.TryAdd(ed))
                                            {
                                                messagesToSend.Add(eventJson);
                                                messagesForEhSend.Add(ed);
                                                processedMessages.Add(file);
                                                euids.Add(MessageTransformer.ValueFromFields(fields, "EUID"));
                                                continue;
                                            }
                                            else
                                            {
                                                File.Move(workingFilePath, storedFilePath); // sent with the next batch
                                                break;
                                            }
                                        }
                                        else
                                        {
                                            unreadableFilesToCleanup.Add(file);
                                        }
                                    }
                                }
                                catch (JsonException jsonError)
                                {
                                    //unreadble file, mark file for cleanup
                                    unreadableFilesToCleanup.Add(file);
                                    // A file whose content is not valid JSON is marked for
                                    // deletion, so it is not retried forever.
                                    SDKLogger.Error(traceId, "Unreadble event", jsonError);
                                }
                                catch (UnauthorizedAccessException)
                                {
                                    // On access denied, every working file goes back to the root
                                    // and the working folder is removed before the exception
                                    // leaves the method.
                                    FileHelper.MoveFiles(workingFolder, rootPath);
                                    Directory.Delete(workingFolder, true);
                                    throw;
                                }
                                catch (Exception ex)
                                {
                                    // Any other failure to read or build a single event marks that
                                    // file for deletion. The rest of the round goes on.
                                    SDKLogger.Error(traceId, ex);
                                    unreadableFilesToCleanup.Add(file);
                                }
                            }
                        }

                        // A round whose files were all unreadable or oversized sends nothing and
                        // goes straight to cleanup.
                        if (batch.Count > 0)
                        {
                            traceMessage = "Send()";
                            bool success = false;
                            // Protocols are tried in list order. The first one that succeeds ends
                            // the loop.
                            foreach (string transmissionProtocol in transmissionProtocolList)
                            {
                                // The token expiry is checked before every attempt. A refreshed
                                // endpoint closes the AMQP client, because that client was built
                                // with the old token.
                                if (endPointToUse.HasExpired)
                                {
                                    CloseEventHubConnection(ref eventHubClient);
                                    traceMessage = "Get Event Hub Endpoint";
                                    endpointInfo = GetEventHubEndpoint(configuration, profile);
                                    FileHelper.SaveEndPointDataFile(eventHubSourcePath, endpointInfo);
                                    endPointToUse = endpointInfo;
                                }
                                try
                                {
                                    switch (transmissionProtocol.ToUpper())
                                    {
                                        // HTTP sends the JSON strings and AMQP sends the EventData
                                        // objects. Both lists were filled together, so they hold
                                        // the same events.
                                        case HTTP_PROTOCOL: success = SendEventViaHttp(configuration, endPointToUse, messagesToSend); break;
                                        case AMQP_PROTOCOL: success = SendEventViaAMQP(ref eventHubClient, endPointToUse, messagesForEhSend); break;
                                    }
                                }
                                catch (ProxySettingException ex)
                                {
                                    //Move all messages from working folder 
                                    FileHelper.MoveFiles(workingFolder, rootPath);
                                    // A proxy failure stops the whole run. The files are returned,
                                    // the exception is marked offline and the AMQP client is
                                    // closed before the exception is rethrown.
                                    Directory.Delete(workingFolder, true);
                                    ex.Data.Add(SettingHelper.GetOfflineExceptionName(), true);
                                    CloseEventHubConnection(ref eventHubClient);
                                    eventHubClient = null;
                                    endpointInfo = null;
                                    messagesToSend.Clear();
                                    throw;
                                }
                                catch (Exception ex)
                                {
                                    // Other send errors are logged and the next protocol is tried.
                                    SDKLogger.Error(traceId, $"Offline events send failed using {transmissionProtocol}", ex);
                                    success = false;
                                }
                                if (success)
                                {
                                    foreach (var eventUid in euids)
                                    {
                                        SDKLogger.Info(traceId, "EUID", eventUid, $"offline events sent using {transmissionProtocol}");
                                    }
                                    messagesToSend.Clear();
                                    batch.Dispose();
                                    traceMessage = "Mark sent files for cleanup";
                                    euids.Clear();
                                    // Only the files that made it into the batch are deleted from
                                    // the working folder. Then FileHelper.DeleteEmptyDirectory
                                    // runs on the root.
                                    FileHelper.DeleteFiles(workingFolder, processedMessages);
                                    FileHelper.DeleteEmptyDirectory(rootPath);
                                    break;
                                }
                            } //End of Transmission Protocol Loop

                            if (!success)
                            {
                                //All messages to be put back to
                                FileHelper.MoveFiles(workingFolder, rootPath);
                                // Every protocol failed, so all working files return to the root
                                // and the working folder is removed. The offline exception thrown
                                // below is rethrown by the general catch because it carries the
                                // marker.
                                Directory.Delete(workingFolder, true);
                                foreach (var eventUid in euids)
                                {
                                    SDKLogger.Error(traceId, "EUID", eventUid, $"offline events failed to sent using available protocols");
                                }
                                CloseEventHubConnection(ref eventHubClient);
                                eventHubClient = null;
                                endpointInfo = null;
                                messagesToSend.Clear();
                                euids.Clear();
                                Exception sendFailure = new Exception("EventHub Send Failure");
                                sendFailure.Data.Add(SettingHelper.GetOfflineExceptionName(), true);
                                throw sendFailure;
                            }
                        }

                        if (unreadableFilesToCleanup.Count > 0)
                        {
                            traceMessage = "Issue unreadable files Cleanup";
                            // Unreadable and oversized files are deleted from the working folder
                            // after the send step, whether or not a batch was sent.
                            FileHelper.DeleteFiles(workingFolder, unreadableFilesToCleanup);
                            FileHelper.DeleteEmptyDirectory(rootPath);
                            unreadableFilesToCleanup.Clear();
                        }
                        // The list of sent file names is reset before the next round. Its bound is
                        // the availability check in the loop condition, which uses
                        // SendThresholdInSeconds and BatchSendRetryCount.
                        processedMessages.Clear();
                    } while (FileHelper.IsMessagesAvailableToSend(rootPath, PlatinumBatchOptions._instance.SendThresholdInSeconds) &&
                    failureRetryAttempts <= PlatinumBatchOptions._instance.BatchSendRetryCount);
                }
            }

            catch (ProxySettingException ex)
            {
                // These typed catches log the failing step and rethrow the exception unchanged.
                SDKLogger.Error(traceId, $"Send Batch Events - {traceMessage}", ex);
                throw;
            }
            catch (ServicePolicyException ex)
            {
                SDKLogger.Error(traceId, $"Send Batch Events - {traceMessage}", ex);
                throw;
            }
            catch (WebException ex)
            {
                SDKLogger.Error(traceId, $"Send Batch Events - {traceMessage}", ex);
                throw;
            }
            catch (UnauthorizedAccessException ex)
            {
                SDKLogger.Error(traceId, $"Send Batch Events - {traceMessage}", ex);
                throw;
            }
            catch (Exception ex)
            {
                SDKLogger.Error(traceId, $"Send Batch Events - {traceMessage}", ex);
                // Any other exception is rethrown only when it carries the offline marker, as
                // endpoint and send failures do. Everything else is logged and swallowed.
                if (ex.Data.Count > 0 && ex.Data[SettingHelper.GetOfflineExceptionName()] != null)
                {
                    // Writing throw ex, not a bare throw, resets the exception's stack trace to
                    // this line.
                    throw ex;
                }
            }
            finally
            {
                // Runs on every exit path, so an open AMQP connection is always closed when the
                // run ends.
                CloseEventHubConnection(ref eventHubClient);
            }
        }

        /// <summary>
        /// Sends the message to specific eventhub
        /// </summary>
        /// <param name="configuration">message client configuration</param>
        /// <param name="endpoint">event hub endpoint to use</param>
        /// <param name="messageData">event message</param>
        /// <param name="traceData">trace data for diagnostics</param>
        internal static EventResult SendEvent(MessageClientConfiguration configuration, EndPointInfo endpoint, string messageData,
            Dictionary<string, string> traceData)
        {
            // Posts a single event to the Event Hub REST endpoint and reports the outcome in an
            // EventResult, not by throwing. The exception is ProxySettingException, which is
            // always rethrown.
            string traceId = string.Empty;
            EventResult eventResult = new EventResult();
            string uri = endpoint.NamespaceUrl.Replace("sb:", "https:");
            uri += string.Format("{0}/publishers/{1}/messages", endpoint.EventHubName, endpoint.Publisher);
            try
            {
                // Messages of 256000 bytes or more are rejected before any request is made. A null
                // messageData throws here and is reported through the catch below.
                if (Encoding.UTF8.GetByteCount(messageData) < BATCH_MEMORY_SIZE)
                {
                    var content = new StringContent(messageData);
                    using (var client = MakeEventHubClient(uri, endpoint, configuration.Timeout, configuration.UserProxy))
                    {
                        using (var response = client.PostAsync(uri, content).Result)
                        {
                            eventResult.Success = response.IsSuccessStatusCode;

                            if (!response.IsSuccessStatusCode)
                            {
                                eventResult.Message = $"Event sending failed with status code {response.StatusCode}-{response.ReasonPhrase}";
                                SDKLogger.Error(traceData, eventResult.Message);

                                // A 407 is turned into ProxySettingException, which the first
                                // catch rethrows. Other non-success codes return Success false
                                // with the message set.
                                if (response.StatusCode == HttpStatusCode.ProxyAuthenticationRequired)
                                {
                                    throw new ProxySettingException($"{(int)response.StatusCode}:{response.ReasonPhrase}");
                                }
                            }
                            else
                            {
                                SDKLogger.Info(traceData, "Event Sent");
                            }
                        }
                    }
                }
                else
                {
                    eventResult.Message = "Message Size is greater than 256K";
                    eventResult.Success = false;
                    SDKLogger.Error(traceData, eventResult.Message);
                }
            }
            catch (ProxySettingException) { throw; }
            catch (Exception ex)
            {
                // The proxy handler may turn this failure into a proxy exception. Otherwise the
                // exception is stored on the result and the method returns normally.
                InternetProxyExceptionHandler.CheckForAndThrowProxySettingsException(configuration.UserProxy, ex);
                SDKLogger.Error(traceData, "Failed to send event", ex);
                eventResult.Success = false;
                eventResult.Exception = ex;
            }
            return eventResult;
        }

        /// <summary>
        /// Builds the message for adding platinum information before sending it into the cloud.
        /// </summary>
        /// <param name="messageData">Message to be sent</param>
        /// <param name="profile">Device profile</param>
        /// <param name="applicationProfile">Application profile</param>
        /// <param name="helper">Decryption helper.</param>
        /// <returns>Event json for the event hub</returns>
        internal static string BuildMessage(string messageData, DeviceProfile profile, ApplicationProfile applicationProfile, DecryptionHelper helper)
        {
            // Gives a single event the same treatment each file gets in SendBatchEvents: control
            // fields removed, ESTS stamped, EV decrypted when flagged, then device fields merged
            // in. Empty input is logged and yields an empty string.
            string eventId = string.Empty;
            string message = string.Empty;
            try
            {
                if (!string.IsNullOrEmpty(messageData))
                {
                    List<JsonFieldItem> fields = MessageTransformer.MessageToFields(messageData);
                    Boolean.TryParse(MessageTransformer.ValueFromFields(fields, "IsEncryptionSupported"), out bool encryptionRequired);
                    Boolean.TryParse(MessageTransformer.ValueFromFields(fields, "IsComplexEvent"), out bool isComplexEvent);

                    fields = MessageTransformer.RemoveField(fields, "IsEncryptionSupported");
                    fields = MessageTransformer.RemoveField(fields, "IsComplexEvent");
                    fields = MessageTransformer.RemoveField(fields, "isEvEmpty");
                    MessageTransformer.FieldsUpdate(fields, "ESTS", DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss.fff"), false, true);

                    var eventValueData = MessageTransformer.ValueFromFields(fields, "EV");
                    // Complex events decrypt each non-blank inner value, and blank values become
                    // empty. Simple events decrypt EV whole only when flagged, non-blank and a
                    // helper is given.
                    if (isComplexEvent)
                    {
                        if (helper != null)
                        {
                            List<JsonFieldItem> eventvalues = MessageTransformer.EventValueToFields(eventValueData);
                            foreach (JsonFieldItem fieldItem in eventvalues)
                            {
                                var decryptedValue = string.Empty;
                                if (!string.IsNullOrWhiteSpace(fieldItem.Value))
                                {
                                    decryptedValue = helper.Decrypt(fieldItem.Value);
                                }
                                MessageTransformer.FieldsUpdate(eventvalues, fieldItem.Name, decryptedValue, false, true);
                            }
                            eventValueData = MessageTransformer.FieldsToMessage(eventvalues);
                        }
                    }
                    else if ((encryptionRequired) && (!string.IsNullOrWhiteSpace(eventValueData)) && helper != null)
                    {
                        eventValueData = helper.Decrypt(eventValueData);
                    }

                    // EV is written back after decryption, before the fields are turned back into
                    // JSON.
                    MessageTransformer.FieldsUpdate(fields, "EV", eventValueData, isComplexEvent, false);
                    //Build event json
                    string eventMessage = MessageTransformer.FieldsToMessage(fields);
                    //Enrich message
                    string deviceInfo = MessageTransformer.FieldsToMessage(GetProfilesJsonList(profile, applicationProfile));
                    // The event JSON and the device JSON are merged into the final message.
                    message = MessageTransformer.JsonAddUpdate(eventMessage, deviceInfo);
                }
                else{
                    SDKLogger.Error("Build Message: Message can not be empty");                    
                }
            }
            catch (Exception)
            {
                throw;
            }
            return message;
        }

        internal static void RefreshDeviceProfile(string folderPath, string apiKey)
        {
            string traceId = string.Empty;
            try
            {
                // Despite its name, this variable holds the full path of the settings file, not a
                // folder.
                string rootFolderPath = $"{folderPath}{Path.DirectorySeparatorChar}{SettingHelper.GetSubFolderName(apiKey)}{Path.DirectorySeparatorChar}{SettingHelper.GetSettingsFileName()}";
                traceId = "Check if Settings file exists";
                if (FileHelper.FileExists(rootFolderPath))
                {
                    traceId = "Get Settings File Data";
                    Profile profile = FileHelper.GetDeviceProfileFromFile(rootFolderPath);
                    if (profile != null)
                    {
                        DateTime lastProfileSavedDate = DateTime.Parse(profile.lastSavedDateTime);
                        // The profile is rebuilt when it is older than ProfileExpirationInSeconds.
                        // For example, saved 10:00:00, now 12:00:00 and a limit of 3600 gives 7200
                        // seconds, so it is rebuilt. The parsed value is unspecified-kind, and the
                        // subtraction treats it as UTC because that is how it was written.
                        if ((DateTime.UtcNow - lastProfileSavedDate).TotalSeconds > PlatinumBatchOptions._instance.ProfileExpirationInSeconds)
                        {
                            BuildAndSaveProfile(rootFolderPath);
                        }
                    }
                    else
                    {
                        // A settings file that yields no profile, or no settings file at all, also
                        // triggers a rebuild.
                        BuildAndSaveProfile(rootFolderPath);
                    }
                }
                else
                {
                    BuildAndSaveProfile(rootFolderPath);
                }
            }
            catch (Exception ex)
            {
                // Failures, including an unparsable timestamp, are logged and not thrown.
                SDKLogger.Error($"Refresh Device Profile - {traceId}", ex);
            }
        }

        internal static byte[] CompressXmlFile(string filePath)
        {
            // The result comes straight from FileHelper's XML compression.
            return FileHelper.GetCompressedXmlFile(filePath);
        }

        /// <summary>
        /// Wraps each value as an EV field, serializes it and runs Utility.ValidateJson on it. The
        /// return value is the result for the last value checked. A JsonException stops the loop
        /// and returns false, and an empty array returns false.
        /// </summary>
        internal static bool ValidateJsonInputs(string[] jsonValuesToValidate)
        {
            bool areNonJsonEvent = false;

            for (int i = 0; i < jsonValuesToValidate.Length; i++)
            {
                JsonFieldItem invalidData = new JsonFieldItem
                {
                    Name = "EV",
                    Value = jsonValuesToValidate[i]
                };

                string currentEvent = MessageTransformer.FieldsToMessage(new List<JsonFieldItem>() { invalidData });

                try
                {
                    areNonJsonEvent = Utility.ValidateJson(currentEvent);
                }
                catch (JsonException)
                {
                    areNonJsonEvent = false;
                    break;
                }
            }
            return areNonJsonEvent;
        }

        private static void CloseEventHubConnection(ref EventHubClient eventHubClient)
        {
            // Only a non-null open client is closed, blocking until the close completes. The ref
            // variable itself is not cleared, so callers set it to null where they need to.
            if (eventHubClient != null && !eventHubClient.IsClosed)
            {
                eventHubClient.CloseAsync().GetAwaiter().GetResult();
            }
        }

        /// <summary>
        /// Packs messages into client-sized batches, sending each one when the next message no
        /// longer fits. It returns true only when the number sent equals the number given. The
        /// caller only invokes it with a non-empty list, so the client exists before CreateBatch.
        /// </summary>
        private static bool SendEventViaAMQP(ref EventHubClient eventHubClient, EndPointInfo endpoint, List<EventData> messages)
        {
            if (messages.Count > 0)
            {
                if (eventHubClient == null || eventHubClient.IsClosed)
                {
                    eventHubClient = GetEventHubClient(endpoint);
                }
            }

            EventDataBatch ed = eventHubClient.CreateBatch();
            int count = 0;
            Console.Write("Starting to send.");
            foreach (var item in messages)
            {
                // count only includes messages already sent, and the cap is checked before each
                // message. Sending may stop at a batch boundary past 1000, which leaves count
                // unequal to messages.Count and makes the result false.
                if (count >= 1000) break;

                if (!ed.TryAdd(item))
                {
                    // When the batch is full it is sent, and the message that did not fit starts
                    // the next batch.
                    eventHubClient.SendAsync(ed.ToEnumerable()).GetAwaiter().GetResult();
                    count += ed.Count;
                    Console.Write($"Sent {ed.Count} messages in the batch.");
                    ed = eventHubClient.CreateBatch();
                    ed.TryAdd(item);
                }
            }

            // The last partial batch is sent here. For example, three small messages that all fit
            // go out in one send, count becomes 3, and the method returns true.
            if (ed.Count > 0)
            {
                eventHubClient.SendAsync(ed.ToEnumerable()).GetAwaiter().GetResult();
                count += ed.Count;
                Console.Write($"Sent {ed.Count} messages in the batch.");
            }
            return count == messages.Count;
        }

        /// <summary>
        /// Posts all messages as one JSON array to the Event Hub REST endpoint. Each element holds
        /// the event text as Body and a user property dictionary with the protocol pair and the
        /// extra flag pair.
        /// </summary>
        private static bool SendEventViaHttp(MessageClientConfiguration configuration, EndPointInfo endpoint, List<string> messagesToSend)
        {
            string uri = endpoint.NamespaceUrl.Replace("sb:", "https:");
            uri += string.Format("{0}/publishers/{1}/messages", endpoint.EventHubName, endpoint.Publisher);

            List<Dictionary<string, object>> eventHubBatchMessage = new List<Dictionary<string, object>>();
            bool success = false;

            foreach (var item in messagesToSend)
            {
                eventHubBatchMessage.Add(new Dictionary<string, object>()
                {
                    { HTTP_EVENT_BATCH_BODY_TAG, item },
                    {
                        HTTP_EVENT_USER_PROPERTY_TAG, new Dictionary<string, string>()
                        {
                            { MessageHelper.EVENT_SENDING_PROTOCOL_KEY, MessageHelper.HTTP_PROTOCOL },
                            { MessageHelper.AMQP_FAILURE_TAG, MessageHelper.AMQP_FAILURE_TAG_VALUE}
                        }
                    }
                });
            }

            // The whole batch is serialized once and reused unchanged on every attempt.
            string content = JsonConvert.SerializeObject(eventHubBatchMessage);

            // Up to three attempts are made. After every failure, including the last, the thread
            // waits 15 seconds, so three failures add 45 seconds of waiting.
            for (int retryCount = 0; retryCount < 3; retryCount++)
            {
                try
                {
                    using (WebClient client = new WebClient())
                    {
                        client.Headers[AUTHORIZATION_HEADER] = endpoint.Token;
                        client.Headers[HttpRequestHeader.ContentType] = HTTP_BATCH_SEND_CONTENT_TYPE;
                        // The WebClient gets the same three-way proxy choice as MakeHttpClient.
                        ConfigureProxy(client, configuration, uri);
                        client.UploadString(uri, content);
                    }
                    success = true;
                    break;
                }
                catch (ProxySettingException) { throw; }
                catch (Exception ex)
                {
                    SDKLogger.Error($"Error on sending event via HTTP. Retry count {retryCount}", ex);
                    // The proxy handler may stop the retries by throwing a proxy exception.
                    // ProxySettingException itself is never retried.
                    InternetProxyExceptionHandler.CheckForAndThrowProxySettingsException(configuration.UserProxy, ex);
                    success = false;
                    Task.Delay(EVENTHUB_WEBCLIENT_RETRY_INTERVAL * 1000).Wait();
                }
            }

            return success;
        }

        private static void ConfigureProxy(WebClient client, MessageClientConfiguration configuration, string eventHubUri)
        {
            // This mirrors MakeHttpClient for WebClient. With no user proxy, the system default
            // proxy for the URI is used with default credentials. An explicit Proxy object is used
            // as given. Separate settings are checked by ValidateProxy and then built into a
            // WebProxy.
            if (configuration.UserProxy == null || configuration?.UserProxy?.Proxy != null)
            {
                if (configuration?.UserProxy?.Proxy == null)
                {
                    var proxyURL = ((HttpWebRequest)WebRequest.Create(eventHubUri)).Proxy;
                    proxyURL.Credentials = CredentialCache.DefaultCredentials;
                    client.Proxy = proxyURL;
                }
                else
                {
                    client.Proxy = configuration?.UserProxy?.Proxy;
                }
            }
            else if (ValidateProxy(configuration.UserProxy))
            {
                ProxySettings userProxy = configuration.UserProxy;
                // The proxy address is the URI text, a colon and the URI's port, built the same
                // way as in MakeHttpClient.
                string proxyAddress = string.Format("{0}:{1}", userProxy.ProxyUri.ToString(), userProxy.ProxyUri.Port);
                var credentials = new NetworkCredential(userProxy.Username, userProxy.Password, userProxy.Domain);
                // BypassOnLocal is false and default credentials are off, so every request uses
                // this proxy with only the given credentials.
                client.Proxy = new WebProxy(proxyAddress, false)
                {
                    UseDefaultCredentials = false,
                    Credentials = credentials
                };
            }
        }
    }
}
