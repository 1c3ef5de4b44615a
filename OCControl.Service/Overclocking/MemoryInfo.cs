namespace OCControl.Services.Overclocking
{
    internal abstract class MemoryInfo
    {
        public bool IsOverclockable { get; protected set; }
        public decimal MaxFrequency { get; protected set; }
        public int tCL { get; protected set; }
        public int tRCD { get; protected set; }
        public int tRP { get; protected set; }
        public int tRAS { get; protected set; }
        public XmpInfo[] Xmp { get; protected set; } = new XmpInfo[] { };

        public virtual decimal Frequency => MaxFrequency;
        public virtual decimal Voltage => 0m;
    }

    internal sealed class XmpInfo
    {
        public XmpInfo(decimal frequency, decimal voltage, int tCL, int tRCD, int tRP, int tRAS)
        {
            Frequency = frequency;
            Voltage = voltage;
            this.tCL = tCL;
            this.tRCD = tRCD;
            this.tRP = tRP;
            this.tRAS = tRAS;
        }

        public decimal Frequency { get; }
        public decimal Voltage { get; }
        public int tCL { get; }
        public int tRCD { get; }
        public int tRP { get; }
        public int tRAS { get; }
    }
}
