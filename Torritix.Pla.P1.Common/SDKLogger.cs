using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Torritix.Pla.P1.Common
{
    /// <summary>
    /// Structured logging of the SDK: one trace line per entry, with the trace context as key=value pairs
    /// </summary>
    internal static class SDKLogger
    {
        internal static void Info(string message) => Write("INFO", null, message, null);

        internal static void Info(Dictionary<string, string> trace, string message) => Write("INFO", trace, message, null);

        internal static void Info(Dictionary<string, string> trace, string key, string value, string message) => Write("INFO", With(trace, key, value), message, null);

        internal static void Error(string message) => Write("ERROR", null, message, null);

        internal static void Error(string message, Exception ex) => Write("ERROR", null, message, ex);

        internal static void Error(Exception ex) => Write("ERROR", null, null, ex);

        internal static void Error(Dictionary<string, string> trace, string message, Exception ex) => Write("ERROR", trace, message, ex);

        internal static void Error(Dictionary<string, string> trace, Exception ex) => Write("ERROR", trace, null, ex);

        internal static void Error(Dictionary<string, string> trace, string message) => Write("ERROR", trace, message, null);

        internal static void Error(Dictionary<string, string> trace, string key, string value, string message) => Write("ERROR", With(trace, key, value), message, null);

        private static Dictionary<string, string> With(Dictionary<string, string> trace, string key, string value)
        {
            return new Dictionary<string, string>(trace ?? new Dictionary<string, string>()) { [key] = value };
        }

        private static void Write(string level, Dictionary<string, string> trace, string message, Exception ex)
        {
            string context = trace == null ? string.Empty : string.Join(" ", trace.Select(t => $"{t.Key}={t.Value}")) + " ";
            Trace.WriteLine($"{DateTime.UtcNow:yyyy-MM-dd HH:mm:ss.fff} {level} {context}{message} {ExceptionAnalyzer.HideSensitiveData(ex)?.Message}".TrimEnd(), "Torritix");
        }
    }
}
