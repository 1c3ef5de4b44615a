using System;
using System.Diagnostics;
using System.Reflection;

namespace Torritix.Pla.P1.MessageClient
{
    internal class EventProfile
    {
        internal Guid EventUniqueId { get; set; }
        internal DateTime EventCreatedUtc { get; set; }
        internal DateTime EventSentUtc { get; set; }
        internal readonly string SRC = $"SDK-{FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion}";
    }
}
