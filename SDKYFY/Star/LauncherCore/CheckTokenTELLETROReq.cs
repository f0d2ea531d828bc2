/*
 * Checks a login payload through HttpLogic.GetToken and stores any returned LoginData in MyUser.
 * It sets the response code from the success flag and then from the anti-addiction real-name
 * state. The final code sets whether play is allowed, and a success also starts the adult check.
 */
using GameLibLitJson;
using SDKBase;
using System;
using System.Threading.Tasks;

namespace Star.LauncherCore
{
    public class CheckTokenTELLETROReq : BaseReq<DownLoadCheckTokenResp>
    {
        public string data = "";
        protected override async Task<DownLoadCheckTokenResp> ExecInner()
        {
            var resp = new DownLoadCheckTokenResp();

            resp.code = EErrorCode.Error_Login_Fail;
            // isCheck is set on every path, including the failures.
            resp.isCheck = true;
            var httpData = await HttpLogic.GetToken(data);
            if (httpData != null && httpData.isCooling)
            {
                resp.code = EErrorCode.Error_IdCard_Too_Many;
                // This early return skips SetCanGame and StartCheckAdult.
                return resp;
            }
            LoginData loginData = httpData as LoginData;
            // The token fields and the stored login data are filled in even when isSuccess is
            // false.
            if (loginData != null)
            {
                Logger.Info("GetToken success");
                resp.token = loginData.token;
                resp.userID = loginData.userID;
                resp.sdkUserID = loginData.sdkUserID;
                resp.sdkToken = loginData.sdkToken;

                SDKBase.Singleton<MyUser>.Instance().SetLoginData(loginData);
                if (loginData.isSuccess)
                {
                    resp.code = EErrorCode.Success;
                }
                // Anti-addiction overrides the code. No realNameInfo means failure, type 0 means
                // not registered and any type below 5 means not adult. For example, type 3 gives
                // Error_IdCard_No_Adult even after Success, while type 5 or above leaves the code
                // as it was.
                if (loginData.isAntiAddict)
                {
                    if (loginData.realNameInfo == null)
                    {
                        resp.code = EErrorCode.Error_Login_Fail;
                    }
                    else if (loginData.realNameInfo.realNameType == 0)
                    {
                        resp.code = EErrorCode.Error_IdCard_No_Register;
                    }
                    else if (loginData.realNameInfo.realNameType < 5)
                    {
                        resp.code = EErrorCode.Error_IdCard_No_Adult;
                    }
                }
            }
            else
            {
                SDKBase.Singleton<EVLELIX>.Instance().SDKError("CheckDouyuTokenReq GetToken Error");
            }

            // Play is allowed only for a final Success, so every override above also blocks play.
            SDKBase.Singleton<EVLELIX>.Instance().SetCanGame(resp.code == EErrorCode.Success);
            if (resp.code == EErrorCode.Success)
            {
                SDKBase.Singleton<EVLELIX>.Instance().StartCheckAdult("");
            }

            return resp;
        }
    }
}
