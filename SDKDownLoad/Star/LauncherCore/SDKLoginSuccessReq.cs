/*
 * Handles the launcher's login-success request by broadcasting LoginSuccess with an empty payload
 * and returning an empty response.
 */
using System.Threading.Tasks;
using SDKBase;

namespace Star.LauncherCore {
    public class SDKLoginSuccessReq : BaseReq<BaseResp> {
        protected override async Task<BaseResp> ExecInner() {
            Singleton<MessageDispatcher>.Instance().SendMessage("LoginSuccess", "");
            return new BaseResp();
        }
    }
}
