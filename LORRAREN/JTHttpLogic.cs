/*
 * Builds, encrypts and sends HTTP requests to the payment, init, device-report, bind-info and
 * heartbeat endpoints, choosing the host from the region that EVLELIX reports. Most requests start
 * from the shared "common" block built by GetBaseJtJsonData. That block is serialized to JSON,
 * AES-encrypted with a key from HttpLogic and posted through HttpUtil, and the raw response bytes
 * are then AES-decrypted and mapped onto the small result classes. When a payment fails,
 * GetPayErrorTip turns the result into a tip for the user by looking up anti-addiction message
 * keys in JTRealNameLogic.tipJson and stripping markup from the text. Static fields hold state
 * shared across the process, such as the server timer and the scan-payment values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Timers;
using RestSharp;
using SDKBase;
using static System.Net.WebRequestMethods;
using JsonObject = GameLibLitJson.JsonData;
using JsonData = GameLibLitJson.JsonData;
using JsonMapper = GameLibLitJson.JsonMapper;
using Star.LauncherCore;

namespace LORRAREN
{
    public static class JTHttpLogic
    {
        /// <summary>
        /// SDK API hosts picked per region by GetBaseUrl; each endpoint path below is appended to
        /// whichever host it returns.
        /// </summary>
        private const string JTTestPayUrl = "http://sdktest.gamepub.example";
        private const string JTReleasePayUrl = "https://sdkapi.gamepub.example";
        private const string JTOutSeaPayUrl = "https://hwsdkapi.gamepub.example";

        /// <summary>
        /// Endpoint paths joined directly onto GetBaseUrl(), e.g. in RELEASE the pay request goes
        /// to the release host followed by "/charge/pay/payInit".
        /// </summary>
        private const string JTPayInit = "/charge/pay/payInit";
        private const string GetJTScanPay = "/pay/scanCode/getQrCode";
        private const string JTSDKInit = "/login/user/init";
        private const string JTGetBindInfo = "/user/getBindInfo";
        private const string JTRoleReport = "/login/roleInfo/event/report";
        public const string JTAntiAddictReport = "/login/antiAddict/report";
        public const string JTAntiAddictTip = "/login/user/getTips";
        public const string JTRealNameQuery = "/login/realName/query";
        /// <summary>
        /// Heartbeat endpoints chosen by GetDmpUrl; only RELEASE and OUTSEA use the release one.
        /// </summary>
        private const string DebugDmpUrl = "https://dmptest.gamepub.example/server/sdk/online";
        private const string ReleaseUrl = "https://dmp.gamepub.example/server/sdk/online";

        /// <summary>
        /// PreGMBaseUrl is combined with RoleListNew by TestGetRoleListNew.
        /// </summary>
        private const string ReleaseGMBaseUrl = "https://mp.gamepub.example";
        private const string PreGMBaseUrl = "https://mppre.gamepub.example";
        private const string RoleReport = "/mg/report/role_info";
        private const string RoleList = "/mg/server/navigation";
        private const string RoleListNew = "/mg/role/queryAccountRole";

        /// <summary>
        /// Path posted under GetBaseUrl() by JTDevicesReport.
        /// </summary>
        private const string DevicesReport = "/login/device/windows/report";

        //实名认证相关
        public static string realNameId = "";

        /// <summary>
        /// Created when the class loads, so the null checks in HeartReportDmp and Destroy pass
        /// unless something assigns null.
        /// </summary>
        private static Timer serverTimer = new Timer();


        /// <summary>
        /// Returns the H5 payment URL, or "" after reporting the failure through
        /// CommonUtil.SendPayFail. The body is GetBaseJtJsonData plus a preOrderParam object,
        /// encrypted with JTPayKey and sent with the login sdkToken.
        /// </summary>
        public static string JTPay(SDKMsgConfig.PayInfo payInfo, string orderID)
        {
            // A fresh base object each call, so adding preOrderParam does not leak into other
            // requests.
            var param = GetBaseJtJsonData();
            var preOrderParam = new JsonData();
            preOrderParam["money"] = payInfo.money;
            preOrderParam["goodName"] = payInfo.productName;
            preOrderParam["goodDesc"] = payInfo.productDesc;
            preOrderParam["cpOrderId"] = orderID;
            preOrderParam["roleId"] = payInfo.roleID;
            preOrderParam["roleName"] = payInfo.roleName;
            preOrderParam["serverId"] = payInfo.serverID;
            preOrderParam["serverName"] = payInfo.serverName;
            preOrderParam["cpExtendParam"] = payInfo.gameSDKExtra;
            param["preOrderParam"] = preOrderParam;

            EVLELIX.Instance().SDKLog("args =  " + JsonMapper.ToJson(param));
            // Only "***" or "" is logged, so the token value itself never reaches the log.
            EVLELIX.Instance().SDKLog("token =  " + (string.IsNullOrEmpty(MyUser.Instance().GetLoginData()?.sdkToken) ? "" : "***"));

            // The gray region sends "Gray-Version" as the fourth argument; every other region
            // sends "".
            var response = HttpUtil.PostAddToken(GetBaseUrl() + JTPayInit,
                AESUtil.AesEncryptBytes(JsonMapper.ToJson(param), HttpLogic.JTPayKey),
                 MyUser.Instance().GetLoginData()?.sdkToken,
                    EVLELIX.Instance().GetRegion() == AppRegion.Region.gray ? "Gray-Version" : ""
                );
            // Only an OK status with a body is decoded; anything else falls through to the generic
            // failure at the end.
            if (response != null && response.StatusCode == HttpStatusCode.OK && response.RawBytes != null)
            {
                try
                {
                    EVLELIX.Instance().SDKLog(AESUtil.AESDecrypt(response.RawBytes, HttpLogic.JTPayKey));
                    // The response is decrypted with the same key that encrypted the request.
                    var result = JsonMapper.ToObject<JTPayOrderResult>(AESUtil.AESDecrypt(response.RawBytes, HttpLogic.JTPayKey));
                    EVLELIX.Instance().SDKLog(string.Format("JTPay result:{0}|{1}", result.code, result.msg));
                    if (result.code == 200)
                    {
                        // Appends with '&', so it forms a valid query only when h5Url already
                        // carries a '?', e.g. "...?a=1" with fee point 7 becomes
                        // "...?a=1&feepointId=7".
                        var url = result.data.h5Url + string.Format("&feepointId={0}", payInfo.feePointID);
                        return url;
                    }
                    else
                    {
                        // When the server returns anti-addiction info, the code and its
                        // antiAddictSource select a tip; otherwise the server's msg is shown.
                        if (result.data?.antiAddictInfo != null && result.data.antiAddictInfo.ContainsKey("antiAddictSource"))
                        {
                            var tip = GetPayErrorTip(result.code, result.data.antiAddictInfo["antiAddictSource"].ToString(), "支付失败，失败原因：" + result.code.ToString());
                            EVLELIX.Instance().SDKLog(tip);
                            CommonUtil.SendPayFail(tip ?? "");
                        }
                        else
                        {
                            CommonUtil.SendPayFail("支付失败，失败原因：" + result.msg);
                        }
                        // Returns early so the generic SendPayFail below does not fire a second
                        // time.
                        return "";
                    }

                }
                catch (Exception e)
                {
                    // A decrypt or mapping exception is only logged and then falls through to the
                    // generic failure below.
                    EVLELIX.Instance().SDKError("JTPay fail:" + e.Message);
                }
            }
            else
            {
                EVLELIX.Instance().SDKError("GetGameOrderID fail:" + response?.ErrorMessage);
            }
            // Reached on transport failure or exception, so the caller always gets "" together
            // with a pay-fail message.
            CommonUtil.SendPayFail("支付失败");
            return "";
        }

        /// <summary>
        /// Maps pay-limit response codes to tip keys indexed by antiAddictSource; for 4406–4410
        /// index 1 holds the parent-limit variant, while 4405 repeats one key at all three
        /// positions.
        /// </summary>
        private static Dictionary<int, string[]> payErrorKey = new Dictionary<int, string[]>()
        {
            { 4405,new string[]{"chargeLimitTipsNoRealName","chargeLimitTipsNoRealName","chargeLimitTipsNoRealName"}},
            { 4406,new string[]{"chargeLimitTipsUnder12Age","parentLimitTipsChargeUnder12Age","chargeLimitTipsUnder12Age"}},
            { 4407,new string[]{"chargeLimitTipsAge12_16Single","parentLimitTipsChargeAge12_16Single","chargeLimitTipsAge12_16Single"}},
            { 4408,new string[]{"chargeLimitTipsAge16_18Single","parentLimitTipsChargeAge16_18Single","chargeLimitTipsAge16_18Single"}},
            { 4409,new string[]{"chargeLimitTipsAge12_16Month","parentLimitTipsChargeAge12_16Month","chargeLimitTipsAge12_16Month"}},
            { 4410,new string[]{"chargeLimitTipsAge16_18Month","parentLimitTipsChargeAge16_18Month","chargeLimitTipsAge16_18Month"}},
        };

        /// <summary>
        /// Parses antiAddictSource as an index into the key array for code, falls back to index 0
        /// when the index is too large or its key is missing, then to defaultTip. Example: code
        /// 4407 with source "1" tries "parentLimitTipsChargeAge12_16Single"; if tipJson lacks it,
        /// "chargeLimitTipsAge12_16Single" is tried; source "5" goes straight to index 0.
        /// </summary>
        public static string GetPayErrorTip(int code, string antiAddictSource, string defaultTip = "")
        {
            EVLELIX.Instance().SDKLog(string.Format("code = {0}", code));
            EVLELIX.Instance().SDKLog("antiAddictSource = " + antiAddictSource);
            int antiAddictNum = 0;
            // A non-numeric source such as "abc" or null returns defaultTip before any lookup.
            bool hasAntiAddictNum = int.TryParse(antiAddictSource, out antiAddictNum);
            EVLELIX.Instance().SDKLog(string.Format("antiAddictNum = {0}", antiAddictNum));
            if (!hasAntiAddictNum)
            {
                return defaultTip;
            }

            // Every entry has three keys, so the length test passes for all listed codes; codes
            // not in the table return defaultTip.
            if (payErrorKey.ContainsKey(code) && payErrorKey[code].Length > 1)
            {
                // An index at or past the array length, e.g. 3, is reset to the first key.
                if (antiAddictNum >= payErrorKey[code].Length)
                {
                    antiAddictNum = 0;
                }
                // A missing non-default key drops to index 0 so the check below can still find a
                // tip.
                if (!JTRealNameLogic.tipJson.ContainsKey(payErrorKey[code][antiAddictNum]) && antiAddictNum != 0)
                {
                    antiAddictNum = 0;
                }
                if (!JTRealNameLogic.tipJson.ContainsKey(payErrorKey[code][antiAddictNum]))
                {
                    return defaultTip;
                }
                // The stored tip text is stripped of markup before it is shown in a pay failure.
                return GetStringNoHtml(JTRealNameLogic.tipJson[payErrorKey[code][antiAddictNum]].ToString());
            }
            else
            {
                EVLELIX.Instance().SDKLog(string.Format("code = {0}", 3));
                return defaultTip;
            }
        }

        /// <summary>
        /// Removes each &lt;header&gt;…&lt;/header&gt; block, then every remaining tag, then the
        /// literal "温馨提示" text, e.g. "&lt;header&gt;x&lt;/header&gt;&lt;p&gt;温馨提示a&lt;/p&gt;" gives
        /// "a". '.' does not match newlines here, so a header block spanning lines loses only its
        /// tags and keeps its text.
        /// </summary>
        public static string GetStringNoHtml(string input)
        {
            // <header>.*?</header>去头
            string res = Regex.Replace(input, "<header>.*?</header>", "");
            // "<[^>]*>"去除所有标签
            string res2 = Regex.Replace(res, "<[^>]*>", "").Replace("温馨提示", "");
            return res2;
        }

        /// <summary>
        /// Shape of the decrypted pay-init response; code 200 means success.
        /// </summary>
        public class JTPayOrderResult
        {
            public int code;
            public string msg;
            public JTPayData data;
        }

        /// <summary>
        /// JTPay reads h5Url when the payment succeeds and antiAddictInfo when it fails.
        /// </summary>
        public class JTPayData
        {
            public string h5Url;
            public string domainUrl;
            public bool paymentTermsSwitch;
            public int payType;
            /// <summary>
            /// Kept as raw JsonData so its keys can be probed with ContainsKey.
            /// </summary>
            public JsonData antiAddictInfo;

        }

        /// <summary>
        /// Field initializers supply defaults when the response omits a field.
        /// </summary>
        public class JTInitResult
        {
            public int code = 0;
            public string msg = "";
            public JTInitData data = new JTInitData();
        }

        public class JTInitData
        {
            public RealNameConfig realNameConfig = new RealNameConfig();
        }

        public class RealNameConfig
        {
            /// <summary>
            /// Text form of the interval; GetDmpTime parses it with int.Parse.
            /// </summary>
            public string reportingInterval = "";
        }

        /// <summary>
        /// Calls the init endpoint with the shared common block and returns
        /// realNameConfig.reportingInterval as an int. It returns 0 on a non-200 code, on transport
        /// failure or on any exception, including an empty or non-numeric interval rejected by
        /// int.Parse.
        /// </summary>
        public static int GetDmpTime()
        {
            try
            {
                var param = GetBaseJtJsonData();

                var response = HttpUtil.PostAddToken(GetBaseUrl() + JTSDKInit,
            AESUtil.AesEncryptBytes(JsonMapper.ToJson(param), HttpLogic.JTPayKey),
             MyUser.Instance().GetLoginData()?.sdkToken,
             ""
            );
                if (response != null && response.StatusCode == HttpStatusCode.OK && response.RawBytes != null)
                {
                    EVLELIX.Instance().SDKLog(AESUtil.AESDecrypt(response.RawBytes, HttpLogic.JTPayKey));

                    var result = JsonMapper.ToObject<JTInitResult>(AESUtil.AESDecrypt(response.RawBytes, HttpLogic.JTPayKey));
                    EVLELIX.Instance().SDKLog(string.Format("GetDmpTime result:{0}|{1}", result.code, result.msg));
                    if (result.code == 200)
                    {
                        return int.Parse(result.data.realNameConfig.reportingInterval);
                    }
                    else
                    {
                        // Non-200 codes are reported through CommonUtil.SendError before returning
                        // 0.
                        CommonUtil.SendError(result.msg, result.code, SDKMsgConfig.E_ErrorType.ERROR, false);
                        return 0;
                    }
                }
            }
            catch (Exception e)
            {
                EVLELIX.Instance().SDKError("GetDmpTime fail:" + e.Message);
            }
            return 0;
        }


        /// <summary>
        /// Posts one heartbeat to the region's online endpoint with its own payload (not
        /// GetBaseJtJsonData), encrypted with JTInitKey rather than JTPayKey, and on a 200 code
        /// stores data.currentTime in MyUser.ServerTime. The shared timer is stopped first.
        /// </summary>
        public static async Task HeartReportDmp(int dmpTime, string realNameId)
        {
            if (serverTimer != null)
            {
                serverTimer.Stop();
            }
            JsonData param = new JsonData();
            param["packageName"] = EVLELIX.Instance().GetPackName();
            param["sdkServerType"] = "U8";
            param["accountId"] = MyUser.Instance().GetLoginData()?.userID;
            param["limitType"] = 2;
            // Sent as text, e.g. 60 becomes "60".
            param["intervalTs"] = dmpTime.ToString();
            // The parameter shadows the static field of the same name; it is added only when
            // non-empty.
            if (!string.IsNullOrEmpty(realNameId))
            {
                param["realNameId"] = realNameId;
            }
            var common = new JsonData();
            // Uses the machine GUID as deviceId, whereas GetBaseJtJsonData uses the launcher uid.
            common["deviceId"] = CommonUtil.GetMachineGUID();
            common["packageName"] = EVLELIX.Instance().GetPackName();
            common["platform"] = EVLELIX.Instance().GetPlatformType();
            var client = new JsonData();
            client["version"] = HttpLogic.version;
            client["buildNo"] = "";
            client["os"] = CommonUtil.GetOSVersion();
            client["sdkServerType"] = "U8";
            client["sdkPackageType"] = "STANDARD";
            client["sdkUiType"] = "MAINLAND";
            client["language"] = "chinese";
            common["ClientVersion"] = client;
            param["common"] = common;
            var result = await HttpUtil.PostAsync(GetDmpUrl(),
             AESUtil.AesEncryptBytes(JsonMapper.ToJson(param), HttpLogic.JTInitKey)
            );
            // Non-OK or empty responses are dropped without any log.
            if (result != null && result.StatusCode == HttpStatusCode.OK && result.RawBytes != null)
            {
                EVLELIX.Instance().SDKLog("log = " + AESUtil.AESDecrypt(result.RawBytes, HttpLogic.JTInitKey));
                var data = JsonMapper.ToObject(AESUtil.AESDecrypt(result.RawBytes, HttpLogic.JTInitKey));
                // Comparing the text form lets both a numeric 200 and the string "200" match.
                if (data != null && data.ContainsKey("code") && data["code"].ToString() == "200")
                {
                    if (data.ContainsKey("data") && data["data"].IsObject && data["data"].ContainsKey("currentTime"))
                    {
                        var serverTime = 0L;
                        // ServerTime is overwritten only when currentTime parses as a long;
                        // otherwise the previous value stays.
                        var serverTimeResult = long.TryParse(data["data"]["currentTime"].ToString(), out serverTime);
                        if (serverTimeResult)
                        {
                            MyUser.Instance().ServerTime = serverTime;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Scan-payment state kept in process-wide statics, so every caller reads and writes the
        /// same values.
        /// </summary>
        public static int payScanStatus = 0;
        public static string scanPackage = "";
        public static string scanChannelSortId = "";
        public static int scanChannelId = 0;
        /// <summary>
        /// Builds a fresh {common:{…, client:{…}}} object on each call, so callers can add
        /// top-level keys without affecting one another. Device identifiers and hardware details
        /// are gathered anew each time.
        /// </summary>
        public static JsonObject GetBaseJtJsonData()
        {
            var param = new JsonData();
            var common = new JsonData();
            common["deviceId"] = AppUtils.GetLauncherUid();//设备ID，唯一标识确保不会变
            common["packageName"] = EVLELIX.Instance().GetPackName(); //渠道包名称
            common["platform"] = EVLELIX.Instance().GetPlatformType(); //运行平台：android、ios等
                                                                     //分包
            var subID = "";
            // With sub-channel 3 and sub-package "p1" the projectId is "3_p1"; with sub-channel 0
            // it is just "p1".
            if (EVLELIX.Instance().GetSubChannelID() != 0)
            {
                subID = string.Format("{0}_{1}", EVLELIX.Instance().GetSubChannelID(), EVLELIX.Instance().GetSubPackageID());
            }
            else
            {
                subID = EVLELIX.Instance().GetSubPackageID();
            }
            common["projectId"] = subID;
            common["visitType"] = "lanucher";
            common["packageVersion"] = HttpLogic.version;//渠道包版本
            // Null when there is no default GameDepository, which yields a JSON null.
            common["cpVersion"] = GameDepository.GetDefault()?.localVersion;//CP版本
            common["version"] = HttpLogic.version; //SDK版本,
            common["os"] = EVLELIX.Instance().GetPlatformType();
            common["sdkServerType"] = "U8";
            common["language"] = "ZH_CN";
            common["channelSortId"] = EVLELIX.Instance().GetChannelSortID();
            common["firstPackageName"] = EVLELIX.Instance().GetConfPackName();
            common["firstChannelSortId"] = EVLELIX.Instance().GetConfChannelSortID();
            var client = new JsonData();
            client["packageVersion"] = HttpLogic.version;
            client["cpVersion"] = GameDepository.GetDefault()?.localVersion;
            client["version"] = HttpLogic.version;
            // Fixed to "Windows" here, while common.os carries the platform type.
            client["os"] = "Windows";
            client["sdkServerType"] = "U8";
            client["language"] = "ZH_CN";
            client["appInstanceId"] = "game";
            client["macAddress"] = CommonUtil.GetClientMAC();
            client["cpuId"] = CommonUtil.Get_CPUID();
            client["winMachineId"] = CommonUtil.GetMachineGUID();
            client["winProductId"] = CommonUtil.GetWindowProductID();
            client["winUuid"] = AppUtils.GetLauncherUid();
            client["diskDrivers"] = CommonUtil.GetDiskDrives();
            client["displayDeviceName"] = CommonUtil.GetDisplayDeviceName();
            client["cpuDeviceName"] = CommonUtil.GetCPUName();
            client["totalMemory"] = CommonUtil.GetPhysicalMemory();
            client["clickId"] = EVLELIX.Instance().GetExtendId();
            common["client"] = client;

            param["common"] = common;

            return param;
        }

        /// <summary>
        /// Only RELEASE and OUTSEA map to the release endpoint; DEBUG, GRAY, NoConnect and any
        /// other value use the debug one.
        /// </summary>
        public static string GetDmpUrl()
        {
            switch (EVLELIX.Instance().GetRegion())
            {
                case (int)SDKRegion.DEBUG:
                    return DebugDmpUrl;
                case (int)SDKRegion.GRAY:
                    return DebugDmpUrl;
                case (int)SDKRegion.RELEASE:
                    return ReleaseUrl;
                case (int)SDKRegion.OUTSEA:
                    return ReleaseUrl;
                case (int)SDKRegion.NoConnect:
                    return DebugDmpUrl;
                default:
                    return DebugDmpUrl;
            }
        }

        /// <summary>
        /// The region comes back as an int and is compared against the cast enum values. GRAY has
        /// its own host, OUTSEA the overseas host and RELEASE the release host; DEBUG, NoConnect
        /// and unknown values use the test host.
        /// </summary>
        public static string GetBaseUrl()
        {
            switch (EVLELIX.Instance().GetRegion())
            {
                case (int)SDKRegion.DEBUG:
                    return JTTestPayUrl;
                case (int)SDKRegion.GRAY:
                    return "https://sdkapi-gray.gamepub.example";
                case (int)SDKRegion.RELEASE:
                    return JTReleasePayUrl;
                case (int)SDKRegion.OUTSEA:
                    return JTOutSeaPayUrl;
                case (int)SDKRegion.NoConnect:
                    return JTTestPayUrl;
                default:
                    return JTTestPayUrl;
            }
        }

        /// <summary>
        /// Only stops the shared timer; it is not disposed, so it can be started again.
        /// </summary>
        public static void Destroy()
        {
            if (serverTimer != null)
            {
                serverTimer.Stop();
            }
        }

        /// <summary>
        /// Posts a signed role query for the given account IDs to the pre-GM host.
        /// </summary>
        public static async Task TestGetRoleListNew(List<string> sdkAccountId)
        {

            var param = new JsonData();
            param["appId"] = "APP_ID_PLACEHOLDER";
            Random ran = new Random();
            // Next's upper bound is exclusive, so the nonce falls in 5000–9999.
            int nonce = ran.Next(5000, 10000);
            // Appends three zeros to the timestamp text, e.g. "123" becomes "123000".
            string timeStamp = CommonUtil.GetTimeStamp() + "000";
            param["nonce"] = nonce;
            param["timestamp"] = timeStamp;

            var data = new JsonData();
            var channelZoneId = "15615";
            var serverType = 4;
            data["channelZoneId"] = channelZoneId;
            data["sdkAccountIds"] = string.Join(",", sdkAccountId);
            data["serverType"] = serverType;
            // Joins the parameters in alphabetical key order with '&' and ends with key=. The
            // nonce, timestamp and joined account IDs are the same values sent in the body, and
            // the lowercase MD5 of this string becomes the signature.
            string key = string.Format("appId=APP_ID_PLACEHOLDER&channelZoneId={0}&nonce={1}&sdkAccountIds={2}", channelZoneId, nonce, data["sdkAccountIds"]) + string.Format("&serverType={0}&timestamp={1}&key=SIGN_KEY_PLACEHOLDER", serverType, timeStamp);
            var sign = MD5Util.MD5(key).ToLower();
            param["data"] = data;
            param["signature"] = sign;
            EVLELIX.Instance().SDKLog("sign = " + sign);
            var result = await HttpUtil.PostAsync(PreGMBaseUrl + RoleListNew, Encoding.UTF8.GetBytes(param.ToJson()));
        }

        /// <summary>
        /// Posts a signed form to the U8 host and returns the userIDs in data.userBindInfo, or null
        /// on transport failure, parse exception or a missing node.
        /// </summary>
        public static async Task<List<string>> GetBindInfo(string userID)
        {
            var form = new Dictionary<string, string>();
            var channelID = EVLELIX.Instance().GetChannelID();
            var packageName = EVLELIX.Instance().GetPackName();
            // Null when SDKConfig is null; the ?? "" in the sign string then treats it as empty.
            form.Add("appID", MyUser.Instance().SDKConfig?.gameId.ToString());
            form.Add("channelID", channelID.ToString());
            form.Add("channelSortId", EVLELIX.Instance().GetChannelSortID());
            form.Add("sessionId", EVLELIX.Instance().GetSession());
            form.Add("packageName", packageName);
            var subPackage = EVLELIX.Instance().GetSubPackageID();
            form.Add("subPackageId", subPackage);
            form.Add("deviceID", EVLELIX.Instance().GetClientID());
            form.Add("sdkVersionCode", HttpLogic.version);
            form.Add("platformType", EVLELIX.Instance().GetPlatformType());
            form.Add("userID", userID);
            var sb = new StringBuilder();
            sb.Clear();
            // Concatenates the name=value pairs in fixed alphabetical order with no separators,
            // then appends the debug key when the region is negative and the release key
            // otherwise, e.g. "appID=1channelID=2…userID=u" followed by the key. The order is
            // independent of the order in which entries were added to the form.
            sb.Append("appID=").Append(form["appID"] ?? "").Append("channelID=").Append(form["channelID"] ?? "").Append("channelSortId=").Append(form["channelSortId"] ?? "").Append("deviceID=").Append(form["deviceID"] ?? "").Append("packageName=").Append(form["packageName"] ?? "").Append("platformType=").Append(form["platformType"] ?? "").Append("sdkVersionCode=").Append(form["sdkVersionCode"] ?? "").Append("sessionId=").Append(form["sessionId"] ?? "").Append("subPackageId=").Append(form["subPackageId"] ?? "").Append("userID=").Append(form["userID"] ?? "").Append(EVLELIX.Instance().GetRegion() < 0 ? HttpLogic.debugKey : HttpLogic.releaseKey);
            var sign = MD5Util.MD5(sb.ToString()).ToLower();
            EVLELIX.Instance().SDKLog("sign = " + sign);
            // Added after hashing, so the sign is not part of its own input.
            form.Add("sign", sign); 
            var result = await HttpUtil.PostAsync(HttpLogic.GetU8Url() + JTGetBindInfo, form);
            if (result != null && result.StatusCode == HttpStatusCode.OK)
            {
                try
                {
                    var info = JsonMapper.ToObject<BindInfo>(result.Content);
                    // The null-conditional chain returns null rather than an empty list when any
                    // level is missing.
                    return info?.data?.userBindInfo?.Select(a => a.userID)?.ToList();
                }
                catch (Exception e)
                {
                    EVLELIX.Instance().SDKError("getBindInfo fail:" + e.Message);
                    return null;
                }
            }
            else
            {
                EVLELIX.Instance().SDKError("getBindInfo fail:" + result?.ErrorMessage + " form = " + JsonMapper.ToJson(form));
            }
            return null;
        }

        /// <summary>
        /// 设备信息上报
        /// </summary>
        public static async Task JTDevicesReport()
        {
            // Sends a flat payload with no common block, encrypted with JTPayKey; the outcome is
            // only logged. Several fields are sent as the fixed text "unknown".
            var param = new JsonData();
            param["macAddress"] = CommonUtil.GetClientMAC();
            param["cpuId"] = CommonUtil.Get_CPUID();
            param["winMachineId"] = CommonUtil.GetMachineGUID();
            param["winProductId"] = CommonUtil.GetWindowProductID();
            param["winUuid"] = AppUtils.GetLauncherUid();
            param["diskDrivers"] = CommonUtil.GetDiskDrives();
            param["displayDeviceName"] = CommonUtil.GetDisplayDeviceName();
            param["cpuDeviceName"] = CommonUtil.GetCPUName();
            param["totalMemory"] = CommonUtil.GetPhysicalMemory();
            param["packageName"] = EVLELIX.Instance().GetPackName();
            param["deviceId"] = AppUtils.GetLauncherUid();
            param["packageType"] = "STANDARD";
            param["uiType"] = "MAINLAND";
            param["sdkVersion"] = EVLELIX.Instance().GetVersion();
            // sdkBuild and appBuild both take GetAppBuild().
            param["sdkBuild"] = EVLELIX.Instance().GetAppBuild();
            param["sdkAnalysisVersion"] = "unknown";
            param["sdkAnalysisBuild"] = "unknown";
            param["appVersion"] = EVLELIX.Instance().GetAppVersion();
            param["appBuild"] = EVLELIX.Instance().GetAppBuild();
            param["osVersion"] = CommonUtil.GetOSVersion();
            param["deviceModel"] = "unknown";
            param["userAgent"] = "unknown";

            var response = await HttpUtil.PostAsync(GetBaseUrl() + DevicesReport,
                AESUtil.AesEncryptBytes(JsonMapper.ToJson(param), HttpLogic.JTPayKey)
                );
            if (response != null && response.StatusCode == HttpStatusCode.OK && response.RawBytes != null)
            {
                try
                {
                    EVLELIX.Instance().SDKLog("result = " + AESUtil.AESDecrypt(response.RawBytes, HttpLogic.JTPayKey));
                    var result = JsonMapper.ToObject<CustomHttpResult>(AESUtil.AESDecrypt(response.RawBytes, HttpLogic.JTPayKey));
                    // Success needs no action; only failures are logged.
                    if (result != null && result.code == 200)
                    {

                    }
                    else
                    {
                        EVLELIX.Instance().SDKError(string.Format("JTDevicesReport fail code = {0}", result?.code));
                    }

                }
                catch (Exception e)
                {
                    EVLELIX.Instance().SDKError("JTDevicesReport fail:" + e.Message);
                }
            }
            else
            {
                EVLELIX.Instance().SDKError("JTDevicesReport fail:" + response?.ErrorMessage);
            }
        }

        /// <summary>
        /// Starts at -1 and holds one value shared by every caller.
        /// </summary>
        public static int masterType = -1;
    }
}
