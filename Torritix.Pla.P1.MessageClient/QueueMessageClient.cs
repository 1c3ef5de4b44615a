using Quartz;
using Quartz.Impl;
using Quartz.Impl.Matchers;
using System;
using System.Collections.Generic;
using System.IO;
using Torritix.Pla.P1.Common;
using Torritix.Pla.P1.Common.Dto;
using Torritix.Pla.P1.MessageClient.Exceptions;
using Torritix.Pla.SDKPlatformWrapper;
using Torritix.Pla.SDKPlatformWrapper.Factory;

namespace Torritix.Pla.P1.MessageClient
{
    /// <summary>
    /// The message client: stores events encrypted on disk and sends them to the event hub the web service names,
    /// enriched with the device and application profile
    /// </summary>
    public class QueueMessageClient
    {
        internal static QueueMessageClient _instance;
        private IScheduler _scheduler;

        /// <summary>
        /// Makes a client and the instance the SDK works with; the configuration's folder path becomes the storage root
        /// </summary>
        public QueueMessageClient(MessageClientConfiguration configuration)
        {
            configuration.FolderPath = SettingHelper.GetFolderPath(configuration.FolderPath);
            Configuration = configuration;
            SDKPlatformClient = new SDKPlatformClient(SDKClientFactory.GetInstance());
            _instance = this;
        }

        /// <summary>
        /// The client made last
        /// </summary>
        public static QueueMessageClient GetInstance() => _instance;

        public MessageClientConfiguration Configuration { get; }

        /// <summary>
        /// Device profile and data protection of the platform
        /// </summary>
        public SDKPlatformClient SDKPlatformClient { get; }

        /// <summary>
        /// Stores an event (a flat JSON object with its "EUID") until SendStoredEvents sends it
        /// </summary>
        public void QueueEvent(string eventJson) => MessageHelper.QueueEvent(eventJson, Configuration.ApiKey, Configuration.FolderPath);

        /// <summary>
        /// Sends the stored events in batches over the endpoint's protocols in order (HTTPS, AMQP); events not sent stay
        /// stored. Throws ProxySettingException, ServicePolicyException (ServiceDisabledException while sending is
        /// shut down) or, when offline, an exception whose Data holds "Offline".
        /// </summary>
        public void SendStoredEvents(int batchSize = 100) => MessageHelper.SendBatchEvents(Configuration, Configuration.FolderPath, batchSize, null);

        /// <summary>
        /// Sends an event now over HTTPS; an event not sent is stored (SentType StoreAndFwd)
        /// </summary>
        public EventResult SendEvent(string eventJson)
        {
            string euid = MessageTransformer.ValueFromFields(MessageTransformer.MessageToFields(eventJson), "EUID");
            string root = Path.Combine(Configuration.FolderPath, SettingHelper.GetSubFolderName(Configuration.ApiKey));
            var trace = new Dictionary<string, string> { ["CorrelationId"] = Guid.NewGuid().ToString(), ["SentType"] = EventSentType.Direct.ToString() };
            EventResult result;
            try
            {
                ServicePolicyHelper.LoadShutdownPolicy(Configuration.FolderPath);
                if (ServicePolicyHelper._shutdownPolicy?.HasExpired == false)
                {
                    throw new ServiceDisabledException(ServicePolicyHelper._shutdownPolicy.ServiceStatusCode, ServicePolicyHelper._shutdownPolicy.ServiceStatusMessage);
                }
                string settingsPath = Path.Combine(root, SettingHelper.GetSettingsFileName());
                Profile profile = (FileHelper.FileExists(settingsPath) ? FileHelper.GetDeviceProfileFromFile(settingsPath) : null) ?? MessageHelper.BuildAndSaveProfile(settingsPath);
                if (profile?.Device == null)
                {
                    throw new Exception("Device Profile is not valid");
                }
                var application = new ApplicationProfile
                {
                    DeviceApplicationId = MessageHelper.GetDeviceApplicationId(Configuration.ApiKey, Configuration.FolderPath),
                    ApplicationKey = Configuration.ApiKey,
                    ApplicationVersion = Configuration.ApplicationVersion
                };
                string message = MessageHelper.BuildMessage(eventJson, profile.Device, application, null);
                result = MessageHelper.SendEvent(Configuration, GetEndPoint(root, profile), message, trace);
            }
            catch (Exception ex) when (!(ex is ProxySettingException || ex is ServicePolicyException))
            {
                SDKLogger.Error(trace, "Send Event", ex);
                result = new EventResult { Message = ex.Message, Exception = ex };
            }
            result.EUID = euid;
            result.SentType = EventSentType.Direct;
            if (!result.Success)
            {
                QueueEvent(eventJson);
                result.SentType = EventSentType.StoreAndFwd;
            }
            return result;
        }

        private EndPointInfo GetEndPoint(string root, Profile profile)
        {
            string path = Path.Combine(root, SettingHelper.GetEventHubProfileName());
            EndPointInfo endpoint = FileHelper.FileExists(path) ? FileHelper.GetEndPointInfoFromFile(path) : null;
            if (endpoint == null || endpoint.HasExpired)
            {
                endpoint = MessageHelper.GetEventHubEndpoint(Configuration, profile);
                FileHelper.SaveEndPointDataFile(path, endpoint);
            }
            return endpoint;
        }

        /// <summary>
        /// Builds the device profile again when it is missing or older than a day
        /// </summary>
        public void RefreshDeviceProfile() => MessageHelper.RefreshDeviceProfile(Configuration.FolderPath, Configuration.ApiKey);

        /// <summary>
        /// Refreshes the device profile now and then at the interval (Quartz job "refreshProfile")
        /// </summary>
        public void StartProfileRefresh(TimeSpan interval)
        {
            IJobDetail job = JobBuilder.Create<DeviceProfileJob>().WithIdentity("refreshProfile")
                .UsingJobData(DeviceProfileJob.Key_Folder_Path, Configuration.FolderPath)
                .UsingJobData(DeviceProfileJob.Key_Config_ApiKey, Configuration.ApiKey)
                .Build();
            ITrigger trigger = TriggerBuilder.Create().StartNow().WithSimpleSchedule(s => s.WithInterval(interval).RepeatForever()).Build();
            _scheduler = new StdSchedulerFactory().GetScheduler().Result;
            _scheduler.ListenerManager.AddJobListener(new JobListener(), KeyMatcher<JobKey>.KeyEquals(job.Key));
            _scheduler.ScheduleJob(job, trigger).Wait();
            _scheduler.Start().Wait();
        }

        public void StopProfileRefresh() => _scheduler?.Shutdown(true).Wait();

        /// <summary>
        /// Stores a log-file event: the XML file compressed (GZip, base64 in "EV")
        /// </summary>
        public void QueueLogFile(string xmlFilePath, EventTelementryType type, string tag)
        {
            byte[] data = MessageHelper.CompressXmlFile(xmlFilePath) ?? throw new FileNotFoundException("Log file not readable", xmlFilePath);
            QueueEvent(new LogFileEvent(type, tag, data).GetEventJson());
        }

        /// <summary>
        /// Stores a hardware event with its data (base64 in "EV")
        /// </summary>
        public void QueueHardwareEvent(HardwareEventType type, byte[] data) => QueueEvent(new HardwareDdvEvent(type, data).GetEventJson());

        /// <summary>
        /// True when every value is JSON text
        /// </summary>
        public bool ValidateJsonInputs(params string[] values) => MessageHelper.ValidateJsonInputs(values);
    }
}
