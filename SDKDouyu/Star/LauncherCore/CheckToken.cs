/*
 * Request handler that exchanges either an access token or a login code for login data via
 * HttpLogic.GetToken, stores it in MyUser and maps it to a response code. That code decides
 * through SetCanGame whether play is allowed, and the adult check starts on success. A
 * customer-service URL is filled in when kf_url and kf_game_id are given.
 */
using GameLibLitJson;
using System;
using System.Threading.Tasks;

namespace Star.LauncherCore
{
    /// <summary>
    /// When both sdkToken and code are set, sdkToken is used and code is ignored.
    /// </summary>
    public class CheckDouyuTokenReq : BaseReq<CheckDouyuTokenResp>
    {
        public string sdkToken = "";
        private SDKBase.LoginData loginData = null;
        public string code = "";

        public string kf_url;
        public int kf_game_id;

        protected override async Task<CheckDouyuTokenResp> ExecInner()
        {
            JsonData jsonData = new JsonData();
            CheckDouyuTokenResp resp = new CheckDouyuTokenResp();
            // Stays TokenNotFoundSdk when neither sdkToken nor code is set or no LoginData comes
            // back.
            resp.code = EErrorCode.TokenNotFoundSdk;
            resp.isCheck = true;
            if (!string.IsNullOrEmpty(sdkToken))
            {
                // type 2 exchanges an existing access token; the code branch below uses type 1,
                // the same type SDKDouyu sends at login.
                jsonData["type"] = 2;
                jsonData["accessToken"] = sdkToken;
                SDKBase.HttpBaseData httpData = await SDKBase.HttpLogic.GetToken(jsonData.ToJson());
                
                // A cooling response returns at once, so SetCanGame and the service URL below are
                // skipped.
                if (httpData != null && httpData.isCooling)
                {
                    resp.code = EErrorCode.TokenCooling;
                    return resp;
                }
                // as yields null when the response is not LoginData, which leads to the error
                // branch below.
                loginData = httpData as SDKBase.LoginData;
            }
            else if (!string.IsNullOrEmpty(code))
            {
                jsonData["type"] = 1;
                jsonData["code"] = code;
                SDKBase.HttpBaseData httpData = await SDKBase.HttpLogic.GetToken(jsonData.ToJson());
                if (httpData != null && httpData.isCooling)
                {
                    resp.code = EErrorCode.TokenCooling;
                    return resp;
                }
                loginData = httpData as SDKBase.LoginData;
            }
            if (loginData != null)
            {
                Logger.Info("GetToken:" + loginData.token + " ");
                resp.token = loginData.token;
                resp.userID = loginData.userID;
                resp.sdkUserID = loginData.sdkUserID;
                // A supplied sdkToken overrides the server's and is written into loginData before
                // storing, so later readers of MyUser, such as DouyuLogic, sign with it.
                if (string.IsNullOrEmpty(sdkToken))
                {
                    resp.sdkToken = loginData.sdkToken;
                }
                else
                {
                    resp.sdkToken = sdkToken;
                    loginData.sdkToken = sdkToken;
                }
                SDKBase.Singleton<SDKBase.MyUser>.Instance().SetLoginData(loginData);
                if (loginData.isSuccess)
                {
                    resp.code = EErrorCode.TokenSuccess;
                }

                // These checks run after the success check and can replace TokenSuccess; they also
                // apply when isSuccess is false.
                if (loginData.realNameInfo != null && loginData.isAntiAddict)
                {
                    if (loginData.realNameInfo.realNameType == 0) //未实名
                    {
                        resp.code = EErrorCode.TokenNeedRealName;
                    }
                    else if (loginData.realNameInfo.realNameType < 5) //未成年
                    {
                        resp.code = EErrorCode.TokenRealNameForAdult;
                    }
                }
            }
            else
            {
                SDKBase.Singleton<SDKBase.EVLELIX>.Instance().SDKError("CheckDouyuTokenReq GetToken Error");
            }

            // Play is enabled only when the final code is TokenSuccess, so a successful login with
            // realNameType 3 still blocks it.
            SDKBase.Singleton<SDKBase.EVLELIX>.Instance().SetCanGame(resp.code == EErrorCode.TokenSuccess);
            if (resp.code == EErrorCode.TokenSuccess)
            {
                SDKBase.Singleton<SDKBase.EVLELIX>.Instance().StartCheckAdult("");
            }
            if (!string.IsNullOrEmpty(kf_url) && kf_game_id != 0)
            {
                // Built only when both values are present; a kf_game_id of 0 counts as missing.
                resp.kf_url = SDKBase.ServiceLogic.GetServiceUrl(kf_url, 13, kf_game_id);
            }

            return resp;
        }
    }
    public class CheckDouyuTokenResp : BaseResp
    {
        public string token;
        public string sdkToken;
        public string userID;
        public string sdkUserID;
        public string kf_url;
        public bool isCheck = false;
    }
}
