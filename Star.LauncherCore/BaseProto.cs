namespace Star.LauncherCore
{
    /// <summary>
    /// 协议基类
    /// </summary>
    [System.Serializable]
    public abstract class BaseProto
    {
    }
}
