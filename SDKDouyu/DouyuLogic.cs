/*
 * Builds signed requests to the channel's H5 SDK server. Both methods fill a JSON object with the
 * app identifiers, a timestamp and the logged-in user's sdkToken taken from MyUser. They then hash
 * the fields plus the secret key into an upper-case MD5 sdk_sign. The result is either posted to
 * the conversion endpoint with the client MAC, or turned into a payment page URL.
 */
using GameLibLitJson;
using System.Web;
using SDKBase;
using System;
using System.Text;
using System.Threading.Tasks;

namespace SDKDouyu
{
    public static class DouyuLogic
    {
        const string douyuReportUrl = "https://mgame.douyu.com/api/server/h5Sdk/conversion/save";
        public const string oauth2id = "YOUR_OAUTH2_ID";
        public const string appid = "YOUR_APP_ID";
        /// <summary>
        /// Secret appended as &amp;key= to each signed string; it is never set as a field, and
        /// GetPayUrl masks it before logging.
        /// </summary>
        const string key = "YOUR_DOUYU_SDK_KEY";

        const string tmpKey = "YOUR_TMP_KEY";

        const string payUrl = "https://launch.example/pages/douyu_channel.html?type=pay";

        public static void ReportMac()
        {
            // Runs on a thread-pool task that is not awaited, so the caller returns at once and
            // nothing here sees the result of the post.
            Task.Run(async () =>
            {
                JsonData jsonData = new JsonData();
                string timestamp = CommonUtil.GetTimeStamp();
                jsonData["oauth2id"] = oauth2id;
                // With no login data stored yet, the null-conditional leaves access_token null
                // instead of throwing.
                jsonData["access_token"] = Singleton<MyUser>.Instance().GetLoginData()?.sdkToken;
                jsonData["mac"] = CommonUtil.GetClientMAC();
                jsonData["sdk_version"] = "h5sdk-v2.0";
                jsonData["appid"] = appid;
                jsonData["timestamp"] = timestamp;
                // The hash covers every field set above; sdk_sign is added only afterwards so it
                // is not part of its own input.
                string sign = CommonUtil.GetStrByJson(jsonData, false) + "&key=" + key;
                sign = MD5Util.MD5(sign).ToUpper();
                jsonData["sdk_sign"] = sign;
                await HttpUtil.PostAsync(douyuReportUrl, Encoding.UTF8.GetBytes(jsonData.ToJson()));
            }).ConfigureAwait(false);
        }
        public static string GetPayUrl(SDKMsgConfig.PayInfo info, OrderData orderData)
        {
            // Without the order's extension there is no server sign to forward, so the pay flow is
            // failed and an empty URL is returned, which SDKDouyu.Pay passes on.
            if (orderData == null || string.IsNullOrEmpty(orderData.extension))
            {
                CommonUtil.SendPayFail("签名获取失败");
                return "";
            }
            JsonData jsonData = new JsonData();
            jsonData["timestamp"] = CommonUtil.GetTimeStamp();
            jsonData["access_token"] = Singleton<MyUser>.Instance().GetLoginData()?.sdkToken;
            jsonData["oauth2id"] = oauth2id;
            jsonData["app_id"] = appid;
            jsonData["third_order_id"] = orderData.orderID;
            jsonData["amount"] = info.money;
            // The product and role names are URL-encoded before signing, so the signed string and
            // the final URL carry the same encoded text.
            jsonData["title"] = HttpUtility.UrlEncode(info.productName, Encoding.UTF8);
            jsonData["area_id"] = info.serverID;
            jsonData["role_name"] = HttpUtility.UrlEncode(info.roleName, Encoding.UTF8);
            jsonData["channel_1"] = 0;
            jsonData["channel_2"] = 0;
            jsonData["callback"] = "";

            // The extension must parse to a JSON object holding a sign from the game server; that
            // sign is copied into the request before sdk_sign is computed, so sdk_sign covers it
            // too.
            JsonData json = JsonMapper.ToObject(orderData.extension);
            if (json == null || !json.ContainsKey("sign"))
            {
                CommonUtil.SendPayFail("签名获取失败");
                return "";
            }
            string sign = json["sign"].ToString();
            jsonData["sign"] = sign;
            Singleton<EVLELIX>.Instance().SDKLog("加密后 sign = " + sign);
            // Unlike the URL built below, this string is produced with the flag set to true.
            string sdkSign = CommonUtil.GetStrByJson(jsonData, true) + "&key=" + key;
            // The secret is replaced with *** so it does not reach the log.
            Singleton<EVLELIX>.Instance().SDKLog("加密前 sdksign = " + sdkSign.Replace(key, "***"));
            sdkSign = MD5Util.MD5(sdkSign).ToUpper();
            Singleton<EVLELIX>.Instance().SDKLog("加密后 sdksign = " + sdkSign);
            jsonData["sdk_sign"] = sdkSign;

            // The query is payUrl's own type=pay followed by & and every field, sdk_sign included.
            string url = payUrl + "&" + CommonUtil.GetStrByJson(jsonData, false);
            Singleton<EVLELIX>.Instance().SDKLog("url = " + url);

            return url;
        }
        public static void CheckDouyuToken(string token)
        {
            Task.Run(async () =>
            {
            }).ConfigureAwait(false);

        }
    }
}
