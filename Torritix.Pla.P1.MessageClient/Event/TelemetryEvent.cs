/*
 * Common fields of a telemetry event: telemetry type, unique id, creation and send times, and an
 * SRC tag built per instance from this assembly's file version.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using Torritix.Pla.P1.Common;

namespace Torritix.Pla.P1.MessageClient
{
    internal class TelemetryEvent
    {
        internal EventTelementryType EventTelementryType { get; set; }
        internal Guid EventUniqueId { get; set; }
        internal DateTime EventCreatedUtc { get; set; }
        internal DateTime EventSentUtc { get; set; }
        internal readonly string SRC = $"SDK-{FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion}";
    }
}
