/*
 * Exchanges a login code for a token through HttpLogic.GetToken and packages the outcome in a
 * LoginCodeResp. The response starts as a login failure and becomes Success only when the call
 * returns a successful LoginData. A cooling-down result maps to its own error code.
 */
using SDKBase;
using System;
using System.Threading.Tasks;

namespace Star.LauncherCore 
{
    public class LoginCodeReq : BaseReq<LoginCodeResp>
    {
        public string code;
        /// <summary>
        /// 执行业务逻辑，返回业务的结果
        /// </summary>
        protected override async Task<LoginCodeResp> ExecInner()
        {
            var resp = new LoginCodeResp();
            // Failure is the default, so an empty code, a null result or a non-LoginData result
            // all return Error_Login_Fail unchanged.
            resp.code = EErrorCode.Error_Login_Fail;
            if (!string.IsNullOrEmpty(code))
            {
                var httpData = await HttpLogic.GetToken(code);
                // The cooling check runs before the cast and returns early, so no error is logged
                // through SDKError for this case.
                if (httpData != null && httpData.isCooling)
                {
                    resp.code = EErrorCode.Error_IdCard_Too_Many;
                    return resp;
                }
                // The 'as' cast gives null when the result is not a LoginData, which sends control
                // to the error branch.
                LoginData loginData = httpData as LoginData;
                if (loginData != null && loginData.isSuccess)
                {
                    Logger.Info("GetToken success");
                    resp.code = EErrorCode.Success;
                    resp.token = loginData.token;
                    resp.userID = loginData.userID;
                    resp.sdkUserID = loginData.sdkUserID;
                }
                else
                {
                    SDKBase.Singleton<EVLELIX>.Instance().SDKError("LoginCodeReq GetToken Error");
                }

            }

            return resp;
        }
    }

    public class LoginCodeResp : BaseResp 
    {
        public string token;
        public string userID;
        public string sdkUserID;
        //是否防沉迷 true:是防沉迷数据 false:正常游戏时长
        public bool fcm;

        /// <summary>
        /// 实名认证状态
        /// </summary>
        public int cardState;
    }
}
