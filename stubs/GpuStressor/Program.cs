// Stand-in for GpuStressor.exe, the GPU load program that the GPU stress test launches from the service's folder:
// it writes "GpuStressor {pid}" to the machine log (SIMULATED_MACHINE_LOG) and runs until it is killed or the
// process that started it has ended.
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace Stubs.GpuStressor
{
    internal static class Program
    {
        private static void Main()
        {
            var log = Environment.GetEnvironmentVariable("SIMULATED_MACHINE_LOG");
            if (!string.IsNullOrEmpty(log))
            {
                File.AppendAllText(log, $"GpuStressor {Process.GetCurrentProcess().Id}{Environment.NewLine}");
            }

            var parent = "/proc/" + File.ReadAllText("/proc/self/stat").Split(' ')[3];
            while (Directory.Exists(parent))
            {
                Thread.Sleep(200);
            }
        }
    }
}
