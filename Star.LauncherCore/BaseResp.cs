namespace Star.LauncherCore
{
    /// <summary>
    /// 响应客户端处理结果通知
    /// </summary>
    [System.Serializable]
    public class BaseResp : BaseProto
    {
        /// <summary>
        /// 返回错误码
        /// </summary>
        public EErrorCode code = EErrorCode.Success;
    }
}
