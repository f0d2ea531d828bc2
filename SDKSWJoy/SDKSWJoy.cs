/*
 * Adapts the launcher's download SDK base to one login and payment channel. It returns a login
 * page address and turns the login redirect's query string into a token request. It reports login
 * and checkout events, and builds a payment page address from a server-issued QR code. Init
 * subscribes three message handlers that Destroy removes. Two of those handlers overwrite the
 * shared payUrl field that Pay reads, so a new pay URL affects only payments made after it
 * arrives.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using SDKBase;
using Star.LauncherCore;
using GameLibLitJson;

namespace SDKSWJoy
{
    public class SDKSWJoy : EVLELIXDownLoadBase  
    {
        /// <summary>
        /// Default payment page, replaced at runtime by SetChannelParam or SetSWPayUrl, whichever
        /// ran last.
        /// </summary>
        public string payUrl = "https://launch.example/rhtest/index0323pay.html";

        public int code = 0;

        public LoginData loginData = null;


        public override void Init()
        {
            base.Init();
            // Each registration is paired with an unregistration in Destroy using the same message
            // type and method group.
            Star.LauncherCore.Singleton<MessageDispatcher>.Instance().RegisterMessageHandler(MessageType.LoginSuccess, LoginSuccess);
            Star.LauncherCore.Singleton<MessageDispatcher>.Instance().RegisterMessageHandler(MessageType_SW.SetSWPayUrl, SetSWPayUrl);
            Star.LauncherCore.Singleton<MessageDispatcher>.Instance().RegisterMessageHandler("SetChannelParam", SetChannelParam);
            EVLELIX.Instance().SDKLog("RegisterMessageHandler SetChannelParam");
        }


        public override void Destroy()
        {
            base.Destroy();
            Star.LauncherCore.Singleton<MessageDispatcher>.Instance().UnRegisterMessageHandler(MessageType.LoginSuccess, LoginSuccess);
            Star.LauncherCore.Singleton<MessageDispatcher>.Instance().UnRegisterMessageHandler(MessageType_SW.SetSWPayUrl, SetSWPayUrl);
            Star.LauncherCore.Singleton<MessageDispatcher>.Instance().UnRegisterMessageHandler("SetChannelParam", SetChannelParam);
        }


        void SetChannelParam(string obj)
        {
            try
            {
                EVLELIX.Instance().SDKLog("SetChannelParam obj:" + obj);

                JsonData jsonData = JsonMapper.ToObject(obj);
                // Both levels are checked, so parameters without the nested pay entry leave payUrl
                // unchanged, and malformed JSON is only logged by the catch.
                if (jsonData.ContainsKey("shunwangParam") && jsonData["shunwangParam"].ContainsKey("shunwangPay"))
                {
                    payUrl = jsonData["shunwangParam"]["shunwangPay"].ToString();
                }
            }
            catch (Exception e)
            {
                EVLELIX.Instance().SDKError("SetChannelParam fail:" + e.Message + "\n" + obj);
            }
        }

        void SetSWPayUrl(string url)
        {
             payUrl = url;
        }

        void LoginSuccess(string obj)
        {
            // Parses a query string such as "code=abc&state=1" and keeps only the code pair.
            // Splitting at the first '=' keeps values that contain '=', so "code=a=b" yields
            // "a=b". A later code pair overwrites an earlier one.
            string[] codeArr = obj.Split('&');
            JsonData jsonData = new JsonData();
            for (int i = 0; i < codeArr.Length; i++)
            {
                string[] strArr = codeArr[i].Split(new[] { '=' }, 2);
                if (strArr.Length == 2 && strArr[0] == "code")
                {
                    jsonData["code"] = strArr[1];
                }
            }
            // The handler returns before the token exchange finishes, and the outcome reaches
            // listeners only through APIService.Notify at the end.
            Task.Run(async () =>
            {
                var resultNotify = new LoginResultNotify();
                // Starts as a failure, so a redirect with no code makes no request and goes
                // straight to the failure report.
                resultNotify.code = EErrorCode.LoginFailed;
                if (jsonData.ContainsKey("code"))
                {
                    HttpBaseData httpData = await HttpLogic.GetToken(jsonData.ToJson());
                    // A cooling response is recorded as an HTTP login failure unless the same
                    // response also reports success.
                    if ( httpData != null && httpData.isCooling)
                    {
                        resultNotify.code = EErrorCode.HttpLoginFailed;
                    }
                    LoginData loginData = (LoginData)httpData;
                    if (loginData != null && loginData.isSuccess)
                    {
                        Logger.Info("GetToken success");
                        EVLELIX.Instance().SetCanGame(true);
                        resultNotify.code = EErrorCode.Success;

                        resultNotify.token = loginData.token;
                        resultNotify.userID = loginData.userID;
                        resultNotify.sdkUserID = loginData.sdkUserID;

                        JsonData reportData = await ReportLogic.GetPublicArgs();
                        reportData["account_id"] = loginData.userID;
                        reportData["account_num"] = "";
                        reportData["channel_account_id"] = loginData.sdkUserID;
                        reportData["phone"] = "unknow";
                        reportData["generic_enum"] = "unknow";
                        reportData["status"] = "unknow";
                        HttpUtil.ReportThink("", ReportLogic.GetReportData("sdk_login", reportData));
                    }
                    else
                    {
                        EVLELIX.Instance().SDKError("GetToken Error");
                    }
                }
                // Any non-success outcome, including a missing code, sends the login-failure event
                // before listeners are notified.
                if (resultNotify.code != EErrorCode.Success)
                {
                    //sdk_login_fail
                    JsonData reportData = await ReportLogic.GetPublicArgs();
                    reportData["generic_enum"] = "unknow";
                    reportData["status"] = -1;
                    reportData["error_code"] = "unknow";
                    reportData["error_message"] = "unknow";
                    reportData["log_info"] = "unknow";
                    HttpUtil.ReportThink("", ReportLogic.GetReportData("sdk_login_fail", reportData));
                    EVLELIX.Instance().SetCanGame(false);
                }

                EVLELIX.Instance().SetCanGame( resultNotify.code == EErrorCode.Success);

                await APIService.Notify(resultNotify);
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Sends the login-start report in the background and immediately returns the OAuth
        /// address, which ends with an empty redirectUri parameter.
        /// </summary>
        public override string ShowLogin()
        {
            base.ShowLogin();
            Task.Run(async () =>
            {
                //sdk_login_start
                JsonData reportData = await ReportLogic.GetPublicArgs();
                reportData["generic_enum"] = "unknow";
                reportData["status"] = -1;
                HttpUtil.ReportThink(reportUrl, ReportLogic.GetReportData("sdk_login_start", reportData));
            }).ConfigureAwait(false);
            return "https://gamesite.swjoy.com/oauth2/3587/?redirectUri=";
        }


        /// <summary>
        /// Reports checkout start, then requests an order. It returns a payment URL only for a
        /// successful order with a non-empty QR code, and an empty string otherwise. Example: money
        /// 600 reports charging_money 6, and qrCode "\"q1\"" returns payUrl +
        /// "?qrcode=q1&amp;money=600".
        /// </summary>
        public override async Task<string> Pay(SDKMsgConfig.PayInfo info)
        {
            //sdk_initiated_checkout
            JsonData reportData = await ReportLogic.GetPublicArgs();
            reportData["charging_money"] = info.money / 100f;
            reportData["charging_money_type"] = "CNY";
            reportData["game_order_id"] = info.gameOrderID;
            reportData["channel_order_id"] = "unknow";
            reportData["pay_order_id"] = "unknow";
            reportData["product_id"] = info.productID;
            HttpUtil.ReportThink("", ReportLogic.GetReportData("sdk_initiated_checkout", reportData));
            OrderData orderData = await HttpLogic.GetOrderID(info);
            if (orderData != null && orderData.isSuccess)
            {
                if ( !string.IsNullOrEmpty( orderData.qrCode ))
                {
                    return payUrl + "?qrcode=" + orderData.qrCode.Replace("\"", "") + "&money=" + string.Format("{0}", info.money);
                }
            }
            return "";
        }



        public override IEnumerable<Type> GetExtraAckMsg()
        {
            // Collects every type in this assembly that is assignable to BaseReq.
            return typeof(SDKSWJoy).Assembly.GetTypes().Where(x => typeof(BaseReq).IsAssignableFrom(x)).ToList();
        }
    }
}
