/*
 * Channel plugin that, once Init has registered its handler, turns a LoginSuccess message into a
 * token through DownloadHelp and notifies the API service. It then closes the login window and
 * starts DouyuLogic's MAC report. Pay first sends a checkout report event, then asks the game
 * server for an order and returns the signed payment page URL from DouyuLogic, or an empty string
 * when the order fails. Destroy removes the message handler again.
 */
using SDKDownLoad;
using System.Collections.Generic;
using System.Linq;
using Star.LauncherCore;
using System;
using System.Threading.Tasks;
using GameLibLitJson;
using SDKBase;
namespace SDKDouyu
{
    [EVLELIXAttr("Douyu")]
    public class SDKDouyu : EVLELIXDownLoadBase
    {
        bool hasInit = false;

        public int code;
        JsonData loginJson = new JsonData();
        public LoginData loginData;

        public override void Init()
        {
            base.Init();

            // Paired with the UnRegisterMessageHandler call in Destroy, which must pass the same
            // method.
            Star.LauncherCore.Singleton<MessageDispatcher>.Instance().RegisterMessageHandler("LoginSuccess", LoginSuccess);
        }
        public override void Destroy()
        {
            base.Destroy();
            Star.LauncherCore.Singleton<MessageDispatcher>.Instance().UnRegisterMessageHandler("LoginSuccess", LoginSuccess);
        }
        void LoginSuccess(string obj)
        {
            try
            {
                // obj is an &-separated list of key=value pairs split at the first = only, so
                // token=ab=c gives key token and value ab=c; pairs without = are dropped and a
                // repeated key keeps its last value.
                string[] strings = obj.Split('&');
                // loginJson is reused across logins, so fields from an earlier message are cleared
                // first.
                loginJson.Clear();
                for (int i = 0; i < strings.Length; i++)
                {
                    string[] keyValue = strings[i].Split(new[] { '=' }, 2);
                    if (keyValue.Length == 2)
                    {
                        loginJson[keyValue[0]] = keyValue[1];
                    }
                }
                // Set after the parsed pairs, so it replaces any type field that came in obj.
                loginJson["type"] = 1;
                Task.Run(async () =>
                {
                    LoginResultNotify resultNotify = await DownloadHelp.SDKGetToken(loginJson.ToJson());
                    // The code is forced to TokenSuccess, whatever SDKGetToken returned, before
                    // the API service is notified.
                    resultNotify.code = EErrorCode.TokenSuccess;
                    await APIService.Notify(resultNotify);
                    Star.LauncherCore.Singleton<MessageDispatcher>.Instance().SendMessage("CloseLoginWin", "");

                    // ReportMac starts its own unawaited task, so this task ends without waiting
                    // for the report.
                    DouyuLogic.ReportMac();
                }).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                LogError("LoginSuccess fail:" + e.Message);
            }
        }

        /// <summary>
        /// 斗鱼没接平台内支付
        /// </summary>
        public override async Task<string> Pay(SDKMsgConfig.PayInfo info)
        {
            JsonData reportData = await ReportLogic.GetPublicArgs();
            // The money value is divided by 100 for the report: 600 is reported as 6 CNY.
            reportData["charging_money"] = info.money / 100f;
            reportData["charging_money_type"] = "CNY";
            reportData["game_order_id"] = info.gameOrderID;
            // The channel and pay order IDs are not known before the order exists, so fixed text
            // is sent.
            reportData["channel_order_id"] = "unknow";
            reportData["pay_order_id"] = "unknow";
            reportData["product_id"] = info.productID;

            // Sent before the order is requested, so the checkout event is reported even when
            // GetOrderID fails.
            HttpUtil.ReportThink("", ReportLogic.GetReportData("sdk_initiated_checkout", reportData));

            OrderData orderData =  await HttpLogic.GetOrderID(info);
            if (orderData != null && orderData.isSuccess)
            {
                return DouyuLogic.GetPayUrl(info, orderData);
            }
            return "";
        }

        public override IEnumerable<Type> GetExtraAckMsg()
        {
            Logger.Info("Douyu GetExtraAckMsg");
            // Scans this assembly's types, so request classes added to it are picked up without
            // being listed here.
            var types = typeof(SDKDouyu).Assembly.GetTypes().Where(x => typeof(BaseReq).IsAssignableFrom(x));
            return types.ToList();
        }
    }
}
