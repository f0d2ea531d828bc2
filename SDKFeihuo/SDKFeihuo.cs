/*
 * Adapts the launcher's SDK base to a platform that logs in through an authorization page and pays
 * through a QR code. Init loads the launch arguments and subscribes LoginSuccess to the
 * "LoginSuccess" message, and Destroy removes that subscription, so the two calls must be paired.
 * The handler exchanges the returned code for a token on a background task, sends login telemetry
 * and notifies the API service. Pay reports the checkout, fetches an order ID over HTTP and
 * returns a signed QR-code address, or an empty string on failure.
 */
using SDKBase;
using GameLibLitJson;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System;
using System.Text;
using Star.LauncherCore;

namespace SDKFeihuo
{
    public class SDKFeihuo : EVLELIXDownLoadBase
    {
        public int code;
        public LoginData loginData;
        /// <summary>
        /// This secret is appended only to the string that gets hashed in Pay. It never appears
        /// among the fields of the returned address.
        /// </summary>
        private const string key = "YOUR_PAY_SIGN_KEY";

        public override void Init()
        {
            base.Init();
            // Arguments must be parsed here, before any request reads them through
            // FeihuoUtils.GetArgs.
            FeihuoUtils.Init();
            EVLELIX.Instance().SDKLog("Feihuo Init");
            Star.LauncherCore.Singleton<MessageDispatcher>.Instance().RegisterMessageHandler("LoginSuccess", LoginSuccess);
        }

        public override void Destroy()
        {
            base.Destroy();
            // Unregisters the same handler Init registered, so a destroyed instance no longer
            // receives login messages.
            Star.LauncherCore.Singleton<MessageDispatcher>.Instance().UnRegisterMessageHandler("LoginSuccess", LoginSuccess);
        }
        
        void LoginSuccess(string obj)
        {
            // obj is an ampersand-joined string. Only the "code" pair is kept and wrapped as a
            // {"code": value} JSON object for GetToken.
            var pairs = obj.Split(new char[] { '&' });
            var json = new JsonData();
            for (int i = 0; i < pairs.Length; i++)
            {
                // Without a split limit, a value containing '=' gives three or more parts and is
                // dropped. A later "code" pair overwrites an earlier one.
                var keyValue = pairs[i].Split(new char[] { '=' });
                if (keyValue.Length == 2 && keyValue[0] == "code")
                {
                    json["code"] = keyValue[1];
                }
            }
            // Runs off the caller's thread and the caller does not wait for it. The outcome
            // reaches listeners only through APIService.Notify.
            Task.Run(async () =>
            {
                LoginResultNotify resultNotify = new LoginResultNotify();
                // Starts as InValidToken, so any path that misses the success branch, including a
                // missing code, ends as a failure.
                resultNotify.code = EErrorCode.InValidToken;
                if (json != null && json.ContainsKey("code"))
                {
                    HttpBaseData httpData = await HttpLogic.GetToken(json.ToJson());
                    // A cooling response sets sdk_CD_ing but does not return. If the cast below
                    // gives no successful LoginData, that code stands and the failure report below
                    // still runs.
                    if (httpData != null && httpData.isCooling)
                    {
                        resultNotify.code = EErrorCode.sdk_CD_ing;
                    }
                    LoginData data = httpData as LoginData;
                    if (data != null && data.isSuccess)
                    {
                        Logger.Info("GetToken: ok ");
                        resultNotify.code = EErrorCode.Success;
                        resultNotify.token = data.token;
                        resultNotify.userID = data.userID;
                        resultNotify.sdkUserID = data.sdkUserID;

                        JsonData reportData = await ReportLogic.GetPublicArgs();
                        reportData["account_id"] = data.userID;
                        reportData["account_num"] = "";
                        reportData["channel_account_id"] = data.sdkUserID;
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
                // Every non-success code, cooling included, sends an sdk_login_fail event before
                // the notify.
                if (resultNotify.code != EErrorCode.Success)
                {
                    JsonData reportData = await ReportLogic.GetPublicArgs();
                    reportData["generic_enum"] = "unknow";
                    reportData["status"] = -1;
                    reportData["error_code"] = "unknow";
                    reportData["error_message"] = "unknow";
                    reportData["log_info"] = "unknow";
                    HttpUtil.ReportThink("", ReportLogic.GetReportData("sdk_login_fail", reportData, false));
                }
                await APIService.Notify(resultNotify);
            });
        }
        public override string ShowLogin()
        {
            base.ShowLogin();
            // The start event is sent in the background, and the authorization address is returned
            // at once without waiting for it.
            Task.Run(async () =>
            {
                JsonData reportData = await ReportLogic.GetPublicArgs();
                reportData["generic_enum"] = "unknow";

                reportData["status"] = -1;
                HttpUtil.ReportThink(reportUrl, ReportLogic.GetReportData("sdk_login_start", reportData, false));
            }).ConfigureAwait(false);
            return "https://oauth2.feihuo.com/qmjl_authorize.php";
        }
        public override async Task<string> Pay(SDKMsgConfig.PayInfo info)
        {
            JsonData reportData = await ReportLogic.GetPublicArgs();
            // money is divided by 100 for both the report and the signed string; for example, 1280
            // becomes 12.8.
            reportData["charging_money"] = info.money / 100f;
            reportData["charging_money_type"] = "CNY";
            reportData["game_order_id"] = info.gameOrderID;
            reportData["channel_order_id"] = "unknow";
            reportData["pay_order_id"] = "unknow";
            reportData["product_id"] = info.productID;
            HttpUtil.ReportThink("", ReportLogic.GetReportData("sdk_initiated_checkout", reportData, false));


            OrderData orderData = await HttpLogic.GetOrderID(info);
            // A missing or failed order returns an empty string instead of an address.
            if (orderData == null || !orderData.isSuccess)
            {
                EVLELIX.Instance().SDKLog("获取融合订单失败");
                return "";
            }
            var startTime = TimeZone.CurrentTimeZone.ToLocalTime(new System.DateTime(1970, 1, 1)); // 当地时区
            // Subtracts the 1970 epoch, converted to local time, from the local current time to
            // get the whole seconds used as the time field.
            long timeStamp = (long)(DateTime.Now - startTime).TotalSeconds; // 相差秒数

            StringBuilder sb = new StringBuilder();
            // Fields are appended in alphabetical key order. The sign is the MD5 of exactly this
            // string plus "&key=" and the secret, so any change to order, values or number
            // formatting changes the sign.
            sb.Append("ext=").Append(orderData.orderID).Append("&")
                .Append("game_id=").Append(2221).Append("&")
                .Append("money=").Append(info.money/100f).Append("&")
                .Append("pay_type=").Append(1008).Append("&")//支付方式,1008微信扫码
                .Append("server=").Append(1).Append("&")
                .Append("suc_url=&")
                .Append("time=").Append(timeStamp).Append("&")
                .Append("uid=").Append(MyUser.Instance().GetLoginData().sdkUserID);
            string sign = MD5Util.MD5(sb.ToString() + "&key=" + key);
            EVLELIX.Instance().SDKLog("str = " + sb);
            EVLELIX.Instance().SDKLog("sign = " + sign);

            // The unsigned field string and its sign are joined to form the query of the QR-code
            // request.
            return string.Format("https://www.feihuo.com/dyApi/getPayQrcode?{0}&sign={1}", sb, sign);
        }
        public override IEnumerable<Type> GetExtraAckMsg()
        {
            EVLELIX.Instance().SDKLog("SDKFeihuo GetExtraAckMsg");
            // Scans every type in this assembly and keeps those assignable to BaseReq.
            return typeof(SDKFeihuo).Assembly.GetTypes().Where(x => typeof(BaseReq).IsAssignableFrom(x)).ToList();
        }
    }
}
