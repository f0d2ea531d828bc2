namespace SDKBase
{
    /// <summary>
    /// EVLELIX.SDKConfig.region 的取值
    /// </summary>
    public enum SDKRegion
    {
        NoConnect = -1,
        DEBUG = 0,
        GRAY = 1,
        RELEASE = 2,
        OUTSEA = 3,
    }

    public static class AppRegion
    {
        /// <summary>
        /// 可直接用于 switch (GetRegion()) 的区域常量
        /// </summary>
        public static class Region
        {
            public const int dev = (int)SDKRegion.NoConnect;
            public const int debug = (int)SDKRegion.DEBUG;
            public const int gray = (int)SDKRegion.GRAY;
            public const int release = (int)SDKRegion.RELEASE;
        }
    }

    /// <summary>
    /// 上报用的客户端类型
    /// </summary>
    public enum ClientType
    {
        /// <summary>剑灵客户端</summary>
        jt = 8,
    }
}
