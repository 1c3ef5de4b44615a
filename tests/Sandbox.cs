using System;
using System.IO;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace OCControl.Tests
{
    /// <summary>
    /// Runs a test body in a fresh AppDomain (the program's static state is read once per domain) on a simulated
    /// machine of its own: the sample machine file, edited by the test, with its SMBIOS identity written into a
    /// scratch registry (MONO_REGISTRY_PATH) and its commands written to a log.
    /// </summary>
    public static class Sandbox
    {
        public static string BaseDirectory => AppDomain.CurrentDomain.BaseDirectory;

        public static JObject SampleMachine() => JObject.Parse(File.ReadAllText(Path.Combine(BaseDirectory, "Machine.json")));

        /// <summary>The folder of the running sandbox: machine file, log and registry.</summary>
        public static string Folder => Environment.GetEnvironmentVariable("SANDBOX_FOLDER");

        public static string LogText => File.Exists(LogPath) ? File.ReadAllText(LogPath) : string.Empty;

        public static string LogPath => Environment.GetEnvironmentVariable("SIMULATED_MACHINE_LOG");

        public static JObject Machine => JObject.Parse(File.ReadAllText(Environment.GetEnvironmentVariable("SIMULATED_MACHINE")));

        /// <summary>Deletes the program's Data and Logs folders beside its assemblies.</summary>
        public static void ClearData()
        {
            foreach (var pattern in new[] { "*.Data", "*.Logs" })
            {
                foreach (var dir in Directory.GetDirectories(BaseDirectory, pattern))
                {
                    Directory.Delete(dir, true);
                }
            }
        }

        /// <summary>Prepares a new simulated machine (the sample, edited) and sets the environment to it.</summary>
        public static string Prepare(Action<JObject> edit = null)
        {
            var folder = Path.Combine(Path.GetTempPath(), "occontrol-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(folder, "registry"));
            var machine = SampleMachine();
            edit?.Invoke(machine);
            File.WriteAllText(Path.Combine(folder, "Machine.json"), machine.ToString());
            Environment.SetEnvironmentVariable("SIMULATED_MACHINE", Path.Combine(folder, "Machine.json"));
            Environment.SetEnvironmentVariable("SIMULATED_MACHINE_LOG", Path.Combine(folder, "machine.log"));
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(folder, "registry"));
            Environment.SetEnvironmentVariable("SANDBOX_FOLDER", folder);

            return folder;
        }

        /// <summary>Edits the running sandbox's machine file (the stand-ins read it again).</summary>
        public static void EditMachine(Action<JObject> edit)
        {
            var machine = Machine;
            edit(machine);
            File.WriteAllText(Environment.GetEnvironmentVariable("SIMULATED_MACHINE"), machine.ToString());
        }

        /// <summary>
        /// Runs the body in a new AppDomain on the machine prepared last; the body must capture nothing. Its configuration
        /// points the update URLs at <paramref name="updates"/> (default: a loopback port where nothing listens).
        /// </summary>
        public static void Run(CrossAppDomainDelegate body, string updates = "http://127.0.0.1:9/")
        {
            var setup = AppDomain.CurrentDomain.SetupInformation;
            setup.ShadowCopyFiles = "false"; // the program keeps its data beside its assemblies
            var config = File.Exists(setup.ConfigurationFile) ? XDocument.Load(setup.ConfigurationFile) : new XDocument(new XElement("configuration"));
            config.Root.Add(new XElement("appSettings",
                new XElement("add", new XAttribute("key", "ProfileFileUrl"), new XAttribute("value", updates + "Profiles2.zip")),
                new XElement("add", new XAttribute("key", "VersionFileUrl"), new XAttribute("value", updates + "Version2.json"))));
            setup.ConfigurationFile = Path.Combine(Folder, "sandbox.config");
            config.Save(setup.ConfigurationFile);
            var domain = AppDomain.CreateDomain("sandbox", null, setup);
            try
            {
                domain.SetData("body", body);
                domain.DoCallBack(RunBody);
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        private static void RunBody()
        {
            Stubs.SimulatedMachine.PublishSmbios();
            try
            {
                ((CrossAppDomainDelegate)AppDomain.CurrentDomain.GetData("body"))();
            }
            catch (Exception e)
            {
                throw new Exception(e.ToString()); // xunit's exceptions do not cross domains
            }
        }

        /// <summary>A new machine (the sample, edited), clean Data folders, and the body run on it.</summary>
        public static void Run(Action<JObject> edit, CrossAppDomainDelegate body, string updates = "http://127.0.0.1:9/")
        {
            Prepare(edit);
            ClearData();
            Run(body, updates);
        }
    }
}
