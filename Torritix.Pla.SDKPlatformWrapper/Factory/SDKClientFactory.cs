namespace Torritix.Pla.SDKPlatformWrapper.Factory
{
    /// <summary>
    /// SDk client factory class which provides windows factory instance
    /// </summary>
    public static class SDKClientFactory
    {
        /// <summary>
        /// Returns windows platform instance
        /// </summary>
        /// <returns></returns>
        public static ISDKPLatformProvider GetInstance()
        {
            // Always returns the Windows factory; no runtime OS check happens here.
            return new WindowsFactory();
        }
    }
}
