using System;
using System.IO;
using Microsoft.Win32;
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

        /// <summary>Runs the body in a new AppDomain on the machine prepared last; the body must capture nothing.</summary>
        public static void Run(CrossAppDomainDelegate body)
        {
            var setup = AppDomain.CurrentDomain.SetupInformation;
            setup.ShadowCopyFiles = "false"; // the program keeps its data beside its assemblies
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
            WriteSmbios();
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
        public static void Run(Action<JObject> edit, CrossAppDomainDelegate body)
        {
            Prepare(edit);
            ClearData();
            Run(body);
        }

        /// <summary>Writes the machine's SMBIOS identity where Windows publishes it and Cyberel.Platform reads it.</summary>
        public static void WriteSmbios()
        {
            using (var reg = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            using (var bios = reg.CreateSubKey("HARDWARE\\DESCRIPTION\\System\\BIOS"))
            {
                foreach (var value in ((JObject)Machine["smbios"]).Properties())
                {
                    bios.SetValue(value.Name, value.Value.ToString());
                }

                bios.Flush();
            }
        }
    }
}
