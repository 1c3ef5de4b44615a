namespace Torritix.Pla.P1.Common
{
    /// <summary>
    /// Kind of a telemetry event (the "ETT" field)
    /// </summary>
    public enum EventTelementryType
    {
        LOG,
        HW
    }

    /// <summary>
    /// How an event was sent: directly, or stored and forwarded later
    /// </summary>
    public enum EventSentType
    {
        Direct,
        StoreAndFwd
    }

    /// <summary>
    /// Hardware component a hardware event reports on (the "ET" field)
    /// </summary>
    public enum HardwareEventType
    {
        Cpu,
        Gpu,
        Memory,
        Fan,
        Thermal
    }
}
