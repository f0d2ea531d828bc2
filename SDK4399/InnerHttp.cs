using Star.LauncherCore;
using GameLibLitJson;
using RestSharp;
using SDKBase;
using System;
using System.Threading.Tasks;

namespace SDK4399
{
    /// <summary>
    /// 直接内部客户端请求登录服验证token
    /// </summary>
    public static class G4399HttpLogic
    {
        /// <summary>
        /// 登录
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public static async Task<LoginResultNotify> GetToken(string args)
        {
            LoginResultNotify resultNotify = new LoginResultNotify();
            try
            {
                resultNotify.code = EErrorCode.eErrorCode_CheckTokenFail;

                HttpBaseData httpData = await HttpLogic.GetToken(args);

                if (httpData != null && httpData.isCooling)
                {
                    resultNotify.code = EErrorCode.eErrorCode_CheckTokenCooling;
                    return resultNotify;
                }

                // 直接转换
                LoginData loginData = (LoginData)httpData;

                if (loginData != null && loginData.isSuccess)
                {
                    EVLELIX.Instance().SDKLog("GetToken: success", false);

                    JsonData reportData = await ReportLogic.GetPublicArgs();
                    reportData["account_id"] = loginData.userID;
                    reportData["account_num"] = "";
                    reportData["channel_account_id"] = loginData.sdkUserID;
                    reportData["phone"] = "unknow";
                    reportData["generic_enum"] = "unknow";
                    reportData["status"] = "unknow";

                    HttpUtil.ReportThink("", ReportLogic.GetReportData("sdk_login", reportData, false));

                    resultNotify.code = EErrorCode.eErrorCode_CheckTokenSuccess;
                    resultNotify.token = loginData.token;
                    resultNotify.sdkUserID = loginData.sdkUserID;
                    resultNotify.userID = loginData.userID;
                    resultNotify.extra = args;
                    userName = loginData.sdkUserName;
                }
            }
            catch (Exception e)
            {
                EVLELIX.Instance().SDKError("GetToken fail:" + e.Message);
                MessageDispatcher.Instance().SendMessage("CheckTokenSuccess", "");
            }

            return resultNotify;
        }

        public static string userName = "";
    }
}
