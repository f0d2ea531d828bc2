/*
 * Push notifications whose Exec awaits APIService.Notify, passing the notification itself.
 */
using System.Threading.Tasks;

namespace Star.LauncherCore
{
    /// <summary>
    /// 服务器推送通知
    /// </summary>
    public abstract class BaseNotify : BaseProto
    {
        public virtual async Task Exec()
        {
            await APIService.Notify(this);
        }
    }
}
