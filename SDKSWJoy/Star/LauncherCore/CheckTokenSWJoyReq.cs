/*
 * Answers a token check from the locally stored login time alone, with no network call. The token
 * is valid while its last time plus its expiry duration is still ahead of the current millisecond
 * clock.
 */
using System.Threading.Tasks;
using GameLibLitJson;
using SDKBase;

namespace Star.LauncherCore
{
    public class CheckTokenSWJoyReq : BaseReq<DownLoadCheckTokenResp>
    {
        public string data = "";

        protected override async Task<DownLoadCheckTokenResp> ExecInner()
        {
            DownLoadCheckTokenResp resp = new DownLoadCheckTokenResp();
            resp.isCheck = true;
            //检查有效期是否过期
            if (SDKBase.Singleton<MyUser>.Instance().tokenLastTime + SDKBase.Singleton<MyUser>.Instance().tokenExpireDuration > CommonUtil.GetTimeMillSeconds())
            {
                // Example: a last time of 1000 plus a duration of 500 gives 1500, so a clock of
                // 1400 succeeds and enables play, while 1500 or later gives CheckTokenError.
                resp.code = EErrorCode.Success;
                EVLELIX.Instance().SetCanGame(true);
            }
            else
            {
                EVLELIX.Instance().SDKLog(string.Format("token过期 需要重新登录 lastTime = {0}", SDKBase.Singleton<MyUser>.Instance().tokenLastTime) );
                resp.code = EErrorCode.CheckTokenError;
            }
            return resp;
        }
    }
}
