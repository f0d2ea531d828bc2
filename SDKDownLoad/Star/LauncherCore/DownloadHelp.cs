/*
 * Bridges launcher requests to the SDK login flow. Init registers every BaseReq-derived type in
 * this assembly for extra acknowledgement messages, and AddExtraAckMsg can add more types later.
 * SDKGetToken exchanges login arguments for a LoginResultNotify, reports the outcome as an
 * analytics event through ReportLogic and HttpUtil, and broadcasts CheckTokenSuccess when the
 * check succeeds.
 */
using System;
using System.Threading.Tasks;
using SDKBase;
using GameLibLitJson;
using System.Linq;
using System.Collections.Generic;

namespace Star.LauncherCore {
    public class DownLoadCheckTokenResp : BaseResp {
        public string token;
        public string userID;
        public string sdkUserID;
        public string sdkToken;
        public string extra = "";
        public bool isCheck = false;
    }
    public static class DownloadHelp {
        private static IGame game;
        
        public static void Init() {
            Logger.Info("DownloadHelp Init");
            // Any BaseReq-derived type added to this assembly is registered automatically, with no
            // list to update.
            APIService.RequireExtraAckMessage(typeof(DownloadHelp).Assembly.GetTypes().Where(x => typeof(BaseReq).IsAssignableFrom(x)).ToList());
        }
        
        public static void AddExtraAckMsg(IEnumerable<Type> extraTypes) {
            Logger.Info("DownloadHelp AddExtraAckMsg");
            // A null sequence is ignored rather than passed on.
            if(extraTypes == null) {
                return;
            }
            APIService.RequireExtraAckMessage(extraTypes);
        }
        
        public static bool IsGameRun() {
            
            // Re-reads the default game on every call, so the cached field always reflects the
            // latest lookup.
            game = GameDepository.GetDefault();
            if (game == null) {
                return false;
            }
            return game.isRunning;
        }
        
        public static async Task<LoginResultNotify> SDKGetToken(string args) {
            var resultNotify = new LoginResultNotify();
            try {
                // Starts as a failure, so any early return or caught exception reports
                // E_TOKEN_CHECK_ERROR unless a later step changed it.
                resultNotify.code = EErrorCode.E_TOKEN_CHECK_ERROR;
                var httpData = await HttpLogic.GetToken(args);
                // A cooling response short-circuits with E_LOGIN_CHECK_ING and sends no report.
                if (httpData != null && httpData.isCooling) {
                    resultNotify.code = EErrorCode.E_LOGIN_CHECK_ING;
                    return resultNotify;
                }
                // A null response casts to null and takes the failure branch; a response of
                // another type throws here and lands in the catch.
                var loginData = (LoginData)httpData;
                if(loginData != null && loginData.isSuccess) {
                    var reportData = await ReportLogic.GetPublicArgs();
                    reportData["account_id"] = loginData.userID;
                    reportData["account_num"] = "";
                    reportData["channel_account_id"] = loginData.sdkUserID;
                    reportData["phone"] = "unknow";
                    reportData["generic_enum"] = "unknow";
                    reportData["status"] = "unknow";
                    HttpUtil.ReportThink("", ReportLogic.GetReportData("sdk_login",  reportData));
                    
                    
                    resultNotify.code = EErrorCode.E_OK;
                    // Anti-addiction overrides E_OK by error code: 1001 gives E_NO_ACTION, 1002
                    // gives E_NOT_STRENGTHENED, and anything else gives E_TOKEN_CHECK_ERROR. The
                    // token fields and the CheckTokenSuccess message still follow in every case.
                    if (loginData.isAntiAddict) {
                        switch (loginData.errorCode) {
                            case "1001":
                                resultNotify.code = EErrorCode.E_NO_ACTION;
                                break;
                            case "1002" :
                                resultNotify.code = EErrorCode.E_NOT_STRENGTHENED;
                                break;
                            default:
                                resultNotify.code = EErrorCode.E_TOKEN_CHECK_ERROR;
                                break;
                        }
                    }
                    
                    resultNotify.token = loginData.token;
                    resultNotify.sdkUserID = loginData.sdkUserID;
                    resultNotify.userID = loginData.userID;
                    resultNotify.sdkToken = loginData.sdkToken;
                    // extra echoes the raw request arguments back to the caller.
                    resultNotify.extra = args;
                    Singleton<MessageDispatcher>.Instance().SendMessage("CheckTokenSuccess");
                } else {
                    resultNotify.errorMsg = "获取融合token失败";
                     var reportData = await ReportLogic.GetPublicArgs();
                    reportData["generic_enum"] = "unknow";
                    reportData["status"] = -1;
                    reportData["error_code"] = "unknow";
                    reportData["error_message"] = resultNotify?.errorMsg ?? "unknow";
                    reportData["log_info"] = "unknow";
                    HttpUtil.ReportThink("", ReportLogic.GetReportData("sdk_login_fail",  reportData));
                    resultNotify.code = EErrorCode.E_TOKEN_CHECK_ERROR;
                    
                }
                return resultNotify;
            }catch (System.Exception e) {
                SDKBase.Singleton<EVLELIX>.Instance().SDKError("GetToken fail:" + e.Message);
                // code keeps the value it had at the time of the throw; the message carries the
                // exception text.
                resultNotify.errorMsg = "获取融合token失败:" + e.Message;
                return resultNotify;
            }
        }
    }
}
