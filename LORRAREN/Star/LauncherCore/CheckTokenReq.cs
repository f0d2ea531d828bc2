/*
 * Runs the launcher's token check and builds a CheckTokenResp from it. It first clears the
 * adult-check and real-name state, and it stops at once unless the configured channel maps to the
 * LORRAREN DLL. A scan-login JSON that contains scanCodeType is parsed here into login data and
 * under-age lock codes. Otherwise, when userid, timestamp and sign are all set, the token is
 * fetched over HTTP, and the adult-state and anti-addiction lookups that follow can replace the
 * success code. Both paths end the same way: they pick the customer-service URL, let the game
 * start only on SUCCESS, and queue the scan and channel values as game launch arguments.
 */
using GameLibLitJson;
using SDKBase;
using SDKDownLoad;
using LORRAREN;
using System;
using System.Threading;
using System.Threading.Tasks;
using static SDKBase.HttpLogic;

namespace Star.LauncherCore
{
    public class CheckTokenReq : BaseReq<CheckTokenResp>
    {
        /// <summary>
        /// The caller fills these inputs before the request runs, and the HTTP token path needs
        /// userid, timestamp and sign all non-empty.
        /// </summary>
        public string userid;
        public string timestamp;
        public string sign;
        public string token;
        public string realNameId;
        public string sdkData;
        public string scanLogin;
        public string kf_url;
        public int kf_game_id;
        public bool is_xjsj;
        /// <summary>
        /// These two fields are cleared at the start of each run and filled only by a scan login,
        /// and both are always written into the launch arguments, so a plain login passes empty
        /// strings.
        /// </summary>
        private string scanCodeType = "";
        private string qrcodeLoginExt = "";
        protected override async Task<CheckTokenResp> ExecInner()
        {
            // Any running adult check and the previous real-name state are torn down before
            // anything is decided for this run.
            Singleton<EVLELIX>.Instance().TraceError("get_token_start");
            Singleton<EVLELIX>.Instance().StopCheckAdult();
            JTRealNameLogic.Destroy();
            scanCodeType = "";
            qrcodeLoginExt = "";
            CheckTokenResp resp = new CheckTokenResp();
            // The configured channel sort ID is mapped to a DLL name, and any name other than
            // LORRAREN returns SDK_ERROR at once, skipping the login work, SetCanGame and the
            // launch arguments.
            string dllName = Singleton<EVLELIX>.Instance().GetDllNameByChannelSort(Singleton<EVLELIX>.Instance().GetConfChannelSortID());
            if ("LORRAREN" != dllName)
            {
                Singleton<EVLELIX>.Instance().SDKError("当前渠道" + dllName + ",不支持调用CheckToken", true);
                resp.code = EErrorCode.SDK_ERROR;
                return resp;
            }
            // Parsing sdkData is best-effort: a failure is only logged, and a null result leaves
            // the stored real-name data unchanged.
            try
            {
                Singleton<EVLELIX>.Instance().SDKLog("sdkData = " + sdkData,false);
                RealNameData realName = JsonMapper.ToObject<RealNameData>(sdkData);
                if (realName != null)
                {
                    Singleton<MyUser>.Instance().JTRealName = realName;
                }
            }
            catch (Exception e)
            {
                Singleton<EVLELIX>.Instance().SDKError("RealNameData fail:" + e.Message, true);
            }
            // The code starts at SDK_ERROR, so every path that does not set success on purpose
            // reports an error, including a request with neither scan data nor userid.
            resp.code = EErrorCode.SDK_ERROR;
            bool isScanLogin = false;
            JsonData scanJson = new JsonData();
            // A scanLogin made only of whitespace counts as absent.
            if (!string.IsNullOrEmpty(scanLogin) && scanLogin.Trim() != "")
            {
                LoginData loginData = new LoginData();
                Singleton<EVLELIX>.Instance().SDKLog(string.Format("scanLogin length = {0}", scanLogin.Length),false);
                try
                {
                    scanJson = JsonMapper.ToObject(scanLogin);
                    // Only the presence of scanCodeType marks a scan login, and the flag is also
                    // stored on HttpLogic and keeps the HTTP token path below from running.
                    isScanLogin = scanJson.ContainsKey("scanCodeType");
                    HttpLogic.isScanLogin = isScanLogin;
                    if (isScanLogin)
                    {
                        // Success is set early and is lowered later only by the under-age checks
                        // or by an exception caught below.
                        resp.code = EErrorCode.SUCCESS;
                        loginData.isSuccess = true;
                        if (scanJson.ContainsKey("token"))
                        {
                            loginData.token = scanJson["token"].ToString();
                            resp.token = scanJson["token"].ToString();
                        }
                        if (scanJson.ContainsKey("userId"))
                        {
                            loginData.userID = scanJson["userId"].ToString();
                            resp.userID = scanJson["userId"].ToString();
                        }
                        // If userGetTokenDTO is missing or not an object, the top-level token and
                        // userId read above stay in both loginData and resp.
                        if (scanJson.ContainsKey("userGetTokenDTO") && scanJson["userGetTokenDTO"].IsObject)
                        {
                            if (scanJson["userGetTokenDTO"].ContainsKey("antiAddictInfo"))
                            {
                                try
                                {
                                    loginData.antiAddictInfo = JsonMapper.ToObject<AntiAddictInfo>(scanJson["userGetTokenDTO"]["antiAddictInfo"].ToJson());
                                }
                                catch (Exception e)
                                {
                                    Singleton<EVLELIX>.Instance().SDKError("antiAddictParam fail : " + e.Message, true);
                                    Singleton<MyUser>.Instance().AntiAddict = null;
                                }
                            }
                            else
                            {
                                Singleton<EVLELIX>.Instance().SDKError("取不到antiAddictInfo", true);
                            }

                            if (scanJson["userGetTokenDTO"].ContainsKey("realNameInfo"))
                            {
                                try
                                {
                                    loginData.realNameInfo = JsonMapper.ToObject<RealNameInfo>(scanJson["userGetTokenDTO"]["realNameInfo"].ToJson());
                                }
                                catch (Exception e)
                                {
                                    Singleton<EVLELIX>.Instance().SDKError("antiAddictParam fail : " + e.Message, true);
                                    Singleton<MyUser>.Instance().AntiAddict = null;
                                }
                            }
                            else
                            {
                                Singleton<EVLELIX>.Instance().SDKError("取不到realNameInfo", true);
                            }
                            // When the DTO is present its values overwrite the top-level token and
                            // userId with an empty-string fallback, so a DTO without a token
                            // clears the token read above.
                            loginData.token = CommonUtil.GetValueInJson(scanJson["userGetTokenDTO"], "token", "");
                            loginData.userID = CommonUtil.GetValueInJson(scanJson["userGetTokenDTO"], "userID", "");
                            loginData.sdkUserName = CommonUtil.GetValueInJson(scanJson["userGetTokenDTO"], "username", "");
                            // sdkToken comes from the outer JSON, not from the DTO.
                            loginData.sdkToken = CommonUtil.GetValueInJson(scanJson, "pcChannelToken", "");

                            resp.userID = CommonUtil.GetValueInJson(scanJson["userGetTokenDTO"], "userID", "");
                            resp.token = CommonUtil.GetValueInJson(scanJson["userGetTokenDTO"], "token", "");

                            scanCodeType = CommonUtil.GetValueInJson(scanJson, "scanCodeType", "");
                            qrcodeLoginExt = scanJson.ToJson();

                            Singleton<EVLELIX>.Instance().GetCurConfig().realChannelSortId = CommonUtil.GetValueInJson(scanJson, "channelSortId", "");
                            // A missing channelID parses the default -1 into realChannelId, while
                            // a value that is present but not numeric makes TryParse store 0.
                            string realChannelID = CommonUtil.GetValueInJson(scanJson, "channelID", "-1");
                            int.TryParse(realChannelID, out Singleton<EVLELIX>.Instance().GetCurConfig().realChannelId);

                            // These JTHttpLogic statics keep the scan context for later calls, and
                            // each one falls back to 0 or an empty string when its key is missing.
                            int.TryParse(CommonUtil.GetValueInJson(scanJson, "masterType", "0"), out JTHttpLogic.masterType);
                            int.TryParse(CommonUtil.GetValueInJson(scanJson, "payScanCodeStatus", "0"), out JTHttpLogic.payScanStatus);
                            int.TryParse(CommonUtil.GetValueInJson(scanJson, "channelID", "0"), out JTHttpLogic.scanChannelId);
                            JTHttpLogic.scanPackage = CommonUtil.GetValueInJson(scanJson, "packageName", "");
                            JTHttpLogic.scanChannelSortId = CommonUtil.GetValueInJson(scanJson, "channelSortId", "");

                            // A server time of 0 is treated as unknown and replaced by the local
                            // clock in milliseconds.
                            long nowTime = Singleton<MyUser>.Instance().ServerTime;
                            if (nowTime == 0)
                            {
                                nowTime = CommonUtil.GetTimeMillSeconds();
                            }
                            // The lock check runs only when both DTO parts parsed and the current
                            // time is past juvenilesLimitLoginTime. In that case realNameType 0
                            // gives UNDERAGE_LOCK, any other value below 5 gives UNDERAGE_BLOCK,
                            // and 5 or above keeps SUCCESS.
                            if (loginData.antiAddictInfo != null && loginData.realNameInfo != null && nowTime > loginData.antiAddictInfo.juvenilesLimitLoginTime)
                            {

                                if (loginData.realNameInfo.realNameType == 0)
                                {
                                    resp.code = EErrorCode.PLAT_UNDERAGE_LOCK_CHECK_TOKEN;
                                }
                                //如果已经实名，且年龄小于16岁 
                                else if (loginData.realNameInfo.realNameType < 5)
                                {
                                    resp.code = EErrorCode.PLAT_UNDERAGE_BLOCK_CHECK_TOKEN;
                                }
                            }
                        }
                        // The adult check starts only when no lock code replaced SUCCESS, but
                        // loginData is stored either way.
                        if (resp.code == EErrorCode.SUCCESS)
                        {
                            Singleton<EVLELIX>.Instance().StartCheckAdult("");
                        }
                        Singleton<MyUser>.Instance().SetLoginData(loginData);
                    }
                    else
                    {
                        // This is not a scan login, so resp stays SDK_ERROR here and the HTTP path
                        // below may still run.
                        Singleton<EVLELIX>.Instance().SDKLog("找不到scanCodeType",false);
                    }
                }
                catch (Exception e)
                {
                    // 扫码数据解析中途失败，不能沿用前面已置上的成功码
                    Singleton<EVLELIX>.Instance().SDKError("scanLogin fail:" + e.Message, true);
                    resp.code = EErrorCode.SDK_ERROR;
                }

            }
            // This path runs only for a non-scan login with userid, timestamp and sign all set;
            // otherwise resp.code keeps what the scan branch or the starting SDK_ERROR left.
            if (!string.IsNullOrEmpty(userid) && !string.IsNullOrEmpty(timestamp) && !string.IsNullOrEmpty(sign) && !isScanLogin)
            {
                JsonData reportData1 = await ReportLogic.GetPublicArgs();
                reportData1["generic_enum"] = "unknow";
                reportData1["status"] = -1;
                HttpUtil.ReportThink("", ReportLogic.GetReportData("sdk_login_start", reportData1));
                // The real channel values are reset to the configured ones, replacing any values a
                // scan login set.
                Singleton<EVLELIX>.Instance().GetCurConfig().realChannelId = Singleton<EVLELIX>.Instance().GetConfChannelID();
                Singleton<EVLELIX>.Instance().GetCurConfig().realChannelSortId = Singleton<EVLELIX>.Instance().GetConfChannelSortID();

                JsonData json = new JsonData();
                json["userid"] = userid;
                json["timestamp"] = timestamp;
                json["sign"] = sign;
                // The request body carries the caller's userid, timestamp, sign and token, with
                // version fixed at 2.
                json["version"] = 2;
                json["token"] = token;
                HttpBaseData httpData = await HttpLogic.GetToken(json.ToJson());
                // A cooling response returns THINK_RATE_LIMIT at once, before SetCanGame and the
                // launch arguments are reached.
                if (httpData != null && httpData.isCooling)
                {
                    resp.code = EErrorCode.THINK_RATE_LIMIT;
                    return resp ;
                }
                // A null httpData is still null after the cast and ends in the failure branch with
                // errorMsg "login null".
                LoginData loginData = (LoginData)httpData;
                if (loginData != null && loginData.isSuccess)
                {
                    JsonData reportData = await ReportLogic.GetPublicArgs();
                    reportData["account_id"] = loginData.userID;
                    reportData["account_num"] = "";
                    reportData["channel_account_id"] = loginData.sdkUserID;
                    reportData["phone"] = "unknow";
                    reportData["generic_enum"] = "unknow";
                    reportData["status"] = -1;
                    HttpUtil.ReportThink("", ReportLogic.GetReportData("sdk_login", reportData));


                    Logger.Info("GetToken success");




                    resp.token = loginData.token;
                    resp.userID = loginData.userID;
                    resp.sdkUserID = loginData.sdkUserID;
                    // sdkToken is set to the caller-supplied token, not the one the server
                    // returned.
                    loginData.sdkToken = token;
                    Singleton<MyUser>.Instance().SetLoginData(loginData);
                    resp.code = EErrorCode.SUCCESS;
                    // A DMP time of 0 falls back to 10, so the timer below first fires after 1000
                    // ms and then every 10 × 1000 = 10000 ms.
                    int dmpTime = JTHttpLogic.GetDmpTime();
                    if (dmpTime == 0)
                    {
                        dmpTime = 10;
                    }
                    // Any earlier timer is destroyed first so that only one periodic under-age
                    // check exists, and each tick checks only while the game is running.
                    if (JTRealNameLogic.time != null)
                    {
                        JTRealNameLogic.Destroy();
                    }
                    JTRealNameLogic.time = new System.Threading.Timer(async delegate (object state)
                    {
                        if (DownloadHelp.IsGameRun())
                        {
                            await JTRealNameLogic.CheckUnderAgeCanGame();
                        }
                    }, "Hello", 1000, dmpTime * 1000);

                    Singleton<EVLELIX>.Instance().SDKLog(string.Format("resp.code1 = {0}", resp.code), false);
                    JTRealNameLogic.adultState = await JTRealNameLogic.GetAdultState();
                    Singleton<EVLELIX>.Instance().SDKLog(string.Format("resp.code2 = {0}", resp.code), false);

                    if (JTRealNameLogic.adultState == -1)                                   //调用接口失败
                    {
                        // On failure the last saved value for this user is read from player prefs
                        // with a default of -1; on success the value is saved under the same key,
                        // JTAdultInfo followed by the user id.
                        int.TryParse(Singleton<EVLELIX>.Instance().GetPlayerPref("JTAdultInfo" + Singleton<MyUser>.Instance().GetLoginData()?.userID, "-1"), out JTRealNameLogic.adultState);
                    }
                    else
                    {
                        Singleton<EVLELIX>.Instance().SavePlayerPref("JTAdultInfo" + Singleton<MyUser>.Instance().GetLoginData()?.userID, JTRealNameLogic.adultState.ToString());
                    }
                    // A value still at -1 here means neither the server nor the saved pref gave a
                    // state.
                    if (JTRealNameLogic.adultState == -1)
                    {
                        resp.code = EErrorCode.PLAT_ADULT_STATE_FAIL_CHECK_TOKEN;
                    }
                    //三方反成瘾
                    var antiaddictData = await JTRealNameLogic.GetAntiAddictReport();
                    Singleton<EVLELIX>.Instance().SDKLog("antiaddictData = " + JsonMapper.ToJson(antiaddictData),false);
                    // A null report or null fields give empty strings in the response.
                    resp.antiAddictState = antiaddictData?.antiAddictState ?? "";
                    resp.antiAddictSource = antiaddictData?.antiAddictSource ?? "";
                    // Any state other than NORMAL, a null report included, locks the login unless
                    // adultState is 0. This runs after the adult-state check, so it overrides that
                    // code.
                    if (antiaddictData?.antiAddictState != "NORMAL" && JTRealNameLogic.adultState != 0)
                    {
                        resp.code = EErrorCode.PLAT_ANTI_ADDICT_LOCK_CHECK_TOKEN;
                    }

                }
                else
                {
                    resp.code = EErrorCode.SDK_ERROR;
                    // errorMsg takes the server message when a LoginData came back.
                    resp.errorMsg = loginData?.message ?? "login null";
                    JsonData reportData = await ReportLogic.GetPublicArgs();
                    reportData["generic_enum"] = "unknow";
                    reportData["status"] = -1;
                    reportData["error_code"] = "unknow";
                    reportData["error_message"] = "unknow";
                    reportData["log_info"] = "unknow";
                    HttpUtil.ReportThink("", ReportLogic.GetReportData("sdk_login_fail", reportData));
                }

            }

            // With is_xjsj set, the caller's kf_url is passed through unchanged. Otherwise
            // GetServiceUrl builds it only when kf_url and kf_game_id are both set, and
            // resp.kf_url stays null if they are not.
            if (is_xjsj)
            {
                resp.kf_url = kf_url;
            }
            else if (!string.IsNullOrEmpty(kf_url) && kf_game_id != 0)
            {
                resp.kf_url = ServiceLogic.GetServiceUrl(kf_url, 19, kf_game_id);
            }
            // Whether the game may start depends only on the final code, so any lock or error code
            // set above blocks it.
            Singleton<EVLELIX>.Instance().SetCanGame(resp.code == EErrorCode.SUCCESS);

            resp.isCheck = true;
            // antiAddictTip is serialized from JTRealNameLogic.tipJson whichever path was taken.
            resp.antiAddictTip = JTRealNameLogic.tipJson.ToJson();

            // The launch arguments always carry the scan fields, empty for a non-scan login,
            // together with both the configured and the current channel IDs.
            JsonData argvJson = new JsonData();
            argvJson["scanCodeType"] = scanCodeType;
            argvJson["qrcodeLoginExt"] = qrcodeLoginExt;
            argvJson["conf_channelid"] = Singleton<EVLELIX>.Instance().GetConfChannelID();
            argvJson["conf_channelsortId"] = Singleton<EVLELIX>.Instance().GetConfChannelSortID();
            argvJson["channel_sort_id"] = Singleton<EVLELIX>.Instance().GetChannelSortID();
            argvJson["channel_id"] = Singleton<EVLELIX>.Instance().GetChannelID();
            GameDepository.GetDefault().AddRunGameArgs(argvJson.ToJson());
            return resp;
        }
    }
}
