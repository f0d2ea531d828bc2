/*
 * Notification carrying an error code and its accompanying message text.
 */
namespace Star.LauncherCore
{
    /// <summary>
    /// 游戏错误通知
    /// </summary>
    public class ErrorNotify : BaseNotify
    {
        public EErrorCode code;
        public string msg;
    }
}
