namespace SDKBase
{
    /// <summary>
    /// 渠道用
    /// </summary>
    public enum EVisitChannel
    {
        /// <summary>
        /// 剑灵
        /// </summary>
        JT = 19,
        /// <summary>
        /// 斗鱼
        /// </summary>
        Douyu = 13,
    }
}
