namespace OCControl.Services.Overclocking
{
    internal sealed class NullCpuInfo : CpuInfo
    {
        public NullCpuInfo()
        {
            Memory = new NullMemoryInfo();
        }

        public override decimal Frequency => Speed;

        private sealed class NullMemoryInfo : MemoryInfo { }
    }
}
