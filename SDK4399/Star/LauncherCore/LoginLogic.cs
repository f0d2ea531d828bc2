using GameLibLitJson;
using SDKBase;
using System;
using System.Threading.Tasks;

namespace Star.LauncherCore
{
    public class LoginCode4399Req : BaseReq<LoginCode4399Resp>
    {
        public string username = "";
        public string account = "";
        public string time = "";
        public string flag = "";
        public string cm = "";
        public string site = "";
        public string serverid = "";

        protected override async Task<LoginCode4399Resp> ExecInner()
        {
            LoginCode4399Resp resp = new LoginCode4399Resp();
            try
            {
                resp.code = EErrorCode.eErrorCode_CheckTokenFail;

                GameLibLitJson.JsonData jsonData = new GameLibLitJson.JsonData();
                jsonData["username"] = username;
                jsonData["time"] = time;
                jsonData["cm"] = cm;
                jsonData["site"] = site;
                jsonData["serverid"] = serverid;
                jsonData["account"] = account;
                jsonData["flag"] = flag;

                HttpBaseData httpData = await HttpLogic.GetToken(jsonData.ToJson());

                if (httpData != null && httpData.isCooling)
                {
                    resp.code = EErrorCode.eErrorCode_CheckTokenCooling;
                    return resp;
                }

                // 直接转换
                LoginData loginData = (LoginData)httpData;

                if (loginData != null && loginData.isSuccess)
                {
                    Logger.Info("GetToken: success", false);

                    resp.code = EErrorCode.eErrorCode_CheckTokenSuccess;
                    resp.token = loginData.token;
                    resp.userID = loginData.userID;
                    resp.sdkUserID = loginData.sdkUserID;

                    //监测日志
                    JsonData reportData = await ReportLogic.GetPublicArgs();
                    reportData["account_id"] = loginData.userID;
                    reportData["account_num"] = "";
                    reportData["channel_account_id"] = loginData.sdkUserID;
                    reportData["phone"] = "unknow";
                    reportData["generic_enum"] = "unknow";
                    reportData["status"] = "unknow";

                    HttpUtil.ReportThink("", ReportLogic.GetReportData("sdk_login", reportData, false));
                }
            }
            catch (Exception e)
            {
                Logger.Exception(e, "");
            }
            return resp;
        }
    }

    public class LoginCode4399Resp : BaseResp
    {
        public string token;

        public string userID;

        public string sdkUserID;

        public bool fcm;//记录用户是否是未成年人

        public int cardState;
    }
}
