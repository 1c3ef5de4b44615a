// Stand-in support: the simulated machine that the stand-ins in stubs/ answer from. Its file is named by the
// environment variable SIMULATED_MACHINE (default: the sample Machine.json beside this assembly); every command a
// stand-in receives is appended as one line to the file named by SIMULATED_MACHINE_LOG, when that is set.
using System;
using System.Globalization;
using System.IO;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;

namespace Stubs
{
    public static class SimulatedMachine
    {
        private static readonly object _lock = new object();
        private static JObject _data;
        private static string _loadedPath;
        private static DateTime _loadedTime;

        public static string FilePath => Environment.GetEnvironmentVariable("SIMULATED_MACHINE") is string p && p.Length > 0
            ? p
            : Path.Combine(Path.GetDirectoryName(typeof(SimulatedMachine).Assembly.Location), "Machine.json");

        /// <summary>The machine file, read again whenever it changes on disk.</summary>
        public static JObject Data
        {
            get
            {
                lock (_lock)
                {
                    var path = FilePath;
                    var time = File.Exists(path) ? File.GetLastWriteTimeUtc(path) : DateTime.MinValue;
                    if (_data == null || path != _loadedPath || time != _loadedTime)
                    {
                        _data = time == DateTime.MinValue ? new JObject() : JObject.Parse(File.ReadAllText(path));
                        _loadedPath = path;
                        _loadedTime = time;
                    }

                    return _data;
                }
            }
        }

        /// <summary>The token at a JSON path of the machine file, or null.</summary>
        public static JToken Get(string path) => Data.SelectToken(path);

        /// <summary>Reads a number written either as a JSON number or as a "0x..." string.</summary>
        public static long Number(JToken token)
        {
            var text = token.ToString();
            return text.StartsWith("0x", StringComparison.OrdinalIgnoreCase)
                ? long.Parse(text.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture)
                : Convert.ToInt64(((JValue)token).Value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Writes the machine's SMBIOS identity where Windows publishes it and Cyberel.Platform reads it:
        /// HKLM\HARDWARE\DESCRIPTION\System\BIOS (under Mono, in the registry folder MONO_REGISTRY_PATH names).
        /// </summary>
        public static void PublishSmbios()
        {
            using (var machine = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            using (var bios = machine.CreateSubKey("HARDWARE\\DESCRIPTION\\System\\BIOS"))
            {
                foreach (var value in ((JObject)Get("smbios")).Properties())
                {
                    bios.SetValue(value.Name, value.Value.ToString());
                }

                bios.Flush();
            }
        }

        /// <summary>Records one command the simulated machine received.</summary>
        public static void Log(string line)
        {
            var path = Environment.GetEnvironmentVariable("SIMULATED_MACHINE_LOG");
            if (string.IsNullOrEmpty(path))
            {
                return;
            }

            lock (_lock)
            {
                File.AppendAllText(path, line + Environment.NewLine);
            }
        }
    }
}
