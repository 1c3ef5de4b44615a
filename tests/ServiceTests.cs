using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Threading;
using OCControl.Contracts;
using Xunit;

namespace OCControl.Tests
{
    /// <summary>The built program started as a user would: its own process and folder, on the sample machine.</summary>
    public class ServiceTests : IDisposable
    {
        private readonly string Folder = Path.Combine(Sandbox.Prepare(), "service");
        private readonly int OverclockingPort = FreePort(), ThermalPort = FreePort();

        public ServiceTests()
        {
            ClearTelemetry();
            Directory.CreateDirectory(Folder);
            foreach (var file in Directory.GetFiles(Sandbox.BaseDirectory))
            {
                File.Copy(file, Path.Combine(Folder, Path.GetFileName(file)), true);
            }
        }

        /// <summary>Clears the telemetry after each test too, so that a later run of the service doesn't pick it up.</summary>
        public void Dispose() => ClearTelemetry();

        /// <summary>
        /// The service keeps its telemetry (stored events, the event hub endpoint cached for an hour) in one folder of the
        /// machine, and each test has a telemetry server of its own.
        /// </summary>
        private static void ClearTelemetry()
        {
            var telemetry = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Torritix", "Telemetry", "<APP_ID>");
            if (Directory.Exists(telemetry))
            {
                Directory.Delete(telemetry, true);
            }
        }

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static string RegistryValues => File.Exists(RegistryFile) ? File.ReadAllText(RegistryFile) : string.Empty;

        private static string RegistryFile => Path.Combine(Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH"), "LocalMachine", "software", "cyberel", "oc controls", "values.xml");

        private static T Channel<T>(int port, string name) =>
            new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), $"net.tcp://127.0.0.1:{port}/OCControl/{name}").CreateChannel();

        private Overclocking.IOverclockingControl Overclocking => Channel<Overclocking.IOverclockingControl>(OverclockingPort, "Overclocking");

        /// <summary>stubs/Server with the keys the service's telemetry configuration names.</summary>
        private static TelemetryTests.TelemetryServer Server() => new TelemetryTests.TelemetryServer("--api-key <APP_ID> --secret <APP_KEY>");

        private static void WaitFor(Func<bool> condition)
        {
            for (var i = 0; i < 300 && !condition(); i++)
            {
                Thread.Sleep(100);
            }
        }

        /// <summary>Starts OCControl.Service.exe with its config pointing at free ports and at the telemetry server.</summary>
        private Process Start(int telemetryPort)
        {
            var config = Path.Combine(Folder, "OCControl.Service.exe.config");
            File.WriteAllText(config, File.ReadAllText(config)
                .Replace(":8731/", $":{OverclockingPort}/").Replace(":8732/", $":{ThermalPort}/")
                .Replace("http://127.0.0.1:8080/", $"http://127.0.0.1:{telemetryPort}/"));
            var start = new ProcessStartInfo("mono", Path.Combine(Folder, "OCControl.Service.exe")) { UseShellExecute = false, RedirectStandardOutput = true };
            start.EnvironmentVariables["SIMULATED_MACHINE_POWER"] = Path.Combine(Folder, "power");
            var process = Process.Start(start);
            Assert.StartsWith("Listening", process.StandardOutput.ReadLine());
            Assert.StartsWith("Listening", process.StandardOutput.ReadLine());
            return process;
        }

        private static void Stop(Process process)
        {
            Process.Start("kill", $"-TERM {process.Id}").WaitForExit();
            Assert.True(process.WaitForExit(30000));
        }

        private static Overclocking.Profile Custom() => new Overclocking.Profile
        {
            Name = "Custom",
            Memory = new Overclocking.Profile.MemoryData { IsEnabled = true, Index = 1 }
        };

        [Fact]
        public void ServesBothContractsSendsTheTelemetryAndClearsTheWatchdogOnStop()
        {
            using (var server = Server())
            {
                var service = Start(server.Port);
                WaitFor(() => RegistryValues.Contains("ServiceRunning"));
                Assert.Contains("ServiceRunning", RegistryValues);

                Assert.Equal("Cyberel Aurora Ryzen Edition R14", Overclocking.GetSystemInfo().Item2.Name);
                Assert.Equal(2, Channel<Thermal.IThermalControl>(ThermalPort, "Thermal").GetSystemInfo().Item2.Fans.Length);

                foreach (var type in new[] { "FirstRun", "Heartbeat" })
                {
                    WaitFor(() => server.Events.Any(e => (string)e["Event"]["ET"] == type));
                    var ping = server.Events.First(e => (string)e["Event"]["ET"] == type)["Event"]["EV"];
                    Assert.Equal(("Cyberel Aurora Ryzen Edition R14", "AMD Ryzen 7 5700X 8-Core Processor"), ((string)ping["Platform"], (string)ping["Processor"]));
                }

                Stop(service);
                WaitFor(() => !RegistryValues.Contains("ServiceRunning"));
                Assert.DoesNotContain("ServiceRunning", RegistryValues);
                Assert.DoesNotContain("Failsafe", RegistryValues);
            }
        }

        [Fact]
        public void AServiceThatDiedReportsTheFailsafeOnItsNextStart()
        {
            using var server = Server();
            var service = Start(server.Port);
            var profile = Custom();
            Assert.True(Overclocking.AddProfile(profile));
            Assert.True(Overclocking.ApplyProfile(new Overclocking.ProfileId { Id = profile.Id }).Item1);
            Assert.False(Overclocking.GetSystemState().Item2.IsFailsafeTriggered);
            WaitFor(() => File.Exists(Path.Combine(Folder, "OCControl.Service.Data", "Profile.json")) && RegistryValues.Contains("ServiceRunning"));
            Thread.Sleep(4000); // Mono writes its registry to disk a few seconds after a change

            service.Kill();
            service.WaitForExit();
            service = Start(server.Port);

            Assert.True(Overclocking.GetSystemState().Item2.IsFailsafeTriggered);
            Stop(service);
        }

        [Fact]
        public void ResumeAppliesTheActiveProfileAgain()
        {
            using var server = Server();
            var service = Start(server.Port);
            var profile = Custom();
            Assert.True(Overclocking.AddProfile(profile));
            Assert.True(Overclocking.ApplyProfile(new Overclocking.ProfileId { Id = profile.Id }).Item1);
            File.WriteAllText(Sandbox.LogPath, string.Empty);

            File.WriteAllText(Path.Combine(Folder, "power"), "suspend");
            WaitFor(() => !File.Exists(Path.Combine(Folder, "power")));
            File.WriteAllText(Path.Combine(Folder, "power"), "resume");
            WaitFor(() => Sandbox.LogText.Contains("BIOS MemoryOCControl 0x103"));

            Assert.Contains("BIOS MemoryOCControl 0x103", Sandbox.LogText);
            Stop(service);
        }
    }
}
