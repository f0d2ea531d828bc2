/*
 * Handles a login request that carries an authorization code. It exchanges the code for a token
 * over HTTP, copies the user identifiers into the response and sends login telemetry. It mirrors
 * the LoginSuccess handler in SDKFeihuo, with three differences: it passes the raw code instead of
 * a JSON object, returns the response to its caller instead of notifying, and returns at once on
 * cooling without a failure report.
 */
using GameLibLitJson;
using SDKBase;
using System;
using System.Threading.Tasks;
namespace Star.LauncherCore
{
    public class LoginCodeFeihuoReq : BaseReq<LoginCodeFeihuoResp>
    {
        public string code;
        protected override async Task<LoginCodeFeihuoResp> ExecInner()
        {
            var resp = new LoginCodeFeihuoResp();
            // Defaults to InValidToken, so a null or empty code skips the exchange and ends as a
            // reported failure.
            resp.code = EErrorCode.InValidToken;
            if (!string.IsNullOrEmpty(code))
            {
                var httpData = await HttpLogic.GetToken(code);
                if (httpData != null && httpData.isCooling)
                {
                    resp.code = EErrorCode.sdk_CD_ing;
                    // Because of this early return, a cooling response never sends sdk_login_fail.
                    return resp;
                }
                // Any other response that is not a successful LoginData keeps InValidToken.
                var loginData = httpData as LoginData;
                if (loginData != null && loginData.isSuccess)
                {
                    Logger.Info("GetToken: ok ");
                    resp.code = EErrorCode.Success;
                    resp.token = loginData.token;
                    resp.userID = loginData.userID;
                    resp.sdkUserID = loginData.sdkUserID;

                    JsonData reportData = await ReportLogic.GetPublicArgs();
                    reportData["account_id"] = loginData.userID;
                    reportData["account_num"] = "";
                    reportData["channel_account_id"] = loginData.sdkUserID;
                    reportData["phone"] = "unknow";
                    reportData["generic_enum"] = "unknow";
                    reportData["status"] = "unknow";
                    HttpUtil.ReportThink("", ReportLogic.GetReportData("sdk_login", reportData, false));
                }
                else
                {
                    EVLELIX.Instance().SDKError("GetToken Error");
                }
            }
            // Reached for a missing code or a failed exchange, since success has already sent
            // sdk_login.
            if (resp.code != EErrorCode.Success)
            {
                JsonData reportData = await ReportLogic.GetPublicArgs();
                reportData["generic_enum"] = "unknow";
                reportData["status"] = -1;
                reportData["error_code"] = "unknow";
                reportData["error_message"] = "unknow";
                reportData["log_info"] = "unknow";
                HttpUtil.ReportThink("", ReportLogic.GetReportData("sdk_login_fail", reportData, false));
            }

            return resp;
        }
    }

    /// <summary>
    /// Token and identifiers are filled only on success. fcm and cardState are not set in this code
    /// and keep their defaults, false and 0.
    /// </summary>
    public class LoginCodeFeihuoResp : BaseResp
    {
        public string token;
        public string userID;
        public string sdkUserID;
        public bool fcm;
        public int cardState;
    }
}
