using System;
using System.Configuration;
using System.Linq;
using System.ServiceModel;
using System.ServiceProcess;
using System.Threading;
using Newtonsoft.Json.Linq;
using OCControl.Services.Overclocking;
using Torritix.Pla.P1.MessageClient;

namespace OCControl.Services
{
    /// <summary>
    /// The OCControl service: hosts both contracts, keeps the failsafe watchdog, re-applies the active profile after a
    /// resume and sends the telemetry pings. Runs as a Windows service, or in the foreground until Ctrl+C or SIGTERM.
    /// </summary>
    public class Program : ServiceBase
    {
        private ServiceHost[] _hosts = new ServiceHost[0];
        private QueueMessageClient _telemetry;
        private Timer _heartbeat;
        private bool _stopped;

        public static void Main(string[] args)
        {
            if (Environment.OSVersion.Platform == PlatformID.Win32NT && !Environment.UserInteractive)
            {
                Run(new Program());
                return;
            }

            var service = new Program();
            service.OnStart(args);
            WaitForStop();
            service.OnStop();
            Environment.Exit(0); // Mono's return from Main aborts the idle thread-pool threads and can wait up to a minute for them
        }

        private static void WaitForStop()
        {
            var signal = Type.GetType("Mono.Unix.UnixSignal, Mono.Posix, Version=4.0.0.0, Culture=neutral, PublicKeyToken=0738eb9f132ed756");
            if (signal == null)
            {
                var stop = new ManualResetEvent(false);
                Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
                stop.WaitOne();
                return;
            }

            var signals = Array.CreateInstance(signal, 2);
            var signum = signal.Assembly.GetType("Mono.Unix.Native.Signum");
            signals.SetValue(Activator.CreateInstance(signal, Enum.Parse(signum, "SIGINT")), 0);
            signals.SetValue(Activator.CreateInstance(signal, Enum.Parse(signum, "SIGTERM")), 1);
            signal.GetMethod("WaitAny", new[] { signals.GetType() }).Invoke(null, new object[] { signals });
        }

        protected override void OnStart(string[] args)
        {
            Cyberel.Software.StartWatchDog();
            ProfileManager.Initialize();
            ThermalControl.Initialize();
            Cyberel.Events.Power += OnPower;

            _hosts = new[] { new ServiceHost(typeof(OverclockingControl)), new ServiceHost(typeof(ThermalControl)) };
            foreach (var host in _hosts)
            {
                host.Open();
                Console.WriteLine($"Listening on {string.Join(", ", host.Description.Endpoints.Select(e => e.Address))}");
            }

            var (url, appId, appKey) = Cyberel.Software.MessageClientConfig;
            _telemetry = new QueueMessageClient(new MessageClientConfiguration
            {
                WebSvcEndPoint = ConfigurationManager.AppSettings["TelemetryEndpoint"] ?? url,
                ApiKey = appId,
                SecretKey = appKey,
                ApplicationVersion = typeof(Program).Assembly.GetName().Version.ToString()
            });
            _heartbeat = new Timer(_ => SendTelemetry(), null, TimeSpan.Zero, TimeSpan.FromDays(1));
        }

        protected override void OnStop()
        {
            // A send in progress ends first: the runtime's exit would abort it, and the client then waits out its retries.
            lock (_telemetry)
            {
                _stopped = true;
                _heartbeat?.Dispose();
            }

            Cyberel.Events.Power -= OnPower;
            foreach (var host in _hosts)
            {
                host.Close();
            }

            ProfileManager.Uninitialize();
            Cyberel.Software.StopWatchDog();
        }

        private static void OnPower(Cyberel.PowerEventType type)
        {
            if (type == Cyberel.PowerEventType.Suspend)
            {
                ProfileManager.ResumeSuspend = true;
            }
            else if ((type == Cyberel.PowerEventType.ResumeAutomatic || type == Cyberel.PowerEventType.ResumeSuspend) && ProfileManager.ResumeSuspend)
            {
                Logger.WriteEntry($"Resume: ApplyProfile({ProfileManager.ActiveProfile.Id}) -> {ProfileManager.ApplyProfile(ProfileManager.ActiveProfile.Id, out _)}");
            }
        }

        /// <summary>The first-run ping once, the heartbeat once a day, then the stored events.</summary>
        private void SendTelemetry()
        {
            lock (_telemetry)
            {
                if (!_stopped)
                {
                    SendTelemetryEvents();
                }
            }
        }

        private void SendTelemetryEvents()
        {
            try
            {
                foreach (var (type, due) in new[] { ("FirstRun", Cyberel.Software.IsFirstRun), ("Heartbeat", Cyberel.Software.NeedToSendHeartbeat) })
                {
                    if (due)
                    {
                        _telemetry.QueueEvent(new JObject
                        {
                            ["EUID"] = Guid.NewGuid().ToString(),
                            ["ET"] = type,
                            ["EV"] = new JObject { ["Platform"] = Cyberel.Platform.Name, ["Processor"] = Cyberel.Processor.Name }.ToString(),
                            ["IsComplexEvent"] = "true"
                        }.ToString());
                    }
                }

                _telemetry.SendStoredEvents();
            }
            catch (Exception e)
            {
                Logger.WriteEntry($"Telemetry: {e.Message}");
            }
        }
    }
}
