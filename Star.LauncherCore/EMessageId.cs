namespace Star.LauncherCore
{
    /// <summary>
    /// 协议编号
    /// </summary>
    public enum EMessageId
    {
    }
}
