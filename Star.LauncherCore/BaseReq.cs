/*
 * Requests expose Exec returning a BaseResp; the generic form runs the typed ExecInner on the
 * thread pool and returns its result as the base response type.
 */
using System.Threading.Tasks;

namespace Star.LauncherCore
{
    /// <summary>
    /// 请求
    /// </summary>
    public abstract class BaseReq : BaseProto
    {
        #region Public

        /// <summary>
        /// 发送协议 并且返回 处理结果数据交由 Command层处理
        /// </summary>
        /// <returns></returns>
        public abstract Task<BaseResp> Exec();

        #endregion

    }

    public abstract class BaseReq<T> : BaseReq where T : BaseResp
    {
        /// <summary>
        /// Task.Run starts ExecInner away from the caller's context; an exception thrown by
        /// ExecInner surfaces through this await.
        /// </summary>
        public override async Task<BaseResp> Exec()
        {
            //提交任务
            var t = await Task.Run(async () => (BaseResp)await ExecInner());

            //返回数据
            return t;
        }

        protected abstract Task<T> ExecInner();
    }
}
