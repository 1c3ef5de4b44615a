namespace OCControl.Services.Overclocking
{
    internal abstract class CpuInfo
    {
        public bool IsOverclockable { get; protected set; }
        public bool IsTunable { get; protected set; }
        public decimal[] FrequencyValues { get; protected set; } = new decimal[] { };
        public decimal FrequencyStep { get; protected set; }
        public decimal[] VoltageValues { get; protected set; } = new decimal[] { };
        public decimal VoltageStep { get; protected set; }
        public decimal[] VoltageOffsetValues { get; protected set; } = new decimal[] { };
        public decimal VoltageOffsetStep { get; protected set; }
        public MemoryInfo Memory { get; protected set; }

        public decimal Speed => Cyberel.Processor.MaxClockSpeed / 1000m;

        public virtual decimal MaxFrequency => 0m;
        public virtual decimal Frequency => 0m;
        public virtual decimal Voltage => 0m;
        public virtual int Temperature => 0;
        public virtual int Power => 0;
    }
}
