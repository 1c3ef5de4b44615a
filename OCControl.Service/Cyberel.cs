/*
 * Gathers machine-specific services into one static class. A capability table is keyed by platform
 * name or SKU. Thin wrappers pack an opcode and its arguments into one integer and send it to a
 * single ACPI WMI object. Registry-backed values track first run, a daily heartbeat and a failsafe
 * watchdog, and event sources report power changes, BIOS events and process exits. Platform and
 * Processor read the machine's identity once at type initialization, the Is... lookups take a
 * platform string, and Thermal.UsttRatings passes Platform.Name to the same table. Every firmware
 * call goes through Wmi, whose methods lock on one type, so firmware access runs one call at a
 * time.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Linq;
using System.Management;
using System.Text;
using System.Threading;
using System.Runtime.CompilerServices;
using Microsoft.Win32;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Diagnostics.CodeAnalysis;

namespace OCControl.Services
{
    internal static partial class Cyberel
    {
        /// <summary>
        /// Finds the process that started this one by asking WMI for the Win32_Process row of the
        /// current process id and opening its ParentProcessId. Returns null when the query yields
        /// no row or when anything throws, for example when the parent has already exited and
        /// GetProcessById cannot find that id. The returned Process is a new object that the caller
        /// should dispose.
        /// </summary>
        public static Process GetParentProcess()
        {
            try
            {
                // The current Process object is needed only for its Id and is disposed when the
                // using block ends.
                using (var current = Process.GetCurrentProcess())
                using (var query = new ManagementObjectSearcher($"SELECT * FROM Win32_Process WHERE ProcessId={current.Id}"))
                {
                    // ParentProcessId arrives boxed as a uint, so it is unboxed as uint first and
                    // then narrowed to int; unboxing straight to int would throw
                    // InvalidCastException. Select is lazy, so only the first matching row is
                    // turned into a Process.
                    return query.Get()
                        .OfType<ManagementObject>()
                        .Select(p => Process.GetProcessById((int)(uint)p["ParentProcessId"]))
                        .FirstOrDefault();
                }
            }
            catch { }

            // Reached only after a caught exception; a query with no rows already returns null
            // through FirstOrDefault above.
            return null;
        }
        /// <summary>
        /// Capability table searched front to back by GetProperties, which takes the first entry
        /// whose Name or any Sku matches, so an earlier entry wins if two share a name or SKU. An
        /// empty Sku array means the entry can be found only by Name. An empty Cpus array makes
        /// IsCpuOverclockable false for every processor on that platform. An empty Ratings array
        /// makes GetUsttRatings return an empty array rather than null. Every entry sets Name, Sku,
        /// Overclocking and Thermal because the lookup methods dereference them without null
        /// checks.
        /// </summary>
        private static readonly CyberelProperties[] _properties =
        {
            // Area-51 R5
            new CyberelProperties
            {
                // Name is compared with the caller's platform string ignoring case only. Any other
                // difference, such as extra or missing spaces, makes the entry unreachable by
                // name.
                Name = "Cyberel Area-51 R5",
                Sku = new string[0],
                Overclocking = new CyberelProperties.OverclockingProperties
                {
                    Supported = true,
                    Cpus = new[]
                    {
                        "Intel(R) Core(TM) i7-7800X CPU @ 3.50GHz",
                        "Intel(R) Core(TM) i7-7820X CPU @ 3.60GHz",
                        "Intel(R) Core(TM) i7-7900X CPU @ 3.30GHz",
                        "Intel(R) Core(TM) i7-9800X CPU @ 3.80GHz",
                        "Intel(R) Core(TM) i9-7900X CPU @ 3.30GHz",
                        "Intel(R) Core(TM) i9-7920X CPU @ 2.90GHz",
                        "Intel(R) Core(TM) i9-7940X CPU @ 3.10GHz",
                        "Intel(R) Core(TM) i9-7960X CPU @ 2.80GHz",
                        "Intel(R) Core(TM) i9-7980XE CPU @ 2.60GHz",
                        "Intel(R) Core(TM) i9-9820X CPU @ 3.30GHz",
                        "Intel(R) Core(TM) i9-9900X CPU @ 3.50GHz",
                        "Intel(R) Core(TM) i9-9920X CPU @ 3.50GHz",
                        "Intel(R) Core(TM) i9-9940X CPU @ 3.30GHz",
                        "Intel(R) Core(TM) i9-9960X CPU @ 3.10GHz",
                        "Intel(R) Core(TM) i9-9980XE CPU @ 3.00GHz"
                    },
                    Gpu = true,
                    IndependentMemOc = false
                },
                Thermal = new CyberelProperties.ThermalProperties
                {
                    Supported = true,
                    Ratings = new Thermal.UsttRating[0]
                }
            },
            // Area-51 R6
            new CyberelProperties
            {
                Name = "Cyberel Area-51 R6",
                Sku = new string[0],
                Overclocking = new CyberelProperties.OverclockingProperties
                {
                    Supported = true,
                    Cpus = new[]
                    {
                        "AMD Ryzen Threadripper 1900X 8-Core Processor",
                        "AMD Ryzen Threadripper 1920X 12-Core Processor",
                        "AMD Ryzen Threadripper 1950X 16-Core Processor"
                    },
                    Gpu = true,
                    IndependentMemOc = false
                },
                Thermal = new CyberelProperties.ThermalProperties
                {
                    Supported = true,
                    Ratings = new Thermal.UsttRating[0]
                }
            },
            // Area-51 R7
            new CyberelProperties
            {
                Name = "Cyberel Area-51 R7",
                Sku = new string[0],
                Overclocking = new CyberelProperties.OverclockingProperties
                {
                    Supported = true,
                    Cpus = new[]
                    {
                        "AMD Ryzen Threadripper 1900X 8-Core Processor",
                        "AMD Ryzen Threadripper 1920X 12-Core Processor"
                    },
                    Gpu = true,
                    IndependentMemOc = false
                },
                Thermal = new CyberelProperties.ThermalProperties
                {
                    Supported = true,
                    Ratings = new Thermal.UsttRating[0]
                }
            },
            // Aurora R8
            new CyberelProperties
            {
                Name = "Cyberel Aurora R8",
                Sku = new string[0],
                Overclocking = new CyberelProperties.OverclockingProperties
                {
                    Supported = true,
                    Cpus = new[]
                    {
                        "Intel(R) Core(TM) i5-9600K CPU @ 3.70GHz",
                        "Intel(R) Core(TM) i7-8086K CPU @ 4.00GHz",
                        "Intel(R) Core(TM) i7-9700K CPU @ 3.60GHz",
                        "Intel(R) Core(TM) i9-9900K CPU @ 3.60GHz"
                    },
                    Gpu = true,
                    IndependentMemOc = false
                },
                Thermal = new CyberelProperties.ThermalProperties
                {
                    Supported = true,
                    Ratings = new Thermal.UsttRating[0]
                }
            },
            // Aurora R9
            new CyberelProperties
            {
                Name = "Cyberel Aurora R9",
                Sku = new string[0],
                Overclocking = new CyberelProperties.OverclockingProperties
                {
                    Supported = true,
                    Cpus = new[]
                    {
                        "Intel(R) Core(TM) i5-9600K CPU @ 3.70GHz",
                        "Intel(R) Core(TM) i7-8086K CPU @ 4.00GHz",
                        "Intel(R) Core(TM) i7-9700K CPU @ 3.60GHz",
                        "Intel(R) Core(TM) i9-9900K CPU @ 3.60GHz",
                        "Intel(R) Core(TM) i9-9900KS CPU @ 4.00GHz"
                    },
                    Gpu = true,
                    IndependentMemOc = false
                },
                Thermal = new CyberelProperties.ThermalProperties
                {
                    Supported = true,
                    Ratings = new Thermal.UsttRating[0]
                }
            },
            // Aurora Ryzen Edition
            new CyberelProperties
            {
                Name = "Cyberel Aurora Ryzen Edition",
                Sku = new string[0],
                Overclocking = new CyberelProperties.OverclockingProperties
                {
                    Supported = true,
                    Cpus = new[]
                    {
                        "AMD Ryzen 5 3600X 6-Core Processor",
                        "AMD Ryzen 5 3600XT 6-Core Processor",
                        "AMD Ryzen 7 3800X 8-Core Processor",
                        "AMD Ryzen 7 3800XT 8-Core Processor",
                        "AMD Ryzen 9 3900X 12-Core Processor",
                        "AMD Ryzen 9 3900XT 12-Core Processor",
                        "AMD Ryzen 9 3950X 16-Core Processor",
                        "AMD Ryzen 5 5600X 6-Core Processor",
                        "AMD Ryzen 7 5800X 8-Core Processor",
                        "AMD Ryzen 9 5900X 12-Core Processor",
                        "AMD Ryzen 9 5950X 16-Core Processor"
                    },
                    Gpu = true,
                    IndependentMemOc = false
                },
                Thermal = new CyberelProperties.ThermalProperties
                {
                    Supported = true,
                    Ratings = new Thermal.UsttRating[0]
                }
            },
            // Aurora R11
            new CyberelProperties
            {
                Name = "Cyberel Aurora R11",
                Sku = new string[0],
                Overclocking = new CyberelProperties.OverclockingProperties
                {
                    Supported = true,
                    Cpus = new[]
                    {
                        "Intel(R) Core(TM) i5-10600K CPU @ 4.10GHz",
                        "Intel(R) Core(TM) i5-10600KF CPU @ 4.10GHz",
                        "Intel(R) Core(TM) i7-10700K CPU @ 3.80GHz",
                        "Intel(R) Core(TM) i7-10700KF CPU @ 3.80GHz",
                        "Intel(R) Core(TM) i9-10900K CPU @ 3.70GHz",
                        "Intel(R) Core(TM) i9-10900KF CPU @ 3.70GHz"
                    },
                    Gpu = true,
                    IndependentMemOc = false
                },
                Thermal = new CyberelProperties.ThermalProperties
                {
                    Supported = true,
                    Ratings = new Thermal.UsttRating[0]
                }
            },
            // Aurora R12
            new CyberelProperties
            {
                Name = "Cyberel Aurora R12",
                Sku = new[] { "0A63" },
                Overclocking = new CyberelProperties.OverclockingProperties
                {
                    Supported = true,
                    Cpus = new[]
                    {
                        "Intel(R) Core(TM) i5-10600K CPU @ 4.10GHz",
                        "Intel(R) Core(TM) i5-10600KF CPU @ 4.10GHz",
                        "Intel(R) Core(TM) i7-10700K CPU @ 3.80GHz",
                        "Intel(R) Core(TM) i7-10700KF CPU @ 3.80GHz",
                        "Intel(R) Core(TM) i9-10900K CPU @ 3.70GHz",
                        "Intel(R) Core(TM) i9-10900KF CPU @ 3.70GHz",
                        "11th Gen Intel(R) Core(TM) i5-11600K @ 3.90GHz",
                        "11th Gen Intel(R) Core(TM) i5-11600KF @ 3.90GHz",
                        "11th Gen Intel(R) Core(TM) i7-11700K @ 3.60GHz",
                        "11th Gen Intel(R) Core(TM) i7-11700KF @ 3.60GHz",
                        "11th Gen Intel(R) Core(TM) i9-11900K @ 3.50GHz",
                        "11th Gen Intel(R) Core(TM) i9-11900KF @ 3.50GHz"
                    },
                    Gpu = true,
                    IndependentMemOc = false
                },
                Thermal = new CyberelProperties.ThermalProperties
                {
                    Supported = true,
                    Ratings = new Thermal.UsttRating[0]
                }
            },
            // Aurora R13
            new CyberelProperties
            {
                Name = "Cyberel Aurora R13",
                Sku = new[] { "0AAB" },
                Overclocking = new CyberelProperties.OverclockingProperties
                {
                    Supported = true,
                    Cpus = new []
                    {
                        "12th Gen Intel(R) Core(TM) i5-12600K",
                        "12th Gen Intel(R) Core(TM) i5-12600KF",
                        "12th Gen Intel(R) Core(TM) i7-12700K",
                        "12th Gen Intel(R) Core(TM) i7-12700KF",
                        "12th Gen Intel(R) Core(TM) i9-12900K",
                        "12th Gen Intel(R) Core(TM) i9-12900KF"
                    },
                    Gpu = true,
                    IndependentMemOc = true
                },
                Thermal = new CyberelProperties.ThermalProperties
                {
                    Supported = true,
                    Ratings = new Thermal.UsttRating[0]
                }
            },
            // Aurora Ryzen Edition R14
            new CyberelProperties
            {
                Name = "Cyberel Aurora Ryzen Edition R14",
                Sku = new[] { "0AE7" },
                Overclocking = new CyberelProperties.OverclockingProperties
                {
                    Supported = true,
                    Cpus = new[]
                    {
                        "AMD Ryzen 5 5600X 6-Core Processor",
                        "AMD Ryzen 7 5800X 8-Core Processor",
                        "AMD Ryzen 9 5900X 12-Core Processor",
                        "AMD Ryzen 9 5950X 16-Core Processor"
                    },
                    Gpu = true,
                    IndependentMemOc = true
                },
                Thermal = new CyberelProperties.ThermalProperties
                {
                    Supported = true,
                    Ratings = new Thermal.UsttRating[0]
                }
            },
            // Cyberel 15 R4
            new CyberelProperties
            {
                Name = "Cyberel 15 R4",
                Sku = new string[0],
                Overclocking = new CyberelProperties.OverclockingProperties
                {
                    Supported = true,
                    Cpus = new[]
                    {
                        "Intel(R) Core(TM) i9-8950HK CPU @ 2.90GHz"
                    },
                    Gpu = false,
                    IndependentMemOc = false
                },
                Thermal = new CyberelProperties.ThermalProperties
                {
                    Supported = true,
                    Ratings = new Thermal.UsttRating[0]
                }
            },
            // Cyberel 17 R5
            new CyberelProperties
            {
                Name = "Cyberel 17 R5",
                Sku = new string[0],
                Overclocking = new CyberelProperties.OverclockingProperties
                {
                    Supported = true,
                    Cpus = new[]
                    {
                        "Intel(R) Core(TM) i9-8950HK CPU @ 2.90GHz"
                    },
                    Gpu = false,
                    IndependentMemOc = false
                },
                Thermal = new CyberelProperties.ThermalProperties
                {
                    Supported = true,
                    Ratings = new Thermal.UsttRating[0]
                }
            },
            // Cyberel m15
            new CyberelProperties
            {
                Name = "Cyberel m15",
                Sku = new string[0],
                Overclocking = new CyberelProperties.OverclockingProperties
                {
                    Supported = true,
                    Cpus = new string[0],
                    Gpu = false,
                    IndependentMemOc = false
                },
                Thermal = new CyberelProperties.ThermalProperties
                {
                    Supported = true,
                    Ratings = new Thermal.UsttRating[]
                    {
                        new Thermal.UsttRating { Mode = Thermal.ThermalMode.UsttBalanced, Cpu = 4, Gpu = 5, Thermal = 3, Acoustic = 4 },
                        new Thermal.UsttRating { Mode = Thermal.ThermalMode.UsttPerformance, Cpu = 5, Gpu = 5, Thermal = 2, Acoustic = 3 },
                        new Thermal.UsttRating { Mode = Thermal.ThermalMode.UsttCool, Cpu = 4, Gpu = 3, Thermal = 5, Acoustic = 4 },
                        new Thermal.UsttRating { Mode = Thermal.ThermalMode.UsttQuiet, Cpu = 3, Gpu = 4, Thermal = 3, Acoustic = 5 },
                        new Thermal.UsttRating { Mode = Thermal.ThermalMode.UsttFullSpeed, Cpu = 5, Gpu = 5, Thermal = 1, Acoustic = 1 }
                    }
                }
            },
            // Cyberel m17
            new CyberelProperties
            {
                Name = "Cyberel m17",
                Sku = new string[0],
                Overclocking = new CyberelProperties.OverclockingProperties
                {
                    Supported = true,
                    Cpus = new string[0],
                    Gpu = false,
                    IndependentMemOc = false
                },
                Thermal = new CyberelProperties.ThermalProperties
                {
                    Supported = true,
                    Ratings = new Thermal.UsttRating[]
                    {
                        new Thermal.UsttRating { Mode = Thermal.ThermalMode.UsttBalanced, Cpu = 4, Gpu = 5, Thermal = 3, Acoustic = 4 },
                        new Thermal.UsttRating { Mode = Thermal.ThermalMode.UsttPerformance, Cpu = 5, Gpu = 5, Thermal = 2, Acoustic = 3 },
                        new Thermal.UsttRating { Mode = Thermal.ThermalMode.UsttCool, Cpu = 4, Gpu = 3, Thermal = 5, Acoustic = 4 },
                        new Thermal.UsttRating { Mode = Thermal.ThermalMode.UsttQuiet, Cpu = 3, Gpu = 4, Thermal = 3, Acoustic = 5 },
                        new Thermal.UsttRating { Mode = Thermal.ThermalMode.UsttFullSpeed, Cpu = 5, Gpu = 5, Thermal = 1, Acoustic = 1 }
                    }
                }
            },
            // Cyberel m15 R2
            new CyberelProperties
            {
                Name = "Cyberel m15 R2",
                Sku = new string[0],
                Overclocking = new CyberelProperties.OverclockingProperties
                {
                    Supported = true,
                    Cpus = new[]
                    {
                        "Intel(R) Core(TM) i9-9980HK CPU @ 2.40GHz"
                    },
                    Gpu = true,
                    IndependentMemOc = false
                },
                Thermal = new CyberelProperties.ThermalProperties
                {
                    Supported = true,
                    Ratings = new Thermal.UsttRating[]
                    {
                        new Thermal.UsttRating { Mode = Thermal.ThermalMode.UsttBalanced, Cpu = 4, Gpu = 5, Thermal = 3, Acoustic = 4 },
                        new Thermal.UsttRating { Mode = Thermal.ThermalMode.UsttPerformance, Cpu = 5, Gpu = 5, Thermal = 2, Acoustic = 3 },
                        new Thermal.UsttRating { Mode = Thermal.ThermalMode.UsttCool, Cpu = 4, Gpu = 3, Thermal = 5, Acoustic = 4 },
                        new Thermal.UsttRating { Mode = Thermal.ThermalMode.UsttQuiet, Cpu = 3, Gpu = 3, Thermal = 3, Acoustic = 5 },
                        new Thermal.UsttRating { Mode = Thermal.ThermalMode.UsttFullSpeed, Cpu = 5, Gpu = 5, Thermal = 4, Acoustic = 1 }
                    }
                }
            },
            // Cyberel m17 R2
            new CyberelProperties
            {
                Name = "Cyberel m17 R2",
                Sku = new string[0],
                Overclocking = new CyberelProperties.OverclockingProperties
                {
                    Supported = true,
                    Cpus = new[]
                    {
                        "Intel(R) Core(TM) i9-9980HK CPU @ 2.40GHz"
                    },
                    Gpu = true,
                    IndependentMemOc = false
                },
                Thermal = new CyberelProperties.ThermalProperties
                {
                    Supported = true,
                    Ratings = new Thermal.UsttRating[]
                    {
                        new Thermal.UsttRating { Mode = Thermal.ThermalMode.UsttBalanced, Cpu = 4, Gpu = 5, Thermal = 3, Acoustic = 4 },
                        new Thermal.UsttRating { Mode = Thermal.ThermalMode.UsttPerformance, Cpu = 5, Gpu = 5, Thermal = 2, Acoustic = 3 },
                        new Thermal.UsttRating { Mode = Thermal.ThermalMode.UsttCool, Cpu = 4, Gpu = 3, Thermal = 5, Acoustic = 4 },
                        new Thermal.UsttRating { Mode = Thermal.ThermalMode.UsttQuiet, Cpu = 3, Gpu = 3, Thermal = 3, Acoustic = 5 },
                        new Thermal.UsttRating { Mode = Thermal.ThermalMode.UsttFullSpeed, Cpu = 5, Gpu = 5, Thermal = 4, Acoustic = 1 }
                    }
                }
            },
            // Cyberel m15 R3
            new CyberelProperties
            {
                Name = "Cyberel m15 R3",
                Sku = new string[0],
                Overclocking = new CyberelProperties.OverclockingProperties
                {
                    Supported = true,
                    Cpus = new[]
                    {
                        "Intel(R) Core(TM) i9-10980HK CPU @ 2.40GHz"
                    },
                    Gpu = true,
                    IndependentMemOc = false
                },
                Thermal = new CyberelProperties.ThermalProperties
                {
                    Supported = true,
                    Ratings = new Thermal.UsttRating[]
                    {
                        new Thermal.UsttRating { Mode = Thermal.ThermalMode.UsttBalanced, Cpu = 4, Gpu = 5, Thermal = 4, Acoustic = 4 },
                        new Thermal.UsttRating { Mode = Thermal.ThermalMode.UsttPerformance, Cpu = 5, Gpu = 5, Thermal = 3, Acoustic = 3 },
                        new Thermal.UsttRating { Mode = Thermal.ThermalMode.UsttCool, Cpu = 4, Gpu = 3, Thermal = 5, Acoustic = 4 },
                        new Thermal.UsttRating { Mode = Thermal.ThermalMode.UsttQuiet, Cpu = 3, Gpu = 3, Thermal = 4, Acoustic = 5 },
                        new Thermal.UsttRating { Mode = Thermal.ThermalMode.UsttFullSpeed, Cpu = 5, Gpu = 5, Thermal = 4, Acoustic = 1 }
                    }
                }
            },
            // Cyberel m17 R3
            new CyberelProperties
            {
                Name = "Cyberel m17 R3",
                Sku = new string[0],
                Overclocking = new CyberelProperties.OverclockingProperties
                {
                    Supported = true,
                    Cpus = new[]
                    {
                        "Intel(R) Core(TM) i9-10980HK CPU @ 2.40GHz"
                    },
                    Gpu = true,
                    IndependentMemOc = false
                },
                Thermal = new CyberelProperties.ThermalProperties
                {
                    Supported = true,
                    Ratings = new Thermal.UsttRating[]
                    {
                        new Thermal.UsttRating { Mode = Thermal.ThermalMode.UsttBalanced, Cpu = 4, Gpu = 5, Thermal = 4, Acoustic = 4 },
                        new Thermal.UsttRating { Mode = Thermal.ThermalMode.UsttPerformance, Cpu = 5, Gpu = 5, Thermal = 3, Acoustic = 3 },
                        new Thermal.UsttRating { Mode = Thermal.ThermalMode.UsttCool, Cpu = 4, Gpu = 3, Thermal = 5, Acoustic = 4 },
                        new Thermal.UsttRating { Mode = Thermal.ThermalMode.UsttQuiet, Cpu = 3, Gpu = 3, Thermal = 4, Acoustic = 5 },
                        new Thermal.UsttRating { Mode = Thermal.ThermalMode.UsttFullSpeed, Cpu = 5, Gpu = 5, Thermal = 4, Acoustic = 1 }
                    }
                }
            },
            // Cyberel m15 R4
            new CyberelProperties
            {
                Name = "Cyberel m15 R4",
                Sku = new[] { "0A74" },
                Overclocking = new CyberelProperties.OverclockingProperties
                {
                    Supported = true,
                    Cpus = new[]
                    {
                        "Intel(R) Core(TM) i9-10980HK CPU @ 2.40GHz"
                    },
                    Gpu = true,
                    IndependentMemOc = false
                },
                Thermal = new CyberelProperties.ThermalProperties
                {
                    Supported = true,
                    Ratings = new Thermal.UsttRating[]
                    {
                        new Thermal.UsttRating { Mode = Thermal.ThermalMode.UsttBalanced, Cpu = 4, Gpu = 5, Thermal = 4, Acoustic = 4 },
                        new Thermal.UsttRating { Mode = Thermal.ThermalMode.UsttPerformance, Cpu = 5, Gpu = 5, Thermal = 3, Acoustic = 3 },
                        new Thermal.UsttRating { Mode = Thermal.ThermalMode.UsttCool, Cpu = 4, Gpu = 3, Thermal = 5, Acoustic = 4 },
                        new Thermal.UsttRating { Mode = Thermal.ThermalMode.UsttQuiet, Cpu = 3, Gpu = 3, Thermal = 4, Acoustic = 5 },
                        new Thermal.UsttRating { Mode = Thermal.ThermalMode.UsttFullSpeed, Cpu = 5, Gpu = 5, Thermal = 4, Acoustic = 1 }
                    }
                }
            },
            // Cyberel m17 R4
            new CyberelProperties
            {
                Name = "Cyberel m17 R4",
                Sku = new[] { "0A75" },
                Overclocking = new CyberelProperties.OverclockingProperties
                {
                    Supported = true,
                    Cpus = new[]
                    {
                        "Intel(R) Core(TM) i9-10980HK CPU @ 2.40GHz"
                    },
                    Gpu = true,
                    IndependentMemOc = false
                },
                Thermal = new CyberelProperties.ThermalProperties
                {
                    Supported = true,
                    Ratings = new Thermal.UsttRating[]
                    {
                        new Thermal.UsttRating { Mode = Thermal.ThermalMode.UsttBalanced, Cpu = 4, Gpu = 5, Thermal = 4, Acoustic = 4 },
                        new Thermal.UsttRating { Mode = Thermal.ThermalMode.UsttPerformance, Cpu = 5, Gpu = 5, Thermal = 3, Acoustic = 3 },
                        new Thermal.UsttRating { Mode = Thermal.ThermalMode.UsttCool, Cpu = 4, Gpu = 3, Thermal = 5, Acoustic = 4 },
                        new Thermal.UsttRating { Mode = Thermal.ThermalMode.UsttQuiet, Cpu = 3, Gpu = 3, Thermal = 4, Acoustic = 5 },
                        new Thermal.UsttRating { Mode = Thermal.ThermalMode.UsttFullSpeed, Cpu = 5, Gpu = 5, Thermal = 4, Acoustic = 1 }
                    }
                }
            },
            // Cyberel m15 Ryzen Ed R5
            new CyberelProperties
            {
                Name = "Cyberel m15 Ryzen Ed. R5",
                Sku = new[] { "AKA5" },
                Overclocking = new CyberelProperties.OverclockingProperties
                {
                    Supported = true,
                    Cpus = new string[0],
                    Gpu = false,
                    IndependentMemOc = false
                },
                Thermal = new CyberelProperties.ThermalProperties
                {
                    Supported = true,
                    Ratings = new Thermal.UsttRating[]
                    {
                        new Thermal.UsttRating { Mode = Thermal.ThermalMode.UsttBalanced, Cpu = 4, Gpu = 5, Thermal = 4, Acoustic = 4 },
                        new Thermal.UsttRating { Mode = Thermal.ThermalMode.UsttPerformance, Cpu = 5, Gpu = 5, Thermal = 3, Acoustic = 3 },
                        new Thermal.UsttRating { Mode = Thermal.ThermalMode.UsttCool, Cpu = 4, Gpu = 3, Thermal = 5, Acoustic = 4 },
                        new Thermal.UsttRating { Mode = Thermal.ThermalMode.UsttQuiet, Cpu = 3, Gpu = 3, Thermal = 4, Acoustic = 5 },
                        new Thermal.UsttRating { Mode = Thermal.ThermalMode.UsttFullSpeed, Cpu = 5, Gpu = 5, Thermal = 4, Acoustic = 1 }
                    }
                }
            },
            // Cyberel m15 R6
            new CyberelProperties
            {
                Name = "Cyberel m15 R6",
                Sku = new[] { "AKT5" },
                Overclocking = new CyberelProperties.OverclockingProperties
                {
                    Supported = true,
                    Cpus = new string[0],
                    Gpu = false,
                    IndependentMemOc = false
                },
                Thermal = new CyberelProperties.ThermalProperties
                {
                    Supported = true,
                    Ratings = new Thermal.UsttRating[]
                    {
                        new Thermal.UsttRating { Mode = Thermal.ThermalMode.UsttBalanced, Cpu = 4, Gpu = 5, Thermal = 4, Acoustic = 4 },
                        new Thermal.UsttRating { Mode = Thermal.ThermalMode.UsttPerformance, Cpu = 5, Gpu = 5, Thermal = 3, Acoustic = 3 },
                        new Thermal.UsttRating { Mode = Thermal.ThermalMode.UsttCool, Cpu = 4, Gpu = 3, Thermal = 5, Acoustic = 4 },
                        new Thermal.UsttRating { Mode = Thermal.ThermalMode.UsttQuiet, Cpu = 3, Gpu = 3, Thermal = 4, Acoustic = 5 },
                        new Thermal.UsttRating { Mode = Thermal.ThermalMode.UsttFullSpeed, Cpu = 5, Gpu = 5, Thermal = 4, Acoustic = 1 }
                    }
                }
            },
            // Cyberel m15 R7 AMD
            new CyberelProperties
            {
                Name = "Cyberel m15 R7 AMD",
                Sku = new[] { "0B59" },
                Overclocking = new CyberelProperties.OverclockingProperties
                {
                    Supported = true,
                    Cpus = new string[0],
                    Gpu = true,
                    IndependentMemOc = false
                },
                Thermal = new CyberelProperties.ThermalProperties
                {
                    Supported = true,
                    Ratings = new Thermal.UsttRating[0]
                }
            },
            // Cyberel m17 R5 AMD
            new CyberelProperties
            {
                Name = "Cyberel m17 R5 AMD",
                Sku = new[] { "0B5B" },
                Overclocking = new CyberelProperties.OverclockingProperties
                {
                    Supported = true,
                    Cpus = new string[0],
                    Gpu = true,
                    IndependentMemOc = false
                },
                Thermal = new CyberelProperties.ThermalProperties
                {
                    Supported = true,
                    Ratings = new Thermal.UsttRating[0]
                }
            },
            // Cyberel m15 R7
            new CyberelProperties
            {
                Name = "Cyberel m15 R7",
                Sku = new[] { "0B54", "0B55" },
                Overclocking = new CyberelProperties.OverclockingProperties
                {
                    Supported = true,
                    Cpus = new string[0],
                    Gpu = true,
                    IndependentMemOc = false
                },
                Thermal = new CyberelProperties.ThermalProperties
                {
                    Supported = true,
                    Ratings = new Thermal.UsttRating[0]
                }
            },
            // Cyberel x15 R1
            new CyberelProperties
            {
                Name = "Cyberel x15 R1",
                Sku = new[] { "0A8D" },
                Overclocking = new CyberelProperties.OverclockingProperties
                {
                    Supported = true,
                    Cpus = new string[0],
                    Gpu = true,
                    IndependentMemOc = true
                },
                Thermal = new CyberelProperties.ThermalProperties
                {
                    Supported = true,
                    Ratings = new Thermal.UsttRating[]
                    {
                        new Thermal.UsttRating { Mode = Thermal.ThermalMode.UsttBalanced, Cpu = 4, Gpu = 5, Thermal = 4, Acoustic = 4 },
                        new Thermal.UsttRating { Mode = Thermal.ThermalMode.UsttPerformance, Cpu = 5, Gpu = 5, Thermal = 3, Acoustic = 3 },
                        new Thermal.UsttRating { Mode = Thermal.ThermalMode.UsttBatterySaver, Cpu = 4, Gpu = 3, Thermal = 5, Acoustic = 4 },
                        new Thermal.UsttRating { Mode = Thermal.ThermalMode.UsttQuiet, Cpu = 3, Gpu = 3, Thermal = 4, Acoustic = 5 },
                        new Thermal.UsttRating { Mode = Thermal.ThermalMode.UsttFullSpeed, Cpu = 5, Gpu = 5, Thermal = 4, Acoustic = 1 }
                    }
                }
            },
            // Cyberel x17 R1
            new CyberelProperties
            {
                Name = "Cyberel x17 R1",
                Sku = new[] { "0A8F" },
                Overclocking = new CyberelProperties.OverclockingProperties
                {
                    Supported = true,
                    Cpus = new[] { "11th Gen Intel(R) Core(TM) i9-11980HK @ 2.60GHz" },
                    Gpu = true,
                    IndependentMemOc = true
                },
                Thermal = new CyberelProperties.ThermalProperties
                {
                    Supported = true,
                    Ratings = new Thermal.UsttRating[]
                    {
                        new Thermal.UsttRating { Mode = Thermal.ThermalMode.UsttBalanced, Cpu = 4, Gpu = 5, Thermal = 4, Acoustic = 4 },
                        new Thermal.UsttRating { Mode = Thermal.ThermalMode.UsttPerformance, Cpu = 5, Gpu = 5, Thermal = 3, Acoustic = 3 },
                        new Thermal.UsttRating { Mode = Thermal.ThermalMode.UsttBatterySaver, Cpu = 4, Gpu = 3, Thermal = 5, Acoustic = 4 },
                        new Thermal.UsttRating { Mode = Thermal.ThermalMode.UsttQuiet, Cpu = 3, Gpu = 3, Thermal = 4, Acoustic = 5 },
                        new Thermal.UsttRating { Mode = Thermal.ThermalMode.UsttFullSpeed, Cpu = 5, Gpu = 5, Thermal = 4, Acoustic = 1 }
                    }
                }
            },
            // Cyberel x15 R2
            new CyberelProperties
            {
                Name = "Cyberel x15 R2",
                Sku = new[] { "0B27" },
                Overclocking = new CyberelProperties.OverclockingProperties
                {
                    Supported = true,
                    Cpus = new string[0],
                    Gpu = true,
                    IndependentMemOc = true
                },
                Thermal = new CyberelProperties.ThermalProperties
                {
                    Supported = true,
                    Ratings = new Thermal.UsttRating[0]
                }
            },
            // Cyberel x17 R2
            new CyberelProperties
            {
                Name = "Cyberel x17 R2",
                Sku = new[] { "0B28" },
                Overclocking = new CyberelProperties.OverclockingProperties
                {
                    Supported = true,
                    Cpus = new[] { "12th Gen Intel(R) Core(TM) i9-12900HK" },
                    Gpu = true,
                    IndependentMemOc = true
                },
                Thermal = new CyberelProperties.ThermalProperties
                {
                    Supported = true,
                    Ratings = new Thermal.UsttRating[0]
                }
            },
            // Cyberel x14
            new CyberelProperties
            {
                Name = "Cyberel x14",
                Sku = new[] { "0B13" },
                Overclocking = new CyberelProperties.OverclockingProperties
                {
                    Supported = true,
                    Cpus = new string[0],
                    Gpu = true,
                    IndependentMemOc = false
                },
                Thermal = new CyberelProperties.ThermalProperties
                {
                    Supported = true,
                    Ratings = new Thermal.UsttRating[0]
                }
            },
            // Cyberel Area-51m
            new CyberelProperties
            {
                Name = "Cyberel Area-51m",
                Sku = new string[0],
                Overclocking = new CyberelProperties.OverclockingProperties
                {
                    Supported = true,
                    Cpus = new[]
                    {
                        "Intel(R) Core(TM) i7-9700K CPU @ 3.60GHz",
                        "Intel(R) Core(TM) i9-9900K CPU @ 3.60GHz"
                    },
                    Gpu = true,
                    IndependentMemOc = false
                },
                Thermal = new CyberelProperties.ThermalProperties
                {
                    Supported = true,
                    Ratings = new Thermal.UsttRating[]
                    {
                        new Thermal.UsttRating { Mode = Thermal.ThermalMode.UsttBalanced, Cpu = 4, Gpu = 5, Thermal = 3, Acoustic = 4 },
                        new Thermal.UsttRating { Mode = Thermal.ThermalMode.UsttPerformance, Cpu = 5, Gpu = 5, Thermal = 2, Acoustic = 3 },
                        new Thermal.UsttRating { Mode = Thermal.ThermalMode.UsttCool, Cpu = 4, Gpu = 3, Thermal = 5, Acoustic = 4 },
                        new Thermal.UsttRating { Mode = Thermal.ThermalMode.UsttQuiet, Cpu = 3, Gpu = 3, Thermal = 3, Acoustic = 5 },
                        new Thermal.UsttRating { Mode = Thermal.ThermalMode.UsttFullSpeed, Cpu = 5, Gpu = 5, Thermal = 4, Acoustic = 1 }
                    }
                }
            },
            // Cyberel Area-51m R2
            new CyberelProperties
            {
                Name = "Cyberel Area-51m R2",
                Sku = new string[0],
                Overclocking = new CyberelProperties.OverclockingProperties
                {
                    Supported = true,
                    Cpus = new[]
                    {
                        "Intel(R) Core(TM) i7-10700K CPU @ 3.80GHz",
                        "Intel(R) Core(TM) i9-10900K CPU @ 3.70GHz"
                    },
                    Gpu = true,
                    IndependentMemOc = false
                },
                Thermal = new CyberelProperties.ThermalProperties
                {
                    Supported = true,
                    Ratings = new Thermal.UsttRating[]
                    {
                        new Thermal.UsttRating { Mode = Thermal.ThermalMode.UsttBalanced, Cpu = 4, Gpu = 5, Thermal = 3, Acoustic = 4 },
                        new Thermal.UsttRating { Mode = Thermal.ThermalMode.UsttPerformance, Cpu = 5, Gpu = 5, Thermal = 2, Acoustic = 3 },
                        new Thermal.UsttRating { Mode = Thermal.ThermalMode.UsttCool, Cpu = 4, Gpu = 3, Thermal = 5, Acoustic = 4 },
                        new Thermal.UsttRating { Mode = Thermal.ThermalMode.UsttQuiet, Cpu = 3, Gpu = 3, Thermal = 3, Acoustic = 5 },
                        new Thermal.UsttRating { Mode = Thermal.ThermalMode.UsttFullSpeed, Cpu = 5, Gpu = 5, Thermal = 4, Acoustic = 1 }
                    }
                }
            },
            // G5 5590
            new CyberelProperties
            {
                Name = "G5 5590",
                Sku = new string[0],
                Overclocking = new CyberelProperties.OverclockingProperties
                {
                    Supported = true,
                    Cpus = new string[0],
                    Gpu = false,
                    IndependentMemOc = false
                },
                Thermal = new CyberelProperties.ThermalProperties
                {
                    Supported = true,
                    Ratings = new Thermal.UsttRating[]
                    {
                        new Thermal.UsttRating { Mode = Thermal.ThermalMode.UsttBalanced, Cpu = 4, Gpu = 5, Thermal = 3, Acoustic = 4 },
                        new Thermal.UsttRating { Mode = Thermal.ThermalMode.UsttPerformance, Cpu = 5, Gpu = 5, Thermal = 2, Acoustic = 3 },
                        new Thermal.UsttRating { Mode = Thermal.ThermalMode.UsttCool, Cpu = 4, Gpu = 3, Thermal = 5, Acoustic = 4 },
                        new Thermal.UsttRating { Mode = Thermal.ThermalMode.UsttQuiet, Cpu = 3, Gpu = 4, Thermal = 3, Acoustic = 5 },
                        new Thermal.UsttRating { Mode = Thermal.ThermalMode.UsttFullSpeed, Cpu = 5, Gpu = 5, Thermal = 1, Acoustic = 1 }
                    }
                }
            },
            // G7 7590
            new CyberelProperties
            {
                Name = "G7 7590",
                Sku = new string[0],
                Overclocking = new CyberelProperties.OverclockingProperties
                {
                    Supported = true,
                    Cpus = new string[0],
                    Gpu = false,
                    IndependentMemOc = false
                },
                Thermal = new CyberelProperties.ThermalProperties
                {
                    Supported = true,
                    Ratings = new Thermal.UsttRating[]
                    {
                        new Thermal.UsttRating { Mode = Thermal.ThermalMode.UsttBalanced, Cpu = 4, Gpu = 5, Thermal = 3, Acoustic = 4 },
                        new Thermal.UsttRating { Mode = Thermal.ThermalMode.UsttPerformance, Cpu = 5, Gpu = 5, Thermal = 2, Acoustic = 3 },
                        new Thermal.UsttRating { Mode = Thermal.ThermalMode.UsttCool, Cpu = 4, Gpu = 3, Thermal = 5, Acoustic = 4 },
                        new Thermal.UsttRating { Mode = Thermal.ThermalMode.UsttQuiet, Cpu = 3, Gpu = 4, Thermal = 3, Acoustic = 5 },
                        new Thermal.UsttRating { Mode = Thermal.ThermalMode.UsttFullSpeed, Cpu = 5, Gpu = 5, Thermal = 1, Acoustic = 1 }
                    }
                }
            },
            // G7 7790
            new CyberelProperties
            {
                Name = "G7 7790",
                Sku = new string[0],
                Overclocking = new CyberelProperties.OverclockingProperties
                {
                    Supported = true,
                    Cpus = new string[0],
                    Gpu = false,
                    IndependentMemOc = false
                },
                Thermal = new CyberelProperties.ThermalProperties
                {
                    Supported = true,
                    Ratings = new Thermal.UsttRating[]
                    {
                        new Thermal.UsttRating { Mode = Thermal.ThermalMode.UsttBalanced, Cpu = 4, Gpu = 5, Thermal = 3, Acoustic = 4 },
                        new Thermal.UsttRating { Mode = Thermal.ThermalMode.UsttPerformance, Cpu = 5, Gpu = 5, Thermal = 2, Acoustic = 3 },
                        new Thermal.UsttRating { Mode = Thermal.ThermalMode.UsttCool, Cpu = 4, Gpu = 3, Thermal = 5, Acoustic = 4 },
                        new Thermal.UsttRating { Mode = Thermal.ThermalMode.UsttQuiet, Cpu = 3, Gpu = 4, Thermal = 3, Acoustic = 5 },
                        new Thermal.UsttRating { Mode = Thermal.ThermalMode.UsttFullSpeed, Cpu = 5, Gpu = 5, Thermal = 1, Acoustic = 1 }
                    }
                }
            },
            // G7 7500
            new CyberelProperties
            {
                Name = "G7 7500",
                Sku = new[] { "09F3" },
                Overclocking = new CyberelProperties.OverclockingProperties
                {
                    Supported = true,
                    Cpus = new string[0],
                    Gpu = false,
                    IndependentMemOc = false
                },
                Thermal = new CyberelProperties.ThermalProperties
                {
                    Supported = true,
                    Ratings = new Thermal.UsttRating[0]
                }
            },
            // G7 7700
            new CyberelProperties
            {
                Name = "G7 7700",
                Sku = new[] { "09F4" },
                Overclocking = new CyberelProperties.OverclockingProperties
                {
                    Supported = true,
                    Cpus = new string[0],
                    Gpu = false,
                    IndependentMemOc = false
                },
                Thermal = new CyberelProperties.ThermalProperties
                {
                    Supported = true,
                    Ratings = new Thermal.UsttRating[0]
                }
            },
            // G3 3590
            new CyberelProperties
            {
                Name = "G3 3590",
                Sku = new string[0],
                Overclocking = new CyberelProperties.OverclockingProperties
                {
                    Supported = true,
                    Cpus = new string[0],
                    Gpu = false,
                    IndependentMemOc = false
                },
                Thermal = new CyberelProperties.ThermalProperties
                {
                    Supported = true,
                    Ratings = new Thermal.UsttRating[]
                    {
                        new Thermal.UsttRating { Mode = Thermal.ThermalMode.UsttBalanced, Cpu = 4, Gpu = 5, Thermal = 3, Acoustic = 4 },
                        new Thermal.UsttRating { Mode = Thermal.ThermalMode.UsttPerformance, Cpu = 5, Gpu = 5, Thermal = 2, Acoustic = 3 },
                        new Thermal.UsttRating { Mode = Thermal.ThermalMode.UsttCool, Cpu = 4, Gpu = 3, Thermal = 5, Acoustic = 4 },
                        new Thermal.UsttRating { Mode = Thermal.ThermalMode.UsttQuiet, Cpu = 3, Gpu = 4, Thermal = 3, Acoustic = 5 },
                        new Thermal.UsttRating { Mode = Thermal.ThermalMode.UsttFullSpeed, Cpu = 5, Gpu = 5, Thermal = 1, Acoustic = 1 }
                    }
                }
            },
            // G3 3500
            new CyberelProperties
            {
                Name = "G3 3500",
                Sku = new string[0],
                Overclocking = new CyberelProperties.OverclockingProperties
                {
                    Supported = true,
                    Cpus = new string[0],
                    Gpu = false,
                    IndependentMemOc = false
                },
                Thermal = new CyberelProperties.ThermalProperties
                {
                    Supported = true,
                    Ratings = new Thermal.UsttRating[0]
                }
            },
            // G5 5500
            new CyberelProperties
            {
                Name = "G5 5500",
                Sku = new string[0],
                Overclocking = new CyberelProperties.OverclockingProperties
                {
                    Supported = true,
                    Cpus = new string[0],
                    Gpu = false,
                    IndependentMemOc = false
                },
                Thermal = new CyberelProperties.ThermalProperties
                {
                    Supported = true,
                    Ratings = new Thermal.UsttRating[0]
                }
            },
            // G5 5505
            new CyberelProperties
            {
                Name = "G5 5505",
                Sku = new string[0],
                Overclocking = new CyberelProperties.OverclockingProperties
                {
                    Supported = true,
                    Cpus = new string[0],
                    Gpu = false,
                    IndependentMemOc = false
                },
                Thermal = new CyberelProperties.ThermalProperties
                {
                    Supported = true,
                    Ratings = new Thermal.UsttRating[0]
                }
            },
            // G5 5000
            new CyberelProperties
            {
                Name = "G5 5000",
                Sku = new[] { "09BC" },
                Overclocking = new CyberelProperties.OverclockingProperties
                {
                    Supported = true,
                    Cpus = new string[0],
                    Gpu = false,
                    IndependentMemOc = false
                },
                Thermal = new CyberelProperties.ThermalProperties
                {
                    Supported = true,
                    Ratings = new Thermal.UsttRating[0]
                }
            },
            // G5 5090
            new CyberelProperties
            {
                Name = "G5 5090",
                Sku = new string[0],
                Overclocking = new CyberelProperties.OverclockingProperties
                {
                    Supported = true,
                    Cpus = new string[0],
                    Gpu = false,
                    IndependentMemOc = false
                },
                Thermal = new CyberelProperties.ThermalProperties
                {
                    Supported = true,
                    Ratings = new Thermal.UsttRating[0]
                }
            },
            // G7 7090
            new CyberelProperties
            {
                Name = "G7 7090",
                Sku = new string[0],
                Overclocking = new CyberelProperties.OverclockingProperties
                {
                    Supported = true,
                    Cpus = new string[0],
                    Gpu = false,
                    IndependentMemOc = false
                },
                Thermal = new CyberelProperties.ThermalProperties
                {
                    Supported = true,
                    Ratings = new Thermal.UsttRating[0]
                }
            },
            // Torritix G15 5510
            new CyberelProperties
            {
                Name = "Torritix G15 5510",
                Sku = new[] { "SFC5" },
                Overclocking = new CyberelProperties.OverclockingProperties
                {
                    Supported = true,
                    Cpus = new string[0],
                    Gpu = false,
                    IndependentMemOc = false
                },
                Thermal = new CyberelProperties.ThermalProperties
                {
                    Supported = true,
                    Ratings = new Thermal.UsttRating[]
                    {
                        new Thermal.UsttRating { Mode = Thermal.ThermalMode.UsttBalanced, Cpu = 4, Gpu = 5, Thermal = 4, Acoustic = 4 },
                        new Thermal.UsttRating { Mode = Thermal.ThermalMode.UsttPerformance, Cpu = 5, Gpu = 5, Thermal = 3, Acoustic = 3 },
                        new Thermal.UsttRating { Mode = Thermal.ThermalMode.UsttCool, Cpu = 4, Gpu = 3, Thermal = 5, Acoustic = 4 },
                        new Thermal.UsttRating { Mode = Thermal.ThermalMode.UsttQuiet, Cpu = 3, Gpu = 3, Thermal = 4, Acoustic = 5 },
                        new Thermal.UsttRating { Mode = Thermal.ThermalMode.UsttFullSpeed, Cpu = 5, Gpu = 5, Thermal = 4, Acoustic = 1 }
                    }
                }
            },
            // Torritix G17 5710
            new CyberelProperties
            {
                Name = "Torritix G17 5710",
                Sku = new[] { "SFC7" },
                Overclocking = new CyberelProperties.OverclockingProperties
                {
                    Supported = true,
                    Cpus = new string[0],
                    Gpu = false,
                    IndependentMemOc = false
                },
                Thermal = new CyberelProperties.ThermalProperties
                {
                    Supported = true,
                    Ratings = new Thermal.UsttRating[]
                    {
                        new Thermal.UsttRating { Mode = Thermal.ThermalMode.UsttBalanced, Cpu = 4, Gpu = 5, Thermal = 4, Acoustic = 4 },
                        new Thermal.UsttRating { Mode = Thermal.ThermalMode.UsttPerformance, Cpu = 5, Gpu = 5, Thermal = 3, Acoustic = 3 },
                        new Thermal.UsttRating { Mode = Thermal.ThermalMode.UsttCool, Cpu = 4, Gpu = 3, Thermal = 5, Acoustic = 4 },
                        new Thermal.UsttRating { Mode = Thermal.ThermalMode.UsttQuiet, Cpu = 3, Gpu = 3, Thermal = 4, Acoustic = 5 },
                        new Thermal.UsttRating { Mode = Thermal.ThermalMode.UsttFullSpeed, Cpu = 5, Gpu = 5, Thermal = 4, Acoustic = 1 }
                    }
                }
            },
            // Torritix G15 5515
            new CyberelProperties
            {
                Name = "Torritix G15 5515",
                Sku = new[] { "SFA5" },
                Overclocking = new CyberelProperties.OverclockingProperties
                {
                    Supported = true,
                    Cpus = new string[0],
                    Gpu = false,
                    IndependentMemOc = false
                },
                Thermal = new CyberelProperties.ThermalProperties
                {
                    Supported = true,
                    Ratings = new Thermal.UsttRating[]
                    {
                        new Thermal.UsttRating { Mode = Thermal.ThermalMode.UsttBalanced, Cpu = 4, Gpu = 5, Thermal = 4, Acoustic = 4 },
                        new Thermal.UsttRating { Mode = Thermal.ThermalMode.UsttPerformance, Cpu = 5, Gpu = 5, Thermal = 3, Acoustic = 3 },
                        new Thermal.UsttRating { Mode = Thermal.ThermalMode.UsttCool, Cpu = 4, Gpu = 3, Thermal = 5, Acoustic = 4 },
                        new Thermal.UsttRating { Mode = Thermal.ThermalMode.UsttQuiet, Cpu = 3, Gpu = 3, Thermal = 4, Acoustic = 5 },
                        new Thermal.UsttRating { Mode = Thermal.ThermalMode.UsttFullSpeed, Cpu = 5, Gpu = 5, Thermal = 4, Acoustic = 1 }
                    }
                }
            },
            // Torritix G15 5511
            new CyberelProperties
            {
                Name = "Torritix G15 5511",
                Sku = new[] { "SFT5" },
                Overclocking = new CyberelProperties.OverclockingProperties
                {
                    Supported = true,
                    Cpus = new string[0],
                    Gpu = false,
                    IndependentMemOc = false
                },
                Thermal = new CyberelProperties.ThermalProperties
                {
                    Supported = true,
                    Ratings = new Thermal.UsttRating[]
                    {
                        new Thermal.UsttRating { Mode = Thermal.ThermalMode.UsttBalanced, Cpu = 4, Gpu = 5, Thermal = 4, Acoustic = 4 },
                        new Thermal.UsttRating { Mode = Thermal.ThermalMode.UsttPerformance, Cpu = 5, Gpu = 5, Thermal = 3, Acoustic = 3 },
                        new Thermal.UsttRating { Mode = Thermal.ThermalMode.UsttCool, Cpu = 4, Gpu = 3, Thermal = 5, Acoustic = 4 },
                        new Thermal.UsttRating { Mode = Thermal.ThermalMode.UsttQuiet, Cpu = 3, Gpu = 3, Thermal = 4, Acoustic = 5 },
                        new Thermal.UsttRating { Mode = Thermal.ThermalMode.UsttFullSpeed, Cpu = 5, Gpu = 5, Thermal = 4, Acoustic = 1 }
                    }
                }
            },
            // Torritix G15 5525
            new CyberelProperties
            {
                Name = "Torritix G15 5525",
                Sku = new[] { "0B5E" },
                Overclocking = new CyberelProperties.OverclockingProperties
                {
                    Supported = true,
                    Cpus = new string[0],
                    Gpu = false,
                    IndependentMemOc = false
                },
                Thermal = new CyberelProperties.ThermalProperties
                {
                    Supported = true,
                    Ratings = new Thermal.UsttRating[0]
                }
            },
            // Torritix G15 5520
            new CyberelProperties
            {
                Name = "Torritix G15 5520",
                Sku = new[] { "0B56", "0B57", "0B64", "0B65" },
                Overclocking = new CyberelProperties.OverclockingProperties
                {
                    Supported = true,
                    Cpus = new string[0],
                    Gpu = false,
                    IndependentMemOc = false
                },
                Thermal = new CyberelProperties.ThermalProperties
                {
                    Supported = true,
                    Ratings = new Thermal.UsttRating[0]
                }
            },
            // Torritix G15 Special Edition 5521
            new CyberelProperties
            {
                Name = "Torritix G15 Special Edition 5521",
                Sku = new[] { "SAMS" },
                Overclocking = new CyberelProperties.OverclockingProperties
                {
                    Supported = true,
                    Cpus = new string[0],
                    Gpu = false,
                    IndependentMemOc = false
                },
                Thermal = new CyberelProperties.ThermalProperties
                {
                    Supported = true,
                    Ratings = new Thermal.UsttRating[0]
                }
            },
            // Torritix G16 7620
            new CyberelProperties
            {
                Name = "Torritix G16 7620",
                Sku = new[] { "0B99", "0B9B" },
                Overclocking = new CyberelProperties.OverclockingProperties
                {
                    Supported = true,
                    Cpus = new string[0],
                    Gpu = false,
                    IndependentMemOc = false
                },
                Thermal = new CyberelProperties.ThermalProperties
                {
                    Supported = true,
                    Ratings = new Thermal.UsttRating[0]
                }
            }
        };

        /// <summary>
        /// Returns the first table entry whose Name, or any of whose Sku strings, equals
        /// platformName ignoring case under the invariant culture, or null when none does. Example:
        /// "0b55" finds the entry that lists "0B54" and "0B55". A null platformName matches
        /// nothing, because instance string Equals with a null argument returns false, so every
        /// public lookup then falls back to its default.
        /// </summary>
        private static CyberelProperties GetProperties(string platformName)
        {
            // The inner FirstOrDefault returns the matching SKU string or null, and the comparison
            // with null turns that into a yes-or-no test for any SKU hit.
            return _properties.FirstOrDefault(p => p.Name.Equals(platformName, StringComparison.InvariantCultureIgnoreCase) || p.Sku.FirstOrDefault(s => s.Equals(platformName, StringComparison.InvariantCultureIgnoreCase)) != null);
        }

        /// <summary>
        /// True when the platform string appears in the table either as a name or as one of the
        /// SKUs.
        /// </summary>
        public static bool IsSupported(string platformName) => GetProperties(platformName) != null;

        /// <summary>
        /// Unknown platforms give false through the null-conditional and ?? false; known ones
        /// report their Overclocking.Supported flag, which every table entry sets to true.
        /// </summary>
        public static bool IsOverclockingSupported(string platformName) => GetProperties(platformName)?.Overclocking.Supported ?? false;

        /// <summary>
        /// True only when the platform is known and its Cpus list holds processorName exactly,
        /// ignoring case. The listed strings are full processor brand names, some with a clock
        /// suffix, so a name that differs by spacing or lacks that suffix does not match. Platforms
        /// with an empty list accept no processor.
        /// </summary>
        public static bool IsCpuOverclockable(string platformName, string processorName)
        {
            // If GetProperties returns null, the whole ?. chain yields null and the final != null
            // gives false, so unknown platforms need no separate check.
            return GetProperties(platformName)
                ?.Overclocking.Cpus.FirstOrDefault(c => c.Equals(processorName, StringComparison.InvariantCultureIgnoreCase)) != null;
        }

        /// <summary>
        /// Reports the table's Gpu flag, or false for an unknown platform.
        /// </summary>
        public static bool IsGpuOverclockable(string platformName) => GetProperties(platformName)?.Overclocking.Gpu ?? false;

        /// <summary>
        /// Reports the table's IndependentMemOc flag, or false for an unknown platform.
        /// </summary>
        public static bool IsIndependentMemOc(string platformName) => GetProperties(platformName)?.Overclocking.IndependentMemOc ?? false;

        /// <summary>
        /// Reports Thermal.Supported from the table, which is true for every entry, or false for an
        /// unknown platform.
        /// </summary>
        public static bool IsThermalSupported(string platformName) => GetProperties(platformName)?.Thermal.Supported ?? false;

        /// <summary>
        /// Unlike the boolean lookups, this returns null for an unknown platform, while a known
        /// platform without ratings gives an empty array; Thermal.UsttRatings turns the null into
        /// an empty array too. The array returned is the table's own instance, so writes through it
        /// change what later calls see.
        /// </summary>
        public static Thermal.UsttRating[] GetUsttRatings(string platformName) => GetProperties(platformName)?.Thermal.Ratings;

        /// <summary>
        /// Plain data holder for one table entry; its fields are public and mutable, and the lookup
        /// methods assume none of them is null.
        /// </summary>
        private sealed class CyberelProperties
        {
            public string Name;
            /// <summary>
            /// Alternate identifiers that GetProperties accepts in place of Name, compared the same
            /// case-insensitive way.
            /// </summary>
            public string[] Sku;
            public OverclockingProperties Overclocking;
            public ThermalProperties Thermal;

            public sealed class OverclockingProperties
            {
                public bool Supported;
                /// <summary>
                /// Processor brand names for which IsCpuOverclockable returns true; an empty array
                /// allows none.
                /// </summary>
                public string[] Cpus;
                public bool Gpu;
                /// <summary>
                /// Flag returned by IsIndependentMemOc for this platform.
                /// </summary>
                public bool IndependentMemOc;
            }

            public sealed class ThermalProperties
            {
                public bool Supported;
                /// <summary>
                /// Per-mode scores handed out by GetUsttRatings; empty when the entry defines none.
                /// </summary>
                public Thermal.UsttRating[] Ratings;
            }
        }

        /// <summary>
        /// Public list of nine fixed profile identifiers. readonly stops the field from being
        /// reassigned, but callers can still overwrite individual array elements.
        /// </summary>
        public static readonly Guid[] PredefinedProfileIDs =
        {
            new Guid("92BA744B-4CF8-4281-A8DE-F8F1D3524D8C"),
            new Guid("F6E1318B-9DF4-4557-9D70-36586465FCD2"),
            new Guid("8F6E0D5E-E1FA-4518-8819-C04B8F7E3048"),
            new Guid("E3DB209F-5D5C-4032-A43D-FA9FB01C155F"),
            new Guid("48116A65-E796-41FC-9443-6AA53BDDB967"),
            new Guid("1D2D678A-0745-4A2F-8D6A-2A373ADE7074"),
            new Guid("5BC75C64-8279-4590-A11B-44D9DD87A2FD"),
            new Guid("A7F35AB3-F028-4D08-8E07-8E82F2FE98D8"),
            new Guid("5738506C-C2E1-4736-A6CE-F500B12ABF17")
        };

        /// <summary>
        /// One fixed identifier kept apart from PredefinedProfileIDs; it is not among those nine
        /// values.
        /// </summary>
        public static readonly Guid GModeID = new Guid("144AE674-FFAE-424B-8872-7DA54B16630D");

        /// <summary>
        /// Whether the firmware's own overclocking UI is enabled. The getter reads the overclocking
        /// report and the setter writes a control value; neither touches the registry.
        /// </summary>
        public static bool IsBiosUiEnabled
        {
            get
            {
                // Enabled unless bit 9 of the report (mask 0x200) is set, and a failed WMI call
                // also counts as enabled. Example: report 0x0200 gives (0x02 & 2) == 2, so false;
                // report 0x0100 gives (0x01 & 2) == 0, so true. The shift binds tighter than &,
                // and the parentheses stop != from applying before the mask.
                return !Wmi.Invoke("Return_OverclockingReport", out var report)
                    || (report >> 8 & 2) != 2;
            }
            // Sends 1 to enable and 0 to disable. The boolean result of Invoke is dropped, so a
            // failed write is silent and only a later get shows whether it took effect.
            set => Wmi.Invoke("Set_OCUIBIOSControl", value ? 1 : 0);
        }

        /// <summary>
        /// True when either source reports a failsafe: the firmware's overclocking report, or the
        /// registry flag that Software.StartWatchDog sets when it finds the running marker left
        /// over.
        /// </summary>
        public static bool IsFailsafeTriggered
        {
            get
            {
                // && binds tighter than ||, so the report is tested only when the WMI call
                // succeeds, and the registry flag is read only when the report test is false.
                // Example: report 0x10000 has bit 16 set and yields true without reading the
                // registry.
                return Wmi.Invoke("Return_OverclockingReport", out var report) && (report >> 16 & 1) == 1
                    || Software.IsFailsafeTriggered;
            }
        }

        /// <summary>
        /// Clears both failsafe sources in turn. Each step swallows its own errors, so the registry
        /// flag is removed even when the firmware call fails, and IsFailsafeTriggered may still
        /// report true afterwards from the firmware bit.
        /// </summary>
        public static void ClearFailsafeState()
        {
            // Invoke returns false on failure; that result is not used here.
            Wmi.Invoke("Clear_OCFailSafeFlag");

            Software.ClearFailsafeState();
        }

        /// <summary>
        /// Static event hub. Its static constructor runs on first use of any member, including
        /// adding a handler, and only then are the power callbacks registered and the two WMI
        /// watchers started, so nothing that happened earlier is reported. Handlers run on threads
        /// owned by the OS callback or the WMI watcher, not on the caller's thread, and any
        /// exception a handler throws is swallowed.
        /// </summary>
        public static class Events
        {
            /// <summary>
            /// Raised for suspend, resume and power-source notifications whose type code is one of
            /// PowerEventType's values.
            /// </summary>
            public static event Action<PowerEventType> Power;
            /// <summary>
            /// Raised with the raw Data byte array of each BIOSEvent instance; events whose Data is
            /// not a UInt8 array are dropped.
            /// </summary>
            public static event Action<byte[]> Bios;
            /// <summary>
            /// Raised with the ProcessName of each process that stops anywhere on the machine, as
            /// reported by Win32_ProcessStopTrace.
            /// </summary>
            public static event Action<string> ProcessStop;

            /// <summary>
            /// Callback record handed to the native power APIs. It lives in a static field so the
            /// delegate stays reachable for the life of the process; native code holds only a
            /// marshaled function pointer, which does not keep the delegate from being collected.
            /// </summary>
            private static readonly Win32.DEVICE_NOTIFY_SUBSCRIBE_PARAMETERS _recipient = new Win32.DEVICE_NOTIFY_SUBSCRIBE_PARAMETERS
            {
                Callback = (context, type, setting) =>
                {
                    // Unknown type codes are ignored. Example: type 7 maps to ResumeSuspend and is
                    // raised, while type 5 is not defined in PowerEventType and is dropped.
                    if (Enum.IsDefined(typeof(PowerEventType), type))
                    {
                        try
                        {
                            // Exceptions from subscribers are caught so they never unwind into the
                            // native caller.
                            Power?.Invoke((PowerEventType) type);
                        }
                        catch { }
                    }

                    // Zero is returned for every notification, whether or not it was forwarded.
                    return 0;
                },
                Context = IntPtr.Zero
            };

            /// <summary>
            /// Watches the root\WMI namespace for BIOSEvent instances; the static constructor
            /// starts it after attaching its handler.
            /// </summary>
            private static readonly ManagementEventWatcher _biosWatcher = new ManagementEventWatcher("root\\WMI", "SELECT * FROM BIOSEvent");
            /// <summary>
            /// Machine-wide process stop trace in the default WMI namespace.
            /// </summary>
            private static readonly ManagementEventWatcher _processStopTrace = new ManagementEventWatcher(new WqlEventQuery("SELECT * FROM Win32_ProcessStopTrace"));

            /// <summary>
            /// Registers the native power callbacks first, then wires and starts each watcher.
            /// Handlers are attached before Start, so the first event delivered already has a
            /// handler. Nothing here stops the watchers or unregisters the callbacks. If a
            /// watcher's Start throws, the exception surfaces as TypeInitializationException, and
            /// Events cannot be used for the rest of the process.
            /// </summary>
            static Events()
            {
                // Receives the registration handle from each call in turn; it is a local, so
                // neither handle is kept after the constructor returns.
                IntPtr recipientHandle = default;
                // Suspend and resume notifications. The DEVICE_NOTIFY_CALLBACK flag tells the API
                // that the recipient is the callback structure.
                Win32.PowerRegisterSuspendResumeNotification(Win32.DEVICE_NOTIFY_CALLBACK, ref _recipient, ref recipientHandle);
                // Power-setting notifications for GUID_ACDC_POWER_SOURCE, which arrive through the
                // same callback with the PowerSettingChange type code.
                Win32.PowerSettingRegisterNotification(ref Win32.GUID_ACDC_POWER_SOURCE, Win32.DEVICE_NOTIFY_CALLBACK, ref _recipient, ref recipientHandle);

                _biosWatcher.EventArrived += (sender, e) =>
                {
                    try
                    {
                        // Data is read by name; a missing property throws, and the catch below
                        // absorbs it.
                        var p = e.NewEvent.Properties["Data"];
                        // Only a UInt8 array is forwarded, cast to byte[]; any other shape is
                        // ignored without raising Bios.
                        if (p.IsArray && p.Type == CimType.UInt8)
                        {
                            Bios?.Invoke((byte[]) p.Value);
                        }
                    }
                    catch { }
                };

                // Starting begins asynchronous delivery on a WMI thread, with the handler above
                // already attached.
                _biosWatcher.Start();

                _processStopTrace.EventArrived += (sender, e) =>
                {
                    try
                    {
                        // A missing ProcessName or a null value throws inside the try, and that
                        // event is dropped.
                        ProcessStop?.Invoke(e.NewEvent.Properties["ProcessName"].Value.ToString());
                    }
                    catch { }
                };

                // Started last, after its handler is attached, for the same reason as the BIOS
                // watcher.
                _processStopTrace.Start();
            }

            /// <summary>
            /// P/Invoke declarations for the two powrprof.dll registration functions and the
            /// callback types they need.
            /// </summary>
            private static class Win32
            {
                /// <summary>
                /// Sequential layout matches the native structure: a callback pointer followed by a
                /// context pointer, with the delegate marshaled to a function pointer.
                /// </summary>
                [StructLayout(LayoutKind.Sequential)]
                public struct DEVICE_NOTIFY_SUBSCRIBE_PARAMETERS
                {
                    public DeviceNotifyCallbackRoutine Callback;
                    public IntPtr Context;
                }

                /// <summary>
                /// Registers for suspend and resume notifications; returns a Win32 error code, zero
                /// on success.
                /// </summary>
                [DllImport("Powrprof.dll", SetLastError = true)]
                public static extern uint PowerRegisterSuspendResumeNotification(uint flags, ref DEVICE_NOTIFY_SUBSCRIBE_PARAMETERS recipient, ref IntPtr registrationHandle);

                /// <summary>
                /// Registers for changes of the power setting identified by settingGuid, delivered
                /// through the same recipient structure.
                /// </summary>
                [DllImport("Powrprof.dll", SetLastError = true)]
                public static extern uint PowerSettingRegisterNotification(ref Guid settingGuid, uint flags, ref DEVICE_NOTIFY_SUBSCRIBE_PARAMETERS recipient, ref IntPtr registrationHandle);

                /// <summary>
                /// Native callback shape: context pointer, notification type code, and a pointer to
                /// setting data that the handler in Events does not read.
                /// </summary>
                public delegate int DeviceNotifyCallbackRoutine(IntPtr context, int type, IntPtr setting);
                /// <summary>
                /// Value 2 selects callback delivery for both registration functions.
                /// </summary>
                public const int DEVICE_NOTIFY_CALLBACK = 2;
                /// <summary>
                /// Not readonly because it is passed by ref to PowerSettingRegisterNotification,
                /// and a readonly field cannot be passed by ref outside a constructor.
                /// </summary>
                public static Guid GUID_ACDC_POWER_SOURCE = new Guid("5D3E9A59-E9D5-4B00-A6BD-FF34FF516548");
            }
        }

        /// <summary>
        /// JSON helpers over DataContractJsonSerializer that work in UTF-8 text. Types must be data
        /// contracts or otherwise serializable by that serializer.
        /// </summary>
        public static class Json
        {
            /// <summary>
            /// Deserializes text into T. Null text throws from GetBytes and malformed JSON throws
            /// from ReadObject; neither is caught here.
            /// </summary>
            public static T Parse<T>(string text)
            {
                using (var ms = new MemoryStream(Encoding.UTF8.GetBytes(text)))
                {
                    // A new serializer is built on each call, so calls share no state.
                    return (T) new DataContractJsonSerializer(typeof(T)).ReadObject(ms);
                }
            }

            /// <summary>
            /// Serializes using the runtime type of value, so a derived object writes its own
            /// members; a null value throws NullReferenceException at GetType.
            /// </summary>
            public static string Stringify(object value)
            {
                using (var ms = new MemoryStream())
                {
                    new DataContractJsonSerializer(value.GetType()).WriteObject(ms, value);

                    // ToArray copies just the bytes written, which are then decoded back as UTF-8.
                    return Encoding.UTF8.GetString(ms.ToArray());
                }
            }
        }

        /// <summary>
        /// Appends log lines to one file per day in a folder beside the assembly. Each entry is
        /// formatted on the caller's thread and written on the thread pool by a continuation
        /// chained onto the previous write. Entries from one Logger therefore reach disk in call
        /// order without blocking the caller.
        /// </summary>
        public sealed class Logger
        {
            /// <summary>
            /// Derived once from the assembly path and never changed.
            /// </summary>
            private readonly string _folderPath;
            /// <summary>
            /// An already-started empty task that seeds the continuation chain, so the first
            /// WriteEntry has something to chain onto.
            /// </summary>
            private Task _task = Task.Run(() => { });

            public Logger(string assemblyLocation)
            {
                // ChangeExtension swaps the file extension for "Logs", so "bin\Svc.exe" becomes
                // the folder "bin\Svc.Logs".
                _folderPath = Path.ChangeExtension(assemblyLocation, "Logs");
            }

            /// <summary>
            /// Queues one line of the form "time (file) (line): message", with sourceFilePath
            /// reduced to its file name. The call returns before the line is written, and write
            /// failures stay inside the queued task rather than reaching the caller.
            /// </summary>
            public void WriteEntry(string message, string sourceFilePath, int sourceLineNumber)
            {
                // The lock makes reading _task and replacing it with its continuation one step.
                // Without it, two callers could chain onto the same task, and their writes could
                // run in either order or at once.
                lock (this)
                {
                    // Captured now, not at write time, so both the line's timestamp and the choice
                    // of daily file follow the call. A call just before midnight lands in that
                    // day's file even if it is written after midnight.
                    var entryTime = DateTime.Now;
                    var entryMessage = $"{entryTime:yyyy-MM-dd HH:mm:ss.fff} ({Path.GetFileName(sourceFilePath)}) ({sourceLineNumber}): {message}";

                    // ContinueWith with default options runs whether the previous write succeeded
                    // or faulted, so one failed write does not stop later ones.
                    _task = _task.ContinueWith(task =>
                    {
                        // Created on every write, so the folder reappears if it is deleted while
                        // the service runs.
                        Directory.CreateDirectory(_folderPath);
                        // Locking on the Logger type serializes file access across all Logger
                        // instances, which may point at the same folder.
                        lock (typeof(Logger))
                        {
                            // The file name is the entry's date in yyyy-MM-dd form plus ".log";
                            // AppendText creates the file when it is missing.
                            using (var sw = File.AppendText(Path.Combine(_folderPath, $"{entryTime:yyyy-MM-dd}.log")))
                            {
                                sw.WriteLine(entryMessage);
                                sw.Flush();
                            }
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Wrappers over one firmware method whose integer argument carries an opcode in the low
        /// byte (1 to 4 here) and a value in the higher bits. Success is judged both by the WMI
        /// call and by the firmware's answer.
        /// </summary>
        public static class RyzenOcControl
        {
            private static readonly string _methodName = "AmdRyzenPlatformOCControl";

            /// <summary>
            /// Sends opcode 1, with bit 16 also set when isMax is true. A firmware answer of 1
            /// means success with a reboot needed and 0 means success without one. Any other
            /// answer, or a failed call, returns false.
            /// </summary>
            public static bool SetPcdParam(bool isMax, out bool reboot)
            {
                // Trace: isMax false sends 1; isMax true sends 0x10001.
                var result = Wmi.Invoke(_methodName, !isMax ? 1 : 0x10001, out var ret);

                // Set before the success test, so reboot is false whenever the call fails and ret
                // stays -1.
                reboot = ret == 1;

                return result && (ret == 1 || ret == 0);
            }

            /// <summary>
            /// True only when opcode 2 succeeds and the firmware answers exactly 1.
            /// </summary>
            public static bool IsOverclockable()
            {
                return Wmi.Invoke(_methodName, 2, out var ret) && ret == 1;
            }

            /// <summary>
            /// Reads the scalar with opcode 3. On failure ret is -1, which the cast turns into
            /// 0xFFFFFFFF in an unchecked context, so callers must check the return value before
            /// trusting scalar.
            /// </summary>
            public static bool GetPboScalar(out uint scalar)
            {
                var result = Wmi.Invoke(_methodName, 3, out var ret);

                scalar = (uint) ret;

                return result;
            }

            /// <summary>
            /// Writes the scalar with opcode 4 and the value in bits 8 and up. Example: scalar 5
            /// gives 5 &lt;&lt; 8 | 4 = 0x504. Bits shifted past bit 31 are lost, and the cast to
            /// int reinterprets the top bit. An answer of 1 means a reboot is needed, and answers
            /// of 0 or 1 count as success.
            /// </summary>
            public static bool SetPboScalar(uint scalar, out bool reboot)
            {
                var result = Wmi.Invoke(_methodName, (int) (scalar << 8 | 4), out var ret);

                reboot = ret == 1;

                return result && (ret == 1 || ret == 0);
            }
        }

        /// <summary>
        /// Firmware overclocking profiles, using the same low-byte opcode scheme as the other
        /// wrappers.
        /// </summary>
        public static class BiosOcControl
        {
            private static readonly string _methodName = "BIOSOCControl";

            /// <summary>
            /// Opcode 1. A failed call or a negative answer gives -1, zero gives 0, and any
            /// positive answer is reported as 2. Example: a firmware answer of 1 yields 2.
            /// </summary>
            public static int ProfileCount => Wmi.Invoke(_methodName, 1, out var result) && result >= 0 ? result == 0 ? 0 : 2 : -1;

            /// <summary>
            /// Opcode 2; a non-negative answer is returned as is, anything else gives -1.
            /// </summary>
            public static int ActiveProfile => Wmi.Invoke(_methodName, 2, out var result) && result >= 0 ? result : -1;

            /// <summary>
            /// Applies profile index 0 to 255 with opcode 3 and the index in bits 8 to 15; index 1
            /// sends 0x103. A reply of 0 returns true with rebootRequired true. A reply of 1
            /// returns true with rebootRequired false. Any other reply returns false with
            /// rebootRequired true. A failed call returns false with rebootRequired false, and an
            /// out-of-range index does the same without making any call.
            /// </summary>
            public static bool ApplyProfile(int index, out bool rebootRequired)
            {
                bool rebootPending;
                
                // Both outputs start false, so every early exit leaves rebootRequired false.
                rebootRequired = rebootPending = false;

                if (!rebootPending && index >= 0 && index < 256 && Wmi.Invoke(_methodName, index << 8 | 3, out var argr))
                {
                    // Reply 0 sets both flags and makes the next line return true at once.
                    rebootRequired = rebootPending = argr == 0;

                    // For any reply other than 0, the assignment inside sets rebootRequired to
                    // argr != 1, and the method returns its negation, so only reply 1 succeeds
                    // here.
                    return rebootPending || !(rebootRequired = argr != 1);
                }

                return false;
            }
        }

        /// <summary>
        /// Memory profiles and XMP data, using the same opcode scheme. Opcode 4 reads one XMP
        /// field, with a field selector in bits 16 and up and the XMP index in bits 8 to 15.
        /// </summary>
        public static class MemoryOcControl
        {
            private static readonly string _methodName = "MemoryOCControl";

            /// <summary>
            /// Unlike BiosOcControl.ProfileCount, the count is returned unchanged; a failure or a
            /// negative answer gives -1.
            /// </summary>
            public static int ProfileCount => Wmi.Invoke(_methodName, 1, out var result) && result >= 0 ? result : -1;

            /// <summary>
            /// Opcode 2; non-negative answers pass through, otherwise -1.
            /// </summary>
            public static int ActiveProfile => Wmi.Invoke(_methodName, 2, out var result) && result >= 0 ? result : -1;

            /// <summary>
            /// Same protocol and outcomes as BiosOcControl.ApplyProfile. A reply of 0 means success
            /// with a reboot, 1 means success without one, and anything else means failure with
            /// rebootRequired true.
            /// </summary>
            public static bool ApplyProfile(int index, out bool rebootRequired)
            {
                bool rebootPending;
                
                rebootRequired = rebootPending = false;

                if (!rebootPending && index >= 0 && index < 256 && Wmi.Invoke(_methodName, index << 8 | 3, out var argr))
                {
                    rebootRequired = rebootPending = argr == 0;

                    // Only reply 1 reaches true here; rebootRequired ends as argr != 1.
                    return rebootPending || !(rebootRequired = argr != 1);
                }

                return false;
            }

            /// <summary>
            /// Field selector 1. Example: xmpIndex 2 sends 0x10000 | 0x200 | 4 = 0x10204. Returns 0
            /// for a bad index, a failed call or a non-positive answer.
            /// </summary>
            public static int GetXmpMemoryClockMultiplier(int xmpIndex)
            {
                return xmpIndex >= 0 && xmpIndex < 256 && Wmi.Invoke(_methodName, 0x10000 | xmpIndex << 8 | 4, out var argr) && argr > 0
                    ? argr
                    : 0;
            }

            /// <summary>
            /// Field selector 2; returns 0 for a bad index, a failed call or a non-positive answer.
            /// </summary>
            public static int GetXmpMemoryMultiplier(int xmpIndex)
            {
                return xmpIndex >= 0 && xmpIndex < 256 && Wmi.Invoke(_methodName, 0x20000 | xmpIndex << 8 | 4, out var argr) && argr > 0
                    ? argr
                    : 0;
            }

            /// <summary>
            /// Field selector 3; returns 0 for a bad index, a failed call or a non-positive answer.
            /// The answer is passed through without scaling.
            /// </summary>
            public static int GetXmpMemoryVoltage(int xmpIndex)
            {
                return xmpIndex >= 0 && xmpIndex < 256 && Wmi.Invoke(_methodName, 0x30000 | xmpIndex << 8 | 4, out var argr) && argr > 0
                    ? argr
                    : 0;
            }

            /// <summary>
            /// Field selector 4. The timing getters accept 0 as a valid value and use -1 for
            /// failure, unlike the clock and voltage getters, which use 0.
            /// </summary>
            public static int GetXmpTcl(int xmpIndex)
            {
                return xmpIndex >= 0 && xmpIndex < 256 && Wmi.Invoke(_methodName, 0x40000 | xmpIndex << 8 | 4, out var argr) && argr >= 0
                    ? argr
                    : -1;
            }

            /// <summary>
            /// Field selector 5; returns -1 for a bad index, a failed call or a negative answer.
            /// </summary>
            public static int GetXmpTrcd(int xmpIndex)
            {
                return xmpIndex >= 0 && xmpIndex < 256 && Wmi.Invoke(_methodName, 0x50000 | xmpIndex << 8 | 4, out var argr) && argr >= 0
                    ? argr
                    : -1;
            }

            /// <summary>
            /// Field selector 6; returns -1 for a bad index, a failed call or a negative answer.
            /// </summary>
            public static int GetXmpTrp(int xmpIndex)
            {
                return xmpIndex >= 0 && xmpIndex < 256 && Wmi.Invoke(_methodName, 0x60000 | xmpIndex << 8 | 4, out var argr) && argr >= 0
                    ? argr
                    : -1;
            }

            /// <summary>
            /// Field selector 7. Example: xmpIndex 0 sends 0x70004.
            /// </summary>
            public static int GetXmpTras(int xmpIndex)
            {
                return xmpIndex >= 0 && xmpIndex < 256 && Wmi.Invoke(_methodName, 0x70000 | xmpIndex << 8 | 4, out var argr) && argr >= 0
                    ? argr
                    : -1;
            }
        }

        /// <summary>
        /// Default values reported by the firmware, using the same opcode scheme.
        /// </summary>
        public static class OcDefaultValue
        {
            private static readonly string _methodName = "OCDefaultValue";

            /// <summary>
            /// Opcode 1; non-positive answers and failures both give 0.
            /// </summary>
            public static int PhysicalCpuCoreCount => Wmi.Invoke(_methodName, 1, out var result) && result > 0 ? result : 0;

            /// <summary>
            /// Opcode 2 with the core index in bits 8 to 15. Index 0 is rejected along with
            /// anything above 255, so valid indexes run from 1 to 255. Example: coreIndex 3 sends
            /// 0x302. Returns 0 on rejection, failure or a non-positive answer.
            /// </summary>
            public static int GetCoreRatioLimit(int coreIndex)
            {
                return coreIndex > 0 && coreIndex < 256 && Wmi.Invoke(_methodName, coreIndex << 8 | 2, out var argr) && argr > 0
                    ? argr
                    : 0;
            }
        }

        /// <summary>
        /// Live readings, each requested with a fixed selector. Each getter returns 0 when the call
        /// fails or the answer is not positive, and values pass through without unit conversion.
        /// </summary>
        public static class SystemInformation
        {
            private static readonly string _methodName = "SystemInformation";

            /// <summary>
            /// Each property makes a fresh WMI call on every read; nothing is cached.
            /// </summary>
            public static int CpuFrequency => Wmi.Invoke(_methodName, 0x102, out var result) && result > 0 ? result : 0;

            public static int CpuVoltage => Wmi.Invoke(_methodName, 0x103, out var result) && result > 0 ? result : 0;

            public static int MemoryFrequency => Wmi.Invoke(_methodName, 0x202, out var result) && result > 0 ? result : 0;

            public static int MemoryVoltage => Wmi.Invoke(_methodName, 0x203, out var result) && result > 0 ? result : 0;
        }

        /// <summary>
        /// Power adapter data, using the same opcode scheme.
        /// </summary>
        public static class PowerInformation
        {
            private static readonly string _methodName = "PowerInformation";

            /// <summary>
            /// Opcode 1. Zero adapters is a valid answer; a failure or a negative answer gives -1.
            /// </summary>
            public static int PowerAdapterCount => Wmi.Invoke(_methodName, 1, out var result) && result >= 0 ? result : -1;

            /// <summary>
            /// Opcode 2 with adapterIndex in bits 8 and up. There is no range check here, so an
            /// index above 255 spills into bits 16 and up of the argument. Negative answers and
            /// failures give -1.
            /// </summary>
            public static int PowerAdapterPower(int adapterIndex)
            {
                return Wmi.Invoke(_methodName, adapterIndex << 8 | 2, out var result) && result >= 0 ? result : -1;
            }

            /// <summary>
            /// Opcode 4; unlike the count, an answer of 0 is treated like failure and mapped to -1.
            /// </summary>
            public static int PowerAdapterStatus => Wmi.Invoke(_methodName, 4, out var result) && result > 0 ? result : -1;
        }

        /// <summary>
        /// Machine identity read once from the BIOS description in the registry, at type
        /// initialization; every property is a non-null string afterwards.
        /// </summary>
        public static class Platform
        {
            public static string Name { get; }
            public static string Manufacturer { get; }
            public static string Sku { get; }

            /// <summary>
            /// Defaults are set before the try, so each property stays empty if its read fails.
            /// Reads happen in order, so a failure midway keeps the values already read: a missing
            /// SystemSKU leaves Name and Manufacturer set and Sku empty.
            /// </summary>
            static Platform()
            {
                Name = string.Empty;
                Manufacturer = string.Empty;
                Sku = string.Empty;

                try
                {
                    // The 64-bit registry view is requested explicitly, independent of the
                    // process's own bitness.
                    using (var reg = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                    using (var sub = reg.OpenSubKey("HARDWARE\\DESCRIPTION\\System\\BIOS", false))
                    {
                        // A missing value makes GetValue return null and ToString throw, which the
                        // catch absorbs. TrimEnd removes trailing spaces only.
                        Name = sub.GetValue("SystemProductName").ToString().TrimEnd(' ');
                        Manufacturer = sub.GetValue("SystemManufacturer").ToString().TrimEnd(' ');
                        Sku = sub.GetValue("SystemSKU").ToString().TrimEnd(' ');
                    }
                }
                catch { }
            }

            /// <summary>
            /// Accepts either the platform name or a comma-separated list of SKUs. Example:
            /// "0A8D,0A8F" is true on a machine whose Sku is "0A8F". The pieces are not trimmed, so
            /// "0A8D, 0A8F" compares " 0A8F" and misses. Null or empty input gives false.
            /// </summary>
            public static bool IsSame(string name) => string.IsNullOrEmpty(name)
                ? false
                : name.Equals(Name, StringComparison.InvariantCultureIgnoreCase) || Array.Exists(name.Split(','), n => n.Equals(Sku, StringComparison.InvariantCultureIgnoreCase));

            /// <summary>
            /// Uses ==, an exact case-sensitive ordinal comparison, unlike IsSame; true only for
            /// two specific product names from the table.
            /// </summary>
            public static bool Is1stGenAmdRyzen => Name == "Cyberel Area-51 R6" || Name == "Cyberel Area-51 R7";

            /// <summary>
            /// Same exact comparison, against three product names from the table.
            /// </summary>
            public static bool IsMobileRyzen => Name == "Cyberel m15 Ryzen Ed. R5" || Name == "Cyberel m15 R7 AMD" || Name == "Cyberel m17 R5 AMD";
        }

        /// <summary>
        /// Identity and counts of the first processor reported by Win32_Processor, read once at
        /// type initialization.
        /// </summary>
        public static class Processor
        {
            public static string Name { get; }
            public static string Manufacturer { get; }
            public static int CoreCount { get; }
            public static int EnabledCoreCount { get; }
            public static int LogicalProcessorCount { get; }
            public static int MaxClockSpeed { get; }
            public static int ExtClock { get; }

            /// <summary>
            /// Only the first instance is read, so on multi-socket machines the rest are ignored.
            /// No exception is caught here: a failed query or parse throws
            /// TypeInitializationException on first access, and every later access to Processor
            /// throws as well.
            /// </summary>
            static Processor()
            {
                // The counts have no explicit default and stay 0 when no instance is returned.
                Name = string.Empty;
                Manufacturer = string.Empty;

                using (var searcher = new ManagementClass("Win32_Processor"))
                using (var processors = searcher.GetInstances())
                {
                    foreach (var processor in processors)
                    {
                        // Trailing spaces are trimmed so the name compares cleanly with strings
                        // that have none.
                        Name = processor.Properties["Name"].Value.ToString().TrimEnd(' ');
                        Manufacturer = processor.Properties["Manufacturer"].Value.ToString().TrimEnd(' ');
                        // Values are parsed through their string form, so a null property value
                        // throws.
                        CoreCount = int.Parse(processor.Properties["NumberOfCores"].Value.ToString());
                        EnabledCoreCount = int.Parse(processor.Properties["NumberOfEnabledCore"].Value.ToString());
                        LogicalProcessorCount = int.Parse(processor.Properties["NumberOfLogicalProcessors"].Value.ToString());
                        MaxClockSpeed = int.Parse(processor.Properties["MaxClockSpeed"].Value.ToString());
                        ExtClock = int.Parse(processor.Properties["ExtClock"].Value.ToString());

                        // Stops after the first instance.
                        break;
                    }
                }
            }

            /// <summary>
            /// Case-insensitive exact match of the whole processor name; null or empty input gives
            /// false.
            /// </summary>
            public static bool IsSame(string name) => !string.IsNullOrEmpty(name) && name.Equals(Name, StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Gateway to the firmware's WMI method object. Every method is Synchronized, which for a
        /// static method takes a lock on the Wmi type, so calls from all threads run one at a time.
        /// No method throws: any exception becomes a false result, and out values are then -1.
        /// </summary>
        private static class Wmi
        {
            /// <summary>
            /// Bound to one fixed instance path in root\WMI; created at type initialization and
            /// used by every method here.
            /// </summary>
            private static readonly ManagementObject _biosInstance = new ManagementObject("root\\WMI", "SOLRATRAWmiMethodFunction.InstanceName=\"ACPI\\\\PNP0C14\\\\SOLRATRA_0\"", null);

            /// <summary>
            /// Probes for methodName in the instance's class definition. Looking up a name absent
            /// from Methods throws, which turns into false; so does a missing class or namespace.
            /// </summary>
            [MethodImpl(MethodImplOptions.Synchronized)]
            public static bool IsMethodExist(string methodName)
            {
                try
                {
                    using (var mc = new ManagementClass(_biosInstance.Scope, _biosInstance.ClassPath, null))
                    {
                        // The lookup itself is the test; its result is not used.
                        var mp = mc.Methods[methodName];
                    }
                    
                    return true;
                }
                catch { }

                return false;
            }
            
            /// <summary>
            /// Calls a method that takes no input; success means only that no exception occurred.
            /// </summary>
            [MethodImpl(MethodImplOptions.Synchronized)]
            public static bool Invoke(string methodName)
            {
                try
                {
                    _biosInstance.InvokeMethod(methodName, null, null);

                    return true;
                }
                catch { }

                return false;
            }

            /// <summary>
            /// Passes arg2 as the method's "arg2" input parameter and discards any output.
            /// GetMethodParameters throws for an unknown method, which gives false.
            /// </summary>
            [MethodImpl(MethodImplOptions.Synchronized)]
            public static bool Invoke(string methodName, int arg2)
            {
                try
                {
                    var inp = _biosInstance.GetMethodParameters(methodName);
                    inp["arg2"] = arg2;

                    _biosInstance.InvokeMethod(methodName, inp, null);

                    return true;
                }
                catch { }

                return false;
            }

            /// <summary>
            /// Reads the "argr" output of a method that takes no input and parses it as int.
            /// </summary>
            [MethodImpl(MethodImplOptions.Synchronized)]
            public static bool Invoke(string methodName, out int argr)
            {
                // -1 is the value left on every failure path, and callers also treat a returned -1
                // as failure.
                argr = -1;
                try
                {
                    argr = int.Parse(_biosInstance.InvokeMethod(methodName, null, null)["argr"].ToString());

                    return true;
                }
                catch { }

                return false;
            }

            /// <summary>
            /// Used by all the opcode wrappers: sets "arg2", invokes the method and parses "argr".
            /// A missing argr or non-numeric text fails the parse and returns false with argr -1.
            /// </summary>
            [MethodImpl(MethodImplOptions.Synchronized)]
            public static bool Invoke(string methodName, int arg2, out int argr)
            {
                argr = -1;
                try
                {
                    var inp = _biosInstance.GetMethodParameters(methodName);
                    inp["arg2"] = arg2;

                    argr = int.Parse(_biosInstance.InvokeMethod(methodName, inp, null)["argr"].ToString());

                    return true;
                }
                catch { }

                return false;
            }
        }

        /// <summary>
        /// Service state kept in HKLM under one key: a one-time ping marker, a daily heartbeat
        /// stamp, a watchdog pair of values, and test-channel settings. Every member swallows
        /// registry errors and falls back to false or to the default configuration.
        /// </summary>
        public static class Software
        {
            /// <summary>
            /// Relative to HKEY_LOCAL_MACHINE; CreateSubKey creates the key on first use.
            /// </summary>
            private static readonly string _key = "SOFTWARE\\Cyberel\\OC Controls";

            /// <summary>
            /// Reading has a side effect. The first read writes OneTimePing with the platform name
            /// and a timestamp and returns true; every later read finds the value and returns
            /// false. If the key cannot be opened for writing, the result is false.
            /// </summary>
            public static bool IsFirstRun
            {
                get
                {
                    try
                    {
                        using (var key = Registry.LocalMachine.CreateSubKey(_key, true))
                        {
                            if (key.GetValue("OneTimePing") == null)
                            {
                                // The timestamp uses the invariant culture, so the stored text
                                // does not depend on the user's regional settings.
                                key.SetValue("OneTimePing", $"{Platform.Name}, {DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture)}", RegistryValueKind.String);
                                
                                return true;
                            }
                        }
                    }
                    catch { }

                    return false;
                }
            }

            /// <summary>
            /// True at most once per local calendar day. A read that finds no stamp, an unparsable
            /// one, or one from a different date stores the current time and returns true. Example:
            /// a stamp from earlier today returns false, while one from yesterday at 23:59 returns
            /// true and is replaced.
            /// </summary>
            public static bool NeedToSendHeartbeat
            {
                get
                {
                    try
                    {
                        using (var key = Registry.LocalMachine.CreateSubKey(_key, true))
                        {
                            var now = DateTime.Now;
                            // A default of one day earlier makes a missing or malformed stamp
                            // count as a different day.
                            var time = now.AddDays(-1);

                            try
                            {
                                // Uses the same format string as the write below; any other stored
                                // text fails to parse and falls back to the default.
                                time = DateTime.ParseExact(key.GetValue("Heartbeat").ToString(), "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                            }
                            catch { }

                            // Compares whole dates, so any different date, past or future,
                            // triggers and rewrites the stamp.
                            if (time.Date != now.Date)
                            {
                                key.SetValue("Heartbeat", now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture), RegistryValueKind.String);

                                return true;
                            }
                        }
                    }
                    catch { }

                    return false;
                }
            }

            /// <summary>
            /// Returns the endpoint, app id and app key for the message client. The test tuple is
            /// chosen only when the registry holds TelemetryKey "QA" together with a
            /// TelemetrySignature that verifies against the embedded public key. Any missing value,
            /// bad signature or other error yields the production tuple.
            /// </summary>
            public static (string, string, string) MessageClientConfig
            {
                get
                {
                    var production = ("https://tm-sdk.telemetry.example", "<APP_ID>" /*appId*/, "<APP_KEY>" /*appKey*/);
                    var qa = ("https://qa-external-tm.telemetry.example", "<QA_APP_ID>" /*appId*/, "<QA_APP_KEY>" /*appKey*/);
                    // Base64 public key blob imported as an ECC public key, which can only verify
                    // signatures.
                    var key = "RUNTNUIAAAAAYDIvPpAJpy3oRr0RriBNy/RWeTtGTgQfYETN3hNj/xj4HEkto/ZGg/GcasGMIGwwT7xOHc+mCI839U5zPcvVE+gAf04laqHvunPkRSwDR9LaKVRKKyJG9hNTYv7s4p97vucXYYBlFqXbDQxKMaDLXgBDQ2WDIqm8NwkhmAUhFTJfwJs=";
                    try
                    {
                        // Opened read-only, although CreateSubKey still creates the key if it is
                        // absent.
                        using (var reg = Registry.LocalMachine.CreateSubKey(_key, false))
                        using (var publicKey = CngKey.Import(Convert.FromBase64String(key), CngKeyBlobFormat.EccPublicBlob))
                        using (var ecdsa = new ECDsaCng(publicKey) { HashAlgorithm = CngAlgorithm.Sha512 })
                        {
                            var productKey = reg.GetValue("TelemetryKey").ToString();
                            var signature = reg.GetValue("TelemetrySignature").ToString();
                            // The signed data is TelemetryKey followed by Environment.MachineName,
                            // so a signature made for one machine fails on another. Verification
                            // runs before the string check, and both must hold.
                            if (ecdsa.VerifyData(Encoding.UTF8.GetBytes(productKey + Environment.MachineName), Convert.FromBase64String(signature)) && productKey == "QA")
                            {
                                return qa;
                            }
                        }
                    }
                    catch { }

                    return production;
                }
            }

            /// <summary>
            /// Marks the service as running. If the marker from an earlier start is still present,
            /// which means StopWatchDog did not remove it, Failsafe is set first. The check must
            /// come before the write, or every start would look unclean.
            /// </summary>
            public static void StartWatchDog()
            {
                try
                {
                    using (var key = Registry.LocalMachine.CreateSubKey(_key, true))
                    {
                        if (key.GetValue("ServiceRunning") != null)
                        {
                            key.SetValue("Failsafe", "True", RegistryValueKind.String);
                        }

                        key.SetValue("ServiceRunning", "True", RegistryValueKind.String);
                    }
                }
                catch { }
            }

            /// <summary>
            /// Removes the running marker on a clean stop. DeleteValue throws when the value is
            /// absent, and the catch absorbs it.
            /// </summary>
            public static void StopWatchDog()
            {
                try
                {
                    using (var key = Registry.LocalMachine.CreateSubKey(_key, true))
                    {
                        key.DeleteValue("ServiceRunning");
                    }
                }
                catch { }
            }

            /// <summary>
            /// True when the Failsafe value exists, whatever it contains.
            /// </summary>
            public static bool IsFailsafeTriggered
            {
                get
                {
                    try
                    {
                        using (var key = Registry.LocalMachine.CreateSubKey(_key, false))
                        {
                            return key.GetValue("Failsafe") != null;
                        }
                    }
                    catch { }

                    return false;
                }
            }

            /// <summary>
            /// Deleting a missing Failsafe throws and is absorbed, so clearing twice returns
            /// normally.
            /// </summary>
            public static void ClearFailsafeState()
            {
                try
                {
                    using (var key = Registry.LocalMachine.CreateSubKey(_key, true))
                    {
                        key.DeleteValue("Failsafe");
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// Signs and checks whole files with a per-assembly ECDSA P-521 key kept in the CNG key
        /// store. One signature per file name is recorded in a JSON file beside the assembly. The
        /// list is loaded once in the constructor and rewritten in full after every change.
        /// </summary>
        public sealed class Signer : IDisposable
        {
            private readonly CngKey _eccKey;
            private readonly ECDsaCng _ecdsa;
            private readonly string _signaturePath;
            /// <summary>
            /// In-memory copy of the signature file; lookups are by file name only, ignoring case.
            /// </summary>
            private List<SignatureFile.SignedFile> _signedFiles = new List<SignatureFile.SignedFile>();

            public Signer(string assemblyLocation)
            {
                // Example: for "bin\Svc.exe" the path is "bin\Svc.Data\Signature.json".
                _signaturePath = Path.Combine(Path.ChangeExtension(assemblyLocation, "Data"), "Signature.json");
                // Example: "bin\Svc.exe" gives the key name "Svc_EccKey"; the key persists in the
                // CNG store across runs.
                var name = $"{Path.GetFileNameWithoutExtension(assemblyLocation)}_EccKey";

                try
                {
                    // Open throws when no key of that name exists, and the catch then creates one.
                    _eccKey = CngKey.Open(name);
                }
                catch
                {
                    // A newly created key cannot verify signatures written with the earlier key,
                    // so after recreation every stored signature fails Verify until the files are
                    // signed again.
                    _eccKey = CngKey.Create(CngAlgorithm.ECDsaP521, name, new CngKeyCreationParameters { KeyCreationOptions = CngKeyCreationOptions.OverwriteExistingKey });
                }

                // SHA-512 is the digest for both SignData and VerifyData.
                _ecdsa = new ECDsaCng(_eccKey) { HashAlgorithm = CngAlgorithm.Sha512 };

                // The file is read once here; later changes to it on disk are not seen.
                LoadSignatures();
            }

            /// <summary>
            /// Disposes the algorithm object before the key it wraps.
            /// </summary>
            public void Dispose()
            {
                _ecdsa?.Dispose();
                _eccKey?.Dispose();
            }

            /// <summary>
            /// Replaces the in-memory list with the file's contents and returns whether the read
            /// succeeded. A missing, locked or malformed file clears the list, so no file has an
            /// entry until it is signed again.
            /// </summary>
            private bool LoadSignatures()
            {
                // Makes sure the folder exists, so a later save does not fail on a missing
                // directory.
                Directory.CreateDirectory(Path.GetDirectoryName(_signaturePath));

                try
                {
                    // FileShare.None blocks other opens while the file is being read.
                    using (var fs = new FileStream(_signaturePath, FileMode.Open, FileAccess.Read, FileShare.None))
                    {
                        fs.Position = 0;
                        // DataContract deserialization does not run member initializers, so a file
                        // without signed_files yields a null list, and ?? keeps the current list
                        // instead.
                        _signedFiles = ((SignatureFile) new DataContractJsonSerializer(typeof(SignatureFile)).ReadObject(fs)).SignedFiles ?? _signedFiles;

                        return true;
                    }
                }
                catch { }

                _signedFiles.Clear();

                return false;
            }

            /// <summary>
            /// Writes the whole list; FileMode.Create truncates any earlier contents. Returns false
            /// on any error and leaves the in-memory copy unchanged.
            /// </summary>
            private bool SaveSignatures()
            {
                Directory.CreateDirectory(Path.GetDirectoryName(_signaturePath));

                try
                {
                    using (var fs = new FileStream(_signaturePath, FileMode.Create, FileAccess.ReadWrite, FileShare.None))
                    {
                        fs.Position = 0;
                        new DataContractJsonSerializer(typeof(SignatureFile)).WriteObject(fs, new SignatureFile { SignedFiles = _signedFiles });

                        return true;
                    }
                }
                catch { }

                return false;
            }

            /// <summary>
            /// Signs the stream's full contents from offset 0 and stores the base64 signature under
            /// the file name, replacing any earlier one, then saves the list. The stream position
            /// is restored, so the caller can carry on where it was. Two files with the same name
            /// in different folders share one entry.
            /// </summary>
            public void Sign(FileStream fs)
            {
                var filename = Path.GetFileName(fs.Name);
                // Matched by file name alone, ignoring case.
                var signed = _signedFiles.Find(f => f.Name.Equals(filename, StringComparison.InvariantCultureIgnoreCase));
                if (signed == null)
                {
                    _signedFiles.Add(signed = new SignatureFile.SignedFile { Name = filename });
                }

                var position = fs.Position;
                fs.Position = 0;
                // SignData reads the stream from the reset position to its end.
                signed.Signature = Convert.ToBase64String(_ecdsa.SignData(fs));
                fs.Position = position;
                
                SaveSignatures();
            }

            /// <summary>
            /// Checks the stream's full contents against the signature stored for its file name,
            /// restoring the position afterwards.
            /// </summary>
            public bool Verify(FileStream fs)
            {
                var position = fs.Position;
                fs.Position = 0;
                // When no entry exists, a fixed base64 constant is decoded and used as the
                // signature. A missing entry therefore goes through VerifyData instead of passing
                // null to FromBase64String, which would throw.
                var result = _ecdsa.VerifyData(fs, Convert.FromBase64String(_signedFiles.Find(f => f.Name.Equals(Path.GetFileName(fs.Name), StringComparison.InvariantCultureIgnoreCase))?.Signature ?? "LS0tIEJhZCBGaWxlIC0tLQ=="));
                fs.Position = position;

                return result;
            }

            /// <summary>
            /// Deletes the entry matching the file-name part of filename, ignoring case; the file
            /// is rewritten only when an entry was removed.
            /// </summary>
            public void RemoveSignature(string filename)
            {
                if (_signedFiles.RemoveAll(f => f.Name.Equals(Path.GetFileName(filename), StringComparison.InvariantCultureIgnoreCase)) > 0)
                {
                    SaveSignatures();
                }
            }

            /// <summary>
            /// JSON shape on disk: an object with a "signed_files" array whose items have
            /// "filename" and "signature" strings.
            /// </summary>
            [DataContract]
            private sealed class SignatureFile
            {
                [DataMember(Name = "signed_files")] public List<SignedFile> SignedFiles { get; set; } = new List<SignedFile>();

                [DataContract]
                public sealed class SignedFile
                {
                    [DataMember(Name = "filename")] public string Name { get; set; } = string.Empty;
                    [DataMember(Name = "signature")] public string Signature { get; set; } = string.Empty;
                }
            }
        }

        /// <summary>
        /// Fan and thermal-mode control through three firmware methods. Initialize checks that all
        /// three exist, reads the cooling type, and walks the control indexes to build Fans,
        /// Sensors and ThermalModes. Monitoring then refreshes readings in those objects, while
        /// ApplyThermalMode and SetAddonSpeedPercent send commands. Every query passes through
        /// WMIMethod, which waits 5 ms before calling Wmi.
        /// </summary>
        public static class Thermal
        {
            private static readonly string ThermalInfoMethod = "Thermal_Information";
            private static readonly string ThermalControlMethod = "Thermal_Control";
            private static readonly string GetFanSensorsMethod = "GetFanSensors";
            /// <summary>
            /// All three must exist before Initialize reports support.
            /// </summary>
            private static readonly string[] ThermalSupportMethods = { ThermalInfoMethod, ThermalControlMethod, GetFanSensorsMethod };
            /// <summary>
            /// Set only by Initialize: false at first and when the methods are missing, true once
            /// they are found.
            /// </summary>
            public static bool IsSystemSupport { get; private set; } = false;
            /// <summary>
            /// Left at its default of 0, which is not a named CoolingSystem value, until Initialize
            /// reads it.
            /// </summary>
            public static CoolingSystem CoolingType { get; private set; }
            /// <summary>
            /// Reference count for Initialize and Release; only the call that finds it at 0 does
            /// any work.
            /// </summary>
            private static int _initCount = 0;
            public static IReadOnlyList<ThermalMode> ThermalModes { get; private set; } = new List<ThermalMode>();
            /// <summary>
            /// The three lists are replaced as a whole rather than modified, so a reader holding an
            /// old list keeps a consistent set of entries.
            /// </summary>
            public static IReadOnlyList<Fan> Fans { get; private set; } = new List<Fan>();
            public static IReadOnlyList<Sensor> Sensors { get; private set; } = new List<Sensor>();
            /// <summary>
            /// While false, GetSensors replaces Sensors with an empty list without querying.
            /// </summary>
            private static bool _isSensorOnlyShow = false;
            /// <summary>
            /// Thermal modes for which IsOcDisabled reports true, keyed by platform name with the
            /// dictionary's default case-sensitive comparison.
            /// </summary>
            private static readonly Dictionary<string, ThermalMode[]> PlatformToOcDisabledThermalModes = new Dictionary<string, ThermalMode[]>
            {
                { "Cyberel 15 R4", new[] { ThermalMode.Quiet } },
                { "Cyberel 17 R5", new[] { ThermalMode.Quiet } }
            };
            /// <summary>
            /// Display order used by GetProfiles. A mode's index here is its sort key, and modes
            /// not listed get key 10, one past the last index, so they follow in discovery order
            /// because OrderBy is stable.
            /// </summary>
            private static readonly ThermalMode[] ThermalModeOrder = new[]
            {
                ThermalMode.Balanced,
                ThermalMode.Performance,
                ThermalMode.Quiet,
                ThermalMode.FullSpeed,
                ThermalMode.UsttBalanced,
                ThermalMode.UsttPerformance,
                ThermalMode.UsttCool,
                ThermalMode.UsttQuiet,
                ThermalMode.UsttFullSpeed,
                ThermalMode.GMode
            };
            /// <summary>
            /// Range of profile ids accepted by ApplyThermalMode and collected by GetProfiles: 0
            /// for custom, or 150 to 199.
            /// </summary>
            public enum ThermalModeId
            {
                Customized = 0,
                First = 150,
                Last = 199
            }
            /// <summary>
            /// Sensor ids that some fan reports as related. GetFans clears it and
            /// GetFanRelatedSensorsById fills it. GetSensors reads it to skip sensors already
            /// listed under a fan, so fans must be enumerated before sensors.
            /// </summary>
            private static Dictionary<int, bool> _sensorsPaired = new Dictionary<int, bool>();
            /// <summary>
            /// Preferred fan order: ids 50, 59, 51 and 60 sort first, in that order, keyed by their
            /// index 0 to 3. Any other fan sorts by its own id, which is at least 49, so it always
            /// follows them. Example: fans 49, 51 and 50 come out as 50, 51, 49.
            /// </summary>
            private static readonly int[] FanIDOrder = new[]{50, 59, 51, 60 };

            public enum ApiStatus
            {
                Success = 0, // NO_ERROR
                Failure = 1, // ERROR_INVALID_FUNCTION
                Unsupported = 2, // ERROR_FILE_NOT_FOUND
                NotInitialized = -1
            }

            /// <summary>
            /// Mode values sent to the firmware. Every named value except Custom lies in 150 to
            /// 199, and Custom equals ThermalModeId.Customized, so ApplyThermalMode accepts all of
            /// them.
            /// </summary>
            public enum ThermalMode
            {
                Custom = 0,
                Quiet = 150,
                Balanced = 151,
                Performance = 152,
                FullSpeed = 153,
                UsttBalanced = 160,
                UsttPerformance = 161,
                UsttCool = 162,
                UsttQuiet = 163,
                UsttFullSpeed = 164,
                UsttBatterySaver = 165,
                GMode = 171
            }

            /// <summary>
            /// The firmware's cooling code is cast directly, so an unlisted code is kept as its
            /// number.
            /// </summary>
            public enum CoolingSystem
            {
                AirCooling = 1,
                LiquidCooling = 2,
                Unknown = 15
            }

            /// <summary>
            /// Control ids 1 to 48 are temperature sensors; ids from GetControlByIndex are
            /// classified by these ranges.
            /// </summary>
            public enum SensorId
            {
                First = 1,
                Last = 48
            }

            /// <summary>
            /// Control ids 49 to 99 are fans.
            /// </summary>
            public enum FanId
            {
                First = 49,
                Last = 99
            };

            public sealed class Sensor
            {
                public int Id { get; set; }
                public SensorMonitorData Data { get; set; }
            }

            /// <summary>
            /// GetFans fills the limits in Info; the top-level MinRpm and MaxRpm are not set there
            /// and stay 0.
            /// </summary>
            public sealed class Fan
            {
                public int Id { get; set; }
                public int MinRpm { get; set; }
                public int MaxRpm { get; set; }
                /// <summary>
                /// Static description built once by GetFans.
                /// </summary>
                public FanInfo Info { get; set; }
                /// <summary>
                /// Latest readings, updated in place by Monitoring.
                /// </summary>
                public FanMonitorData Data { get; set; }
            }

            public sealed class FanInfo
            {
                public int Id { get; set; }
                public bool IsReadOnly { get; set; }
                public int MaxRpm { get; set; }
                public int MinRpm { get; set; }
                /// <summary>
                /// GetFans replaces this with null when the fan has no related sensors, so readers
                /// must check for null, as Monitoring does.
                /// </summary>
                public int[] SensorIds { get; set; } = new int[0];
            }

            public sealed class FanMonitorData
            {
                public int Id { get; set; }
                /// <summary>
                /// Highest reading among the fan's related sensors at the last successful
                /// Monitoring pass, or 0 when none could be read.
                /// </summary>
                public int Temperature { get; set; }
                public int Rpm { get; set; }
            }

            public sealed class SensorMonitorData
            {
                public int Id { get; set; }
                public int Temperature { get; set; }
            }

            /// <summary>
            /// Scores for one thermal mode taken from the platform table, where each lies between 1
            /// and 5.
            /// </summary>
            public sealed class UsttRating
            {
                public ThermalMode Mode;
                public int Cpu;
                public int Gpu;
                public int Thermal;
                public int Acoustic;
            }

            /// <summary>
            /// Evaluated when Thermal is first initialized, using the registry product name; an
            /// unknown platform gives an empty array rather than null.
            /// </summary>
            public static readonly UsttRating[] UsttRatings = Cyberel.GetUsttRatings(Platform.Name) ?? new UsttRating[0];

            /// <summary>
            /// Reference-counted setup. Only the first call probes the firmware and enumerates
            /// controls; later calls just increment the count. If the methods are missing, the
            /// count is still left at 1, so later calls return Success without probing again until
            /// Release brings it back to 0.
            /// </summary>
            public static ApiStatus Initialize()
            {
                if (_initCount > 0)
                {
                    _initCount++;
                    return ApiStatus.Success;
                }

                _initCount = 1;
                // Cleared before probing, so a failed probe leaves it false.
                IsSystemSupport = false;

                if (!IsThermalMethodsExist())
                    return ApiStatus.Unsupported;

                IsSystemSupport = true;

                // Both results are ignored. On failure the affected lists keep their previous
                // contents, and Initialize still returns Success.
                GetThermalCoolingSystem();
                GetFanSensorsProfiles();

                return ApiStatus.Success;
            }

            /// <summary>
            /// Decrements the count, or returns Failure when it is already 0. Nothing is torn down,
            /// so Fans, Sensors and ThermalModes stay as they were.
            /// </summary>
            public static ApiStatus Release()
            {
                if (_initCount < 1)
                    return ApiStatus.Failure;

                _initCount--;
                return ApiStatus.Success;
            }

            /// <summary>
            /// True only for a mode listed for the current platform name, for example Quiet on a
            /// platform in PlatformToOcDisabledThermalModes; every other platform gives false.
            /// </summary>
            public static bool IsOcDisabled(ThermalMode thermalModeId)
            {
                return PlatformToOcDisabledThermalModes.ContainsKey(Platform.Name ?? "") ? PlatformToOcDisabledThermalModes[Platform.Name ?? ""].Contains(thermalModeId) : false;
            }

            /// <summary>
            /// Refreshes every fan's temperature and RPM and every standalone sensor's temperature
            /// in place. Each reading is its own WMI call with a 5 ms wait, so two fans with two
            /// sensors each cost six calls and at least 30 ms. Failed readings keep their previous
            /// values, and the method still returns Success.
            /// </summary>
            public static ApiStatus Monitoring()
            {
                if (Fans == null || Sensors == null)
                    return ApiStatus.Failure;

                foreach (var fan in Fans)
                {
                    var temperature = 0;
                    // Fans with no related sensors have a null array and keep a temperature of 0.
                    if (fan.Info.SensorIds != null)
                    {
                        foreach (var sensorId in fan.Info.SensorIds)
                        {
                            if (GetSensorTemperature(sensorId, out var t) == ApiStatus.Success)
                            {
                                // Example: sensors reading 45 and 60 give 60. A failed sensor is
                                // skipped, and if all fail the value is 0.
                                temperature = Math.Max(temperature, t);
                            }
                        }
                    }

                    // Temperature and RPM are stored together only when the RPM read succeeds, so
                    // a fan whose RPM read fails keeps both old values.
                    if (GetFanRPM(fan.Id, out var rpm) == ApiStatus.Success)
                    {
                        fan.Data.Temperature = temperature;
                        fan.Data.Rpm = rpm;
                    }
                }

                foreach (var sensor in Sensors)
                {
                    if (GetSensorTemperature(sensor.Id, out var t) == ApiStatus.Success)
                    {
                        sensor.Data.Temperature = t;
                    }
                }

                return ApiStatus.Success;
            }

            /// <summary>
            /// Accepts 0 or 150 to 199 and sends it with opcode 1 of the control method, the mode
            /// in bits 8 and up. Example: 151 sends 151 &lt;&lt; 8 | 1 = 0x9701. Success needs a
            /// firmware answer of exactly 0.
            /// </summary>
            public static ApiStatus ApplyThermalMode(int thermalMode)
            {
                // The casts only let the ints be compared with ThermalModeId. An enum cast accepts
                // any int, so the range test is what rejects bad values.
                var isValidMode = ThermalModeId.First <= (ThermalModeId) thermalMode && (ThermalModeId) thermalMode <= ThermalModeId.Last
                    || thermalMode == (int) ThermalModeId.Customized;

                if (isValidMode)
                {
                    if (!WMIMethod(ThermalControlMethod, thermalMode << 8 | 1, out var result) || result != 0)
                        return ApiStatus.Failure;
                }
                else
                {
                    return ApiStatus.Failure;
                }

                return ApiStatus.Success;
            }

            /// <summary>
            /// Sets extra speed for one fan: fan id 49 to 99 and percent 0 to 100, packed as
            /// percent &lt;&lt; 16 | fanId &lt;&lt; 8 | 2. Example: fan 50 at 20 percent sends
            /// 0x143202. Success needs a firmware answer of 0.
            /// </summary>
            public static ApiStatus SetAddonSpeedPercent(int fanId, int addonPercent)
            {
                if (FanId.First > (FanId) fanId || (FanId) fanId > FanId.Last || addonPercent < 0 || addonPercent > 100)
                {
                    return ApiStatus.Failure;
                }
                
                if (!WMIMethod(ThermalControlMethod, addonPercent << 16 | fanId << 8 | 2, out var argr) || argr != 0)
                {
                    return ApiStatus.Failure;
                }

                return ApiStatus.Success;

            }
            
            /// <summary>
            /// Stops at the first missing method.
            /// </summary>
            private static bool IsThermalMethodsExist()
            {
                foreach (var thermalSupportMethod in ThermalSupportMethods)
                {
                    if (!Wmi.IsMethodExist(thermalSupportMethod))
                    {
                        return false;
                    }
                }

                return true;
            }

            /// <summary>
            /// Opcode 4 of the information method with the sensor id in bits 8 to 15. Ids outside 1
            /// to 48 are rejected without a call. An answer of -1 counts as failure, and
            /// temperature is -1 on every failure path.
            /// </summary>
            private static ApiStatus GetSensorTemperature(int sensorId, out int temperature)
            {
                temperature = -1;
                if (SensorId.First > (SensorId) sensorId || (SensorId) sensorId > SensorId.Last)
                    return ApiStatus.Failure;

                if (!WMIMethod(ThermalInfoMethod, sensorId << 8 | 4, out temperature) || temperature == -1)
                    return ApiStatus.Failure;

                return ApiStatus.Success;
            }

            /// <summary>
            /// Opcode 6 with the fan id in bits 8 to 15; gives -1 on a range failure, a call
            /// failure or an answer of -1.
            /// </summary>
            private static ApiStatus GetFanRPMPercent(int fanId, out int rpmPercent)
            {
                rpmPercent = -1;
                if (FanId.First > (FanId) fanId || (FanId) fanId > FanId.Last)
                    return ApiStatus.Failure;

                if (!WMIMethod(ThermalInfoMethod, fanId << 8 | 6, out rpmPercent) || rpmPercent == -1)
                    return ApiStatus.Failure;

                return ApiStatus.Success;
            }

            /// <summary>
            /// Opcode 5 with the fan id in bits 8 to 15; same failure rules as the other readings.
            /// </summary>
            private static ApiStatus GetFanRPM(int fanId, out int rpm)
            {
                rpm = -1;
                if (FanId.First > (FanId) fanId || (FanId) fanId > FanId.Last)
                    return ApiStatus.Failure;

                if (!WMIMethod(ThermalInfoMethod, fanId << 8 | 5, out rpm) || rpm == -1)
                    return ApiStatus.Failure;

                return ApiStatus.Success;
            }

            /// <summary>
            /// Opcode 1 with no id; on failure CoolingType keeps its previous value.
            /// </summary>
            private static ApiStatus GetThermalCoolingSystem()
            {
                if (!WMIMethod(ThermalInfoMethod, 1, out var result) || result == -1)
                {
                    return ApiStatus.Failure;
                }

                CoolingType = (CoolingSystem) result;

                return ApiStatus.Success;
            }

            /// <summary>
            /// Opcode 2 returns four byte-wide counts packed into one int: fans in bits 0 to 7,
            /// sensors in 8 to 15, profiles in 16 to 23 and disabled profiles in 24 to 31. Example:
            /// 0x00040302 gives 2 fans, 3 sensors and 4 profiles, 9 in all. Each of the three walks
            /// covers every index and filters by id range. Fans must come first because they fill
            /// _sensorsPaired for GetSensors.
            /// </summary>
            private static ApiStatus GetFanSensorsProfiles()
            {
                if (!WMIMethod(ThermalInfoMethod, 2, out var fanSensorCounts) || fanSensorCounts == -1)
                    return ApiStatus.Failure;

                var fanCount = fanSensorCounts & 0xff;
                var sensorCount = fanSensorCounts >> 8 & 0xff;
                var profileCount = fanSensorCounts >> 16 & 0xff;
                // The arithmetic shift keeps the sign bit, and the & 0xff mask removes it, so a
                // top byte of 0x80 or more still reads as 128 to 255.
                var disabledProfileCount = fanSensorCounts >> 24 & 0xff;
                // The sum can reach 1020, but each walk rejects a total above 255 and returns
                // Failure.
                var allCount = fanCount + sensorCount + profileCount + disabledProfileCount;
                if (GetFans(0, allCount) != ApiStatus.Success)
                {
                    return ApiStatus.Failure;
                }
                if (GetSensors(0, allCount) != ApiStatus.Success)
                {
                    return ApiStatus.Failure;
                }
                if (GetProfiles(0, allCount) != ApiStatus.Success)
                {
                    return ApiStatus.Failure;
                }

                return ApiStatus.Success;
            }

            /// <summary>
            /// Walks the control indexes and builds a Fan, with its limits and related sensors, for
            /// each id in 49 to 99. Any failed query aborts with Failure before Fans is assigned,
            /// leaving the previous list in place, although _sensorsPaired may then hold a partial
            /// set.
            /// </summary>
            private static ApiStatus GetFans(int startIndex, int count)
            {
                // startIndex plus count must not exceed 255.
                if (startIndex < 0 || count < 0 || (startIndex + count) > 0xff)
                    return ApiStatus.Failure;

                var fans = new List<Fan>();
                // Cleared here because GetFanRelatedSensorsById rebuilds it as the fans are read.
                _sensorsPaired.Clear();
                for (var i = startIndex; i < (startIndex + count); i++)
                {
                    if (GetControlByIndex(i, out var id, out var isReadOnly) != ApiStatus.Success)
                        return ApiStatus.Failure;

                    if ((FanId.First <= (FanId) id && (FanId) id <= FanId.Last))
                    {
                        if (GetFanRelatedSensorsCountById(id, out var sensorsCount) != ApiStatus.Success
                            || GetMinRPMById(id, out var minRPM) != ApiStatus.Success
                            || GetMaxRPMById(id, out var maxRPM) != ApiStatus.Success)
                            return ApiStatus.Failure;

                        // Fan, Info and Data all carry the same id.
                        var fan = new Fan
                        {
                            Id = id,
                            Info = new FanInfo
                            {
                                Id = id,
                                MinRpm = minRPM,
                                MaxRpm = maxRPM,
                                IsReadOnly = isReadOnly,
                                SensorIds = sensorsCount > 0 ? new int[sensorsCount] : null
                            },
                            Data = new FanMonitorData
                            {
                                Id = id
                            }
                        };
                        // Fills the array sized above in place; with no sensors the array is null
                        // and no call is made.
                        if (sensorsCount > 0 && GetFanRelatedSensorsById(id, fan.Info.SensorIds) != ApiStatus.Success)
                            return ApiStatus.Failure;

                        fans.Add(fan);
                    }
                }
                // Sort key: the fan's index in FanIDOrder when listed, otherwise its own id;
                // FanIDOrder shows a worked example.
                Fans = fans.OrderBy(x => { return Array.IndexOf(FanIDOrder, x.Id) > -1 ? Array.IndexOf(FanIDOrder, x.Id) : x.Id; }).ToList();

                return ApiStatus.Success;
            }

            /// <summary>
            /// Builds the standalone sensor list: ids 1 to 48 not paired with any fan.
            /// </summary>
            private static ApiStatus GetSensors(int startIndex, int count)
            {
                if (!_isSensorOnlyShow)
                {
                    Sensors = new List<Sensor>();
                    return ApiStatus.Success;
                }

                if (startIndex < 0 || count < 0 || (startIndex + count) > 0xff)
                    return ApiStatus.Failure;

                var sensors = new List<Sensor>();
                for (var i = startIndex; i < (startIndex + count); i++)
                {
                    if (GetControlByIndex(i, out var id, out var isReadOnly) != ApiStatus.Success)
                        return ApiStatus.Failure;

                    if ((SensorId.First <= (SensorId) id && (SensorId) id <= SensorId.Last))
                    {
                        // Unpaired means absent from the map or mapped to false; only true is ever
                        // written, so presence is what counts.
                        if (!_sensorsPaired.ContainsKey(id) || !_sensorsPaired[id])
                        {
                            sensors.Add(new Sensor()
                            {
                                Id = id,
                                Data = new SensorMonitorData()
                                {
                                    Id = id,
                                }
                            });
                        }
                    }
                }

                Sensors = sensors;

                return ApiStatus.Success;
            }

            /// <summary>
            /// Opcode 10. The answer is not range-checked, and on a call failure the out value is
            /// -1.
            /// </summary>
            private static ApiStatus GetDefaultThermalProfile(out int defaultThermalID)
            {
                if (!WMIMethod(ThermalInfoMethod, 10, out defaultThermalID))
                {
                    return ApiStatus.Failure;
                }

                return ApiStatus.Success;
            }

            /// <summary>
            /// Collects profile ids in 150 to 199 except the default and the GMode value, sorts
            /// them by ThermalModeOrder, then puts the default first. Example: ids 152, 151, 171
            /// and 163 with default 151 leave 152 and 163 (keys 1 and 7), giving 151, 152, 163.
            /// </summary>
            private static ApiStatus GetProfiles(int startIndex, int count)
            {
                if (startIndex < 0 || count < 0 || (startIndex + count) > 0xff)
                    return ApiStatus.Failure;

                var profileIds = new List<int>();
                var defaultThermalID = 0;
                // The status is ignored; a failed read leaves -1, which is neither matched nor
                // inserted.
                GetDefaultThermalProfile(out defaultThermalID);
                for (var i = startIndex; i < (startIndex + count); i++)
                {
                    if (GetControlByIndex(i, out var id, out var isReadOnly) != ApiStatus.Success)
                        return ApiStatus.Failure;

                    if ((ThermalModeId.First <= (ThermalModeId) id && (ThermalModeId) id <= ThermalModeId.Last) && (defaultThermalID != id && id != (int) ThermalMode.GMode))
                        profileIds.Add(id);
                }
                profileIds = profileIds.OrderBy(x => { return Array.IndexOf(ThermalModeOrder, (ThermalMode) x) > -1 ? Array.IndexOf(ThermalModeOrder, (ThermalMode) x) : 10; })
                    .ToList();

                // Any positive default is inserted, even one outside the 150 to 199 range.
                if (defaultThermalID > 0)
                {
                    profileIds.Insert(0, defaultThermalID);
                }
                // Replaced as a whole, and only when the walk succeeds.
                ThermalModes = profileIds.Select(m => (ThermalMode) m).ToList();
                return ApiStatus.Success;
            }

            /// <summary>
            /// Opcode 3 with the index in bits 8 to 15. The low byte of the answer is the control
            /// id, and the next byte is non-zero for read-only controls. Example: an answer of
            /// 0x0132 gives id 50, read-only. On failure id is -1 and isReadOnly is true.
            /// </summary>
            private static ApiStatus GetControlByIndex(int index, out int id, out bool isReadOnly)
            {
                id = -1;
                isReadOnly = true;

                if (index < 0 || index > 0xff)
                    return ApiStatus.Failure;

                if (WMIMethod(ThermalInfoMethod, index << 8 | 3, out var controlInfo) && controlInfo != -1)
                {
                    id = controlInfo & 0xff;
                    isReadOnly = (controlInfo >> 8 & 0xff) > 0;

                    return ApiStatus.Success;
                }

                return ApiStatus.Failure;
            }

            /// <summary>
            /// Opcode 8 with the fan id in bits 8 to 15. minRPM ends as -1 after a call failure and
            /// as 0 after a range failure.
            /// </summary>
            private static ApiStatus GetMinRPMById(int fanId, out int minRPM)
            {
                minRPM = 0;
                if (FanId.First > (FanId) fanId || (FanId) fanId > FanId.Last)
                    return ApiStatus.Failure;

                if (!WMIMethod(ThermalInfoMethod, fanId << 8 | 8, out minRPM) || minRPM == -1)
                    return ApiStatus.Failure;

                return ApiStatus.Success;
            }

            /// <summary>
            /// Opcode 9, with the same rules as GetMinRPMById.
            /// </summary>
            private static ApiStatus GetMaxRPMById(int fanId, out int maxRPM)
            {
                maxRPM = 0;
                if (FanId.First > (FanId) fanId || (FanId) fanId > FanId.Last)
                    return ApiStatus.Failure;

                if (!WMIMethod(ThermalInfoMethod, fanId << 8 | 9, out maxRPM) || maxRPM == -1)
                    return ApiStatus.Failure;

                return ApiStatus.Success;
            }

            /// <summary>
            /// Opcode 1 of the fan-sensor method, with the fan id in bits 8 to 15, returns how many
            /// sensors relate to that fan.
            /// </summary>
            private static ApiStatus GetFanRelatedSensorsCountById(int fanId, out int sensorCount)
            {
                sensorCount = -1;
                if (FanId.First > (FanId) fanId || (FanId) fanId > FanId.Last)
                    return ApiStatus.Failure;

                if (!WMIMethod(GetFanSensorsMethod, fanId << 8 | 1, out sensorCount) || sensorCount == -1)
                    return ApiStatus.Failure;

                return ApiStatus.Success;
            }

            /// <summary>
            /// Fills sensors using opcode 2 queries, with the slot index in bits 16 and up and the
            /// fan id in bits 8 to 15; for example, slot 1 of fan 50 sends 0x13202. Each id found
            /// is marked as paired. A failure midway leaves the earlier slots filled and paired.
            /// </summary>
            private static ApiStatus GetFanRelatedSensorsById(int fanId, int[] sensors)
            {
                if (FanId.First > (FanId) fanId || (FanId) fanId > FanId.Last || sensors == null || sensors.Length == 0)
                    return ApiStatus.Failure;

                var sensorCount = sensors.Length;
                for (var i = 0; i < sensorCount; i++)
                {
                    if (!WMIMethod(GetFanSensorsMethod, i << 16 | fanId << 8 | 2, out var id) || id == -1)
                        return ApiStatus.Failure;

                    sensors[i] = id;
                    _sensorsPaired[id] = true;
                }

                return ApiStatus.Success;
            }

            /// <summary>
            /// Every thermal query goes through here and first sleeps 5 ms on the calling thread,
            /// so enumeration and monitoring time grows with the number of controls.
            /// </summary>
            private static bool WMIMethod(string methodName, int arg2, out int argr)
            {
                Thread.Sleep(5);
                argr = -1;
                return Wmi.Invoke(methodName, arg2, out argr);
            }
        }

        /// <summary>
        /// Cached value with an expiry. Data returns the cached value while it is younger than the
        /// time span and otherwise gets a new one through Latest. Latest always recomputes, passing
        /// the previous value to the function.
        /// </summary>
        public sealed class TimeStampData<T>
        {
            /// <summary>
            /// Receives the previous value and returns the new one.
            /// </summary>
            private readonly Func<T, T> _func;
            private readonly TimeSpan _timeSpan;
            private readonly object _lock = new object();
            private T _data;
            /// <summary>
            /// Starts ten years in the past, so the first Data read always refreshes.
            /// </summary>
            private DateTime _timeStamp = DateTime.UtcNow.AddYears(-10);
            /// <summary>
            /// True until the first refresh, meaning Data still holds the constructor's initial
            /// value.
            /// </summary>
            public bool IsDefault { get; private set; }

            public TimeStampData(TimeSpan timeSpan, T initial, Func<T, T> func)
            {
                _timeSpan = timeSpan;
                _func = func;
                _data = initial;
                IsDefault = true;
            }

            /// <summary>
            /// Example: with a 2-second span, a read at 0 s refreshes, one at 1.5 s returns the
            /// cached value, and one at 2.1 s refreshes again. The age check runs outside the lock,
            /// so two callers that both see an expired stamp each run the function in turn.
            /// </summary>
            public T Data => DateTime.UtcNow < _timeStamp.Add(_timeSpan) ? _data : Latest;

            public T Latest
            {
                get
                {
                    // The lock makes the function call, the store and the new stamp one step, so
                    // _func never runs concurrently on one instance.
                    lock (_lock)
                    {
                        _data = _func(_data);
                        _timeStamp = DateTime.UtcNow;
                        IsDefault = false;
                    }

                    return _data;
                }
            }
        }

        /// <summary>
        /// Native power notification codes. The Events callback forwards only the type codes
        /// defined here, and PowerSettingChange is the code for setting notifications such as the
        /// power-source change registered in Events.
        /// </summary>
        public enum PowerEventType
        {
            QuerySuspend = 0,
            QuerySuspendFailed = 2,
            Suspend = 4,
            ResumeCritical = 6,
            ResumeSuspend = 7,
            BatteryLow = 9,
            PowerStatusChange = 10,
            OemEvent = 11,
            ResumeAutomatic = 18,
            PowerSettingChange = 32787
        }
    }
}
