/*
 * Connects the launcher's SDK base to one channel's login, payment, reporting, logging and local
 * storage services. Init runs once: it registers request types for acknowledgement, sets the
 * report URL, starts device and anti-addiction requests in the background and subscribes three
 * dispatcher messages, which Destroy unsubscribes. Pay sends scan-login users either to a
 * payment-failed message or to a built scan-pay page URL; everyone else gets a server order ID
 * that is handed to JTHttpLogic.JTPay. Package and channel getters prefer the "real" values in the
 * current config and fall back to ApplicationConfig.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using GameLibLitJson;
using SDKBase;
using SDKDownLoad;
using Star.LauncherCore;
using static SDKBase.SDKMsgConfig;

namespace LORRAREN
{
    public class LORRAREN : EVLELIXDownLoadBase, IPlayerPref, ILogout, IGetVersion
    {
        /// <summary>
        /// Set once Init has run, so a second Init call only logs and returns without registering
        /// handlers twice.
        /// </summary>
        private bool hasInit = false;
        public int code;
        public LoginData loginData;
        /// <summary>
        /// Scan-pay page addresses, one per region; GetScanPayBaseUrl picks among them.
        /// </summary>
        private const string scanDevPayUrl = "http://10.10.82.61:5500/scanpay/index.html";
        private const string scanDebugPayUrl = "https://testh5page.sdkhost.example/scanpay/index.html";
        private const string scanPrePayUrl = "https://cdnh5page.sdkhost.example/gray/scanpay/index.html";
        private const string scanReleasePayUrl = "https://cdnh5page.sdkhost.example/scanpay/index.html";

        public override void Init()
        {
            Logger.Info($"JT hasInit = {hasInit}");
            if (hasInit)
            {
                return;
            }

            // hasInit becomes true only after the base and the player-pref file are initialised.
            base.Init();

            DownLoadPlayerPrefFile.Init();

            hasInit = true;

            // Registers every request type found by GetExtraAckMsg.
            APIService.RequireExtraAckMessage(GetExtraAckMsg());

            HttpUtil.SetReportUrl(reportUrl);
           
            // The three requests run one after another in the background, each awaited before the
            // next; Init returns without waiting for them.
            Task.Run(async () =>
                {
                    await HttpLogic.AddDevice();
                    await JTRealNameLogic.GetAntiAddictTip();
                    await JTHttpLogic.JTDevicesReport();
                }).ConfigureAwait(false);

            // Trimmed channel sort ID from the app config, or null when that config value is null.
            SDKBase.Singleton<MyUser>.Instance().SDKConfig.channel_sort_id = ApplicationConfig.config.channelSortId?.Trim();
            Star.LauncherCore.Singleton<MessageDispatcher>.Instance()
                .RegisterMessageHandler("CloseDownLoad", CloseDownLoad);
            Star.LauncherCore.Singleton<MessageDispatcher>.Instance()
                .RegisterMessageHandler("TraceError", TraceError);
            Star.LauncherCore.Singleton<MessageDispatcher>.Instance()
                .RegisterMessageHandler("LogoutSuccess", LogoutSuccess);
        }

        private void TraceError(string msg)
        {
            SDKBase.Singleton<EVLELIX>.Instance().TraceError(msg);
        }

        private void LogoutSuccess(string obj)
        {
            JTRealNameLogic.Destroy();
        }

        /// <summary>
        /// Reacts only while the default game is running, telling the player the downloader exited
        /// abnormally and to exit the game and log in again.
        /// </summary>
        private void CloseDownLoad(string obj)
        {
            var game = GameDepository.GetDefault();
            if (game.isRunning)
            {
                CommonUtil.SendError("下载器异常退出，请退出游戏重新登录!");
            }
        }

        public override string ShowLogin()
        {
            // Shows the base login UI but always returns an empty string; Login below does nothing
            // and also returns empty.
            base.ShowLogin();
            return "";
        }

        public override string Login(string info, Action<string> action)
        {
            return "";
        }

        public override async Task<string> Pay(PayInfo info)
        {
            // Checks run in order: a scan-login user with payScanStatus 0 is refused before
            // masterType is looked at; with a non-zero status and masterType 0, a scan-pay URL is
            // returned instead of an order.
            if (HttpLogic.isScanLogin && JTHttpLogic.payScanStatus == 0)
            {
                CommonUtil.SendPayFail("请到移动端支付");
                return "";
            }

            if (HttpLogic.isScanLogin && JTHttpLogic.masterType == 0)
            {
                string url = await ScanPay(info);
                return url;
            }

            // Trace markers for order start, success and failure bracket the order request.
            SDKBase.Singleton<EVLELIX>.Instance().TraceError("ly_get_order_start");

            JsonData reportData = await ReportLogic.GetPublicArgs();
            // The amount is divided by 100 for the checkout report, so a money of 600 is reported
            // as 6 CNY.
            reportData["charging_money"] = info.money / 100f;
            reportData["charging_money_type"] = "CNY";
            reportData["game_order_id"] = info.gameOrderID;
            // Channel and pay order IDs are sent as the literal "unknow" because the order is only
            // requested after this report.
            reportData["channel_order_id"] = "unknow";
            reportData["pay_order_id"] = "unknow";
            reportData["product_id"] = info.feePointID;

            HttpUtil.ReportThink("", ReportLogic.GetReportData("sdk_initiated_checkout", reportData));

            var orderData = await HttpLogic.GetOrderID(info);

            // Needs both a success flag and a non-empty order ID; otherwise the fail marker is
            // traced and an empty string returned.
            if (orderData.isSuccess && !string.IsNullOrEmpty(orderData.orderID))
            {
                SDKBase.Singleton<EVLELIX>.Instance().TraceError("ly_get_order_success");
                return JTHttpLogic.JTPay(info, orderData.orderID);
            }

            SDKBase.Singleton<EVLELIX>.Instance().TraceError("ly_get_order_fail");

            return "";
        }

        public async Task<string> ScanPay(PayInfo payInfo)
        {
            // Twelve parameters, cpData included, become the query string of the scan-pay page.
            Dictionary<string, string> form = new Dictionary<string, string>();
            var channelID = SDKBase.Singleton<EVLELIX>.Instance().GetChannelID();

            var packageName = JTHttpLogic.scanPackage;
            // Falls back to an empty string when SDKConfig is null.
            form.Add("appID", SDKBase.Singleton<MyUser>.Instance().SDKConfig?.gameId.ToString() ?? "");
            form.Add("channelID", JTHttpLogic.scanChannelId.ToString());
            form.Add("channelSortId", JTHttpLogic.scanChannelSortId);
            form.Add("sessionId", SDKBase.Singleton<EVLELIX>.Instance().GetSession());
            form.Add("packageName", packageName);
            form.Add("deviceID", CommonUtil.GetMachineGUID());
            form.Add("platformType", SDKBase.Singleton<EVLELIX>.Instance().GetPlatformType());
            form.Add("userID", SDKBase.Singleton<MyUser>.Instance().GetLoginData()?.userID ?? "");
            form.Add("firstPackageName", SDKBase.Singleton<EVLELIX>.Instance().GetConfPackName());
            form.Add("firstChannelSortId", SDKBase.Singleton<EVLELIX>.Instance().GetConfChannelSortID());
            form.Add("projectId", SDKBase.Singleton<EVLELIX>.Instance().GetSubPackageID());

            // cpData carries the raw money value, not divided by 100 as in Pay, and repeats
            // feePointID as both propId and productId and the game order ID as both gameOrderId
            // and orderId.
            JsonData cpDataJson = new JsonData();
            cpDataJson["propId"] = payInfo.feePointID;
            cpDataJson["price"] = payInfo.money;
            cpDataJson["productId"] = payInfo.feePointID;
            cpDataJson["roleId"] = payInfo.roleID;
            cpDataJson["serverName"] = payInfo.serverName;
            cpDataJson["serverId"] = payInfo.serverID;
            cpDataJson["productName"] = payInfo.productName;
            cpDataJson["roleName"] = payInfo.roleName;
            cpDataJson["gameOrderId"] = payInfo.gameOrderID;
            cpDataJson["orderId"] = payInfo.gameOrderID;
            cpDataJson["userID"] = SDKBase.Singleton<MyUser>.Instance().GetLoginData()?.userID ?? "";


            // Optional fields are added only when non-empty, so they are absent from the JSON
            // rather than empty.
            if (!string.IsNullOrEmpty(payInfo.productDesc))
            {
                cpDataJson["productDesc"] = payInfo.productDesc;
            }

            if (!string.IsNullOrEmpty(payInfo.extra))
            {
                cpDataJson["sdkExInfo"] = payInfo.extra;
            }

            // The notify URL from PayInfo wins; otherwise the SDK callback URL is used; if both
            // are empty the key is left out.
            if (!string.IsNullOrEmpty(payInfo.notifyUrl))
            {
                cpDataJson["payNotifyUrl"] = payInfo.notifyUrl;
            }
            else if (!string.IsNullOrEmpty(SDKBase.Singleton<EVLELIX>.Instance().GetPayCallBackUrl()))
            {
                cpDataJson["payNotifyUrl"] = SDKBase.Singleton<EVLELIX>.Instance().GetPayCallBackUrl();
            }

            if (!string.IsNullOrEmpty(payInfo.extension))
            {
                cpDataJson["extension"] = payInfo.extension;
            }

            form.Add("cpData", cpDataJson.ToJson());
            var url = GetScanPayBaseUrl();
            // Uses '&' when the base URL already has a query, as the gray release page does, and
            // '?' otherwise.
            url += url.Contains("?") ? "&" : "?";
            foreach (var item in form)
            {
                // Each pair ends with '&'; the Substring below drops the last one.
                url = url + item.Key + "=" + WebUtility.UrlEncode(item.Value) + "&";
            }

            // WebUtility.UrlEncode leaves parentheses unescaped, so they are escaped here across
            // the whole URL, the base included.
            url = url.Substring(0, url.Length - 1).Replace("(", "%28").Replace(")", "%29");

            SDKBase.Singleton<EVLELIX>.Instance().SDKLog($"url = " + url);
            return url;
        }


        public override IEnumerable<Type> GetExtraAckMsg()
        {
            Logger.Info("JT GetExtraAckMsg");

            // Scans this class's assembly by reflection and returns every type assignable to
            // BaseReq as a list.
            return (from x in typeof(LORRAREN).Assembly.GetTypes()
                where typeof(BaseReq).IsAssignableFrom(x)
                select x).ToList();
        }

        public override void Log(string msg, bool isLogRelease = false)
        {
            Logger.Info(msg, isLogRelease);
        }

        public override void LogError(string msg)
        {
            Logger.Error(msg);
        }

        public override void LogWarn(string msg)
        {
            Logger.Warning(msg);
        }

        public override string GetClientID()
        {
            return AppUtils.GetLauncherUid();
        }

        public override string GetSession()
        {
            return AppUtils.GetSession();
        }

        public override void ReportEvent(string eventName, JsonData eventJson, bool isSendThink, bool isCheckFirst)
        {
            // Sends nothing when isSendThink is false; otherwise the report is built and sent in
            // the background.
            if (isSendThink)
            {
                Task.Run(async () =>
                    {
                        JsonData reportData = await ReportLogic.GetPublicArgs();
                        // Event keys overwrite public arguments of the same name; a null or
                        // non-object eventJson sends only the public arguments.
                        if (eventJson != null && eventJson.IsObject)
                        {
                            foreach (var key in eventJson.Keys)
                            {
                                reportData[key] = eventJson[key];
                            }
                        }

                        HttpUtil.ReportThink("", ReportLogic.GetReportData(eventName, reportData,isCheckFirst));
                    })
                    .ConfigureAwait(false);
            }
        }

        public override string GetPackName()
        {
            // A non-empty realPackage in the current config overrides the configured
            // application_id.
            if (!string.IsNullOrEmpty(SDKBase.Singleton<EVLELIX>.Instance().GetCurConfig().realPackage))
                return SDKBase.Singleton<EVLELIX>.Instance().GetCurConfig().realPackage;
            else return ApplicationConfig.config.application_id;
        }

        public override string GetChannelSortID()
        {
            // Same override rule as GetPackName, applied to the channel sort ID; the fallback is
            // trimmed.
            if (!string.IsNullOrEmpty(SDKBase.Singleton<EVLELIX>.Instance().GetCurConfig().realChannelSortId))
                return SDKBase.Singleton<EVLELIX>.Instance().GetCurConfig().realChannelSortId;
            else return ApplicationConfig.config.channelSortId?.Trim();
        }

        /// <summary>
        /// Always the configured value, ignoring any real override; ScanPay sends it as
        /// firstPackageName.
        /// </summary>
        public override string GetConfPackName()
        {
            return ApplicationConfig.config.application_id;
        }

        public override string GetConfChannelSortID()
        {
            return ApplicationConfig.config.channelSortId?.Trim();
        }

        public override string GetSubPackageID()
        {
            return ApplicationConfig.config.subpackage_id;
        }

        public override void Destroy()
        {
            base.Destroy();
            // Clears real-name and HTTP logic state, then removes the three handlers registered in
            // Init.
            JTRealNameLogic.Destroy();
          
            JTHttpLogic.Destroy();

            Star.LauncherCore.Singleton<MessageDispatcher>.Instance()
                .UnRegisterMessageHandler("CloseDownLoad", CloseDownLoad);
            Star.LauncherCore.Singleton<MessageDispatcher>.Instance()
                .UnRegisterMessageHandler("TraceError", TraceError);
            Star.LauncherCore.Singleton<MessageDispatcher>.Instance()
                .UnRegisterMessageHandler("LogoutSuccess", LogoutSuccess);
        }

        /// <summary>
        /// 保存设备包内的数据
        /// </summary>
        public void SavePlayerPref(string saveKey, string saveValue)
        {
            // An empty or null key raises an SDK error and stores nothing.
            if (string.IsNullOrEmpty(saveKey))
            {
                SDKBase.Singleton<EVLELIX>.Instance().SDKError("key不能为空", true);
                return;
            }

            // Keys are stored as their MD5 hash, and GetPlayerPref hashes the same way, so a value
            // is found only through the original key.
            DownLoadPlayerPrefFile.SavePlayerInfo(MD5Util.MD5(saveKey), saveValue);
        }

        /// <summary>
        /// 读取设备包内的数据
        /// </summary>
        public string GetPlayerPref(string key, string defaultValue)
        {
            if (string.IsNullOrEmpty(key))
            {
                SDKBase.Singleton<EVLELIX>.Instance().SDKError("key不能为空", true);
                // An empty or null key returns defaultValue after reporting the error.
                return defaultValue;
            }

            return DownLoadPlayerPrefFile.GetPlayerInfo(MD5Util.MD5(key), defaultValue);
        }


        private string GetScanPayBaseUrl()
        {
            var region = SDKBase.Singleton<EVLELIX>.Instance().GetRegion();
            switch (region)
            {
                case AppRegion.Region.debug:
                    return scanDebugPayUrl;
                case AppRegion.Region.gray:
                    return scanPrePayUrl;
                case AppRegion.Region.release:
                    // In release, a gray_domain equal to the gray host gives the release page with
                    // a gray query flag.
                    if (!string.IsNullOrEmpty(HttpLogic.gray_domain) && "https://u8-gray.sdkhost.example".Equals(HttpLogic.gray_domain))
                    {
                        return "https://cdnh5page.sdkhost.example/scanpay/index.html?gray=1";
                    }
                    return scanReleasePayUrl;
                case AppRegion.Region.dev:
                    return scanDevPayUrl;
            }

            // A region not matched above falls back to the debug page.
            return scanDebugPayUrl;
        }

        public string Logout()
        {
            // Logout only sends a logout notification and returns an empty string.
            APIService.Notify(new SDKLogoutNotify());
            return "";
        }

        public string GetVersion()
        {
            return UserSetting.defaultSetting.launcherVersion;
        }

        public override void LogError(string msg, bool isTrace)
        {
            Logger.Error(msg, isTrace);
        }

        public override int GetClientType()
        {
            // Reports ClientType.jt as its integer value.
            return (int)ClientType.jt;
        }

     
    }

}
