namespace OCControl.Services.Overclocking
{
    internal abstract class GpuInfo
    {
        public string Name { get; protected set; }
        public string Manufacturer { get; protected set; }
        public string DeviceId { get; protected set; }
        public int BusNumber { get; protected set; }
        public string PowerUnit { get; protected set; }
        public decimal FrequencyStep { get; protected set; }
        public decimal VoltageStep { get; protected set; }
        public int CoreCount { get; protected set; }
        public bool IsOverclockable { get; protected set; }

        public abstract decimal MaxFrequency { get; }
        public abstract decimal Frequency { get; }
        public abstract decimal Voltage { get; }
        public abstract int Temperature { get; }
        public abstract int Utilization { get; }
        public abstract int Power { get; }
        public abstract decimal MemoryFrequency { get; }
        public abstract int FanSpeedPercent { get; }
        public abstract int FanSpeedRpm { get; }

        public abstract void GetFanSpeedInfo(out int rpmMin, out int rpmMax, out int percentMin, out int percentMax);

        public virtual void GetGpuClockInfo(out int offsetMin, out int offsetMax) => (offsetMin, offsetMax) = (0, 0);

        public virtual void GetMemClockInfo(out int offsetMin, out int offsetMax) => (offsetMin, offsetMax) = (0, 0);

        public virtual void GetPowerLimitInfo(out int limitDefault, out int limitMin, out int limitMax) => (limitDefault, limitMin, limitMax) = (0, 0, 0);

        public virtual void GetThermalLimitInfo(out int limitDefault, out int limitMin, out int limitMax) => (limitDefault, limitMin, limitMax) = (0, 0, 0);

        public void DisableOverclocking() => IsOverclockable = false;
    }
}
