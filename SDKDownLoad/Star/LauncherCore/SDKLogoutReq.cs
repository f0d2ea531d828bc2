/*
 * Handles logout: while the default game is running, it shows an error asking the player to log in
 * again, and then it always broadcasts LogoutSuccess. SDKLogoutNotify carries no fields.
 */
using System.Threading.Tasks;
using SDKBase;

namespace Star.LauncherCore {
    public class SDKLogoutNotify : BaseNotify {
    }
    
    public class SDKLogoutReq : BaseReq<BaseResp> {
        protected override async Task<BaseResp> ExecInner() {
            var game = GameDepository.GetDefault();
            if (game != null && game.isRunning) {
                CommonUtil.SendError("账号异常退出，请退出游戏重新登录!", 1, SDKMsgConfig.E_ErrorType.normal);
            }
            Singleton<MessageDispatcher>.Instance().SendMessage("LogoutSuccess");
            return new BaseResp();
        }
    }
}
