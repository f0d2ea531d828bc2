using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using RestSharp;
using GameLibLitJson;
using System.Collections;
using System.Management;
using Microsoft.Win32;
using System.Net.Http;
using System.Timers;
using System.Text;
using System.Web;

namespace SDKBase
{
    public static class HttpLogic
    {
        public static string url = "https://u8.sdkplatform.example";
        public static string devUrl = "https://sdkdev.sdkplatform.example";
        static string grayU8Url = "https://u8-gray.sdkplatform.example";
        static string grayInLandUrl = "sdkapi-gray.sdkplatform.example";
        static string debugUrl = "https://u8test.sdkplatform.example";
        private const string deviceOS = "3";


        private static string getToken = "/user/getToken";
        private static string addDevice = "/user/addDevice";
        private static string getOrderID = "/pay/v3/getOrderID";
        private static string unionDeviceReport = "/user/windows/reportDevice";
        private static string unionQueryDebug = "/sdk/config/queryDebugMode";
        public static string realNameReport = "/realName/realNameReport";

        public static string debugKey = "YOUR_DEBUG_KEY";
        public static string releaseKey = "";
        public const string platformType = "Windows";

        static string deviceID = "";


        private static string GMPayPreDebugUrl = "";
        private static string GMPayPreReleaseUrl = "";
        private static string GMPayPreRleeaseUrlPre = "";
        private static string GMPrePayUrl = "";
        private static string GMNoRolePrePayUrl = "";
        private static string FusionPayInitUrl = "";
        private static string QueryOrderResult = "";

        private const string addictTipUrl = "/sdk/getAntiAddictTipsText";

        private static string SDKInit = "";

        public static AntiAddictTips antiAddictTips;

        public static string JTPayKey = "";
        public static string JTInitKey = "";
        public static string ConfigKey = "";
        public static string GMPayAesKey = "";

        private const string JTTestPayUrl = "https://sdktest.sdkplatform.example";
        private const string JTReleasePayUrl = "https://sdkapi.sdkplatform.example";
        private const string JTOutSeaPayUrl = "https://hwsdkapi.sdkplatform.example";


        private const string JTSLSToken = "/login/other/slsToken";

        public static string version
        {
            get { return EVLELIX.Instance().GetVersion(); }
        }
        
        /// <summary>
        /// 获取设备ID
        /// </summary>
        /// <returns></returns>
        public static string GetDeviceID()
        {
            if (string.IsNullOrEmpty(deviceID))
            {
                deviceID = GetRegitryKey(@"SOFTWARE\Microsoft\Cryptography", "MachineGuid", "Unknow", false);
                return deviceID;
            }
            else
            {
                return deviceID;
            }
        }


        /// <summary>
        /// 获取mac地址
        /// </summary>
        /// <returns></returns>
        private static string GetDeviceMac()
        {
            try
            {
                string mac_address = string.Empty;
                ManagementClass wmi_mc = new ManagementClass("Win32_NetworkAdapterConfiguration");
                ManagementObjectCollection objCol = wmi_mc.GetInstances();
                foreach (ManagementObject wmi_mo in objCol)
                {
                    if ((bool)wmi_mo["IPEnabled"] == true)
                    {
                        mac_address = wmi_mo["MacAddress"].ToString().Trim();
                        wmi_mo.Dispose();
                    }
                }

                return mac_address;
            }
            catch (Exception e)
            {
                return "unknownmac";
            }
        }

        public static void Init()
        {
            debugKey = "YOUR_DEBUG_KEY";
            GMPayPreDebugUrl = "https://mptest.sdkplatform.example";
            GMPayPreReleaseUrl = "https://mp.sdkplatform.example";
            GMPayPreRleeaseUrlPre = "https://mppre.sdkplatform.example";
            GMPrePayUrl = "/pay/order/pre";
            GMNoRolePrePayUrl = "/pay/order/accountPreOrder";
            FusionPayInitUrl = "/pay/payInit";
            QueryOrderResult = "/pay/queryOrderResult";
            SDKInit = "/sdk/init";
            JTPayKey = MyUser.Instance().SDKConfig?.payKey ?? "YOUR_PAY_KEY";
            JTInitKey = "YOUR_INIT_KEY";
            ConfigKey = "YOUR_CONFIG_KEY";
            GMPayAesKey = MyUser.Instance().SDKConfig?.gmKey ?? "YOUR_GM_PAY_AES_KEY";
            debugKey = MyUser.Instance().SDKConfig?.key ?? "YOUR_DEBUG_KEY";
            releaseKey = MyUser.Instance().SDKConfig?.key ?? "YOUR_RELEASE_KEY";
        }

        public static JsonData GetServerReportBase()
        {
            JsonData deviceInfo = new JsonData();
            deviceInfo["mac_address"] = CommonUtil.GetClientMAC();
            deviceInfo["cpu_id"] = CommonUtil.Get_CPUID();

            deviceInfo["win_machine_id"] = CommonUtil.GetMachineGUID();
            deviceInfo["win_product_id"] = CommonUtil.GetWindowProductID();

            deviceInfo["win_uuid"] = CommonUtil.GetBaseBoardID();
            deviceInfo["disk_drivers"] = CommonUtil.GetDiskDrives();
            deviceInfo["display_device_name"] = CommonUtil.GetDisplayDeviceName();
            deviceInfo["cpu_device_name"] = CommonUtil.GetCPUName();
            deviceInfo["total_memory"] = CommonUtil.GetPhysicalMemory();

            deviceInfo["uuid"] = EVLELIX.Instance().GetClientID();

            return deviceInfo;
        }

        /// <summary>
        /// 添加设备
        /// </summary>
        /// <returns></returns>
        public static async Task AddDevice()
        {
            while (CommonUtil.IsCooling("AddDevice",1))
            {
                await Task.Delay(200);
            }

            Dictionary<string, string> form = new Dictionary<string, string>();
            int channelID = EVLELIX.Instance().GetChannelID();
            string packageName = EVLELIX.Instance().GetPackName();

            form.Add("appID", MyUser.Instance().SDKConfig?.gameId.ToString() ?? "");
            form.Add("channelID", channelID.ToString());
            form.Add("channelSortId", EVLELIX.Instance().GetChannelSortID());
            form.Add("sessionId", EVLELIX.Instance().GetSession());
            form.Add("packageName", packageName);
            string subPackage = "";
            if (EVLELIX.Instance().GetSubChannelID() != 0)
            {
                subPackage = $"{EVLELIX.Instance().GetSubChannelID()}_{EVLELIX.Instance().GetSubPackageID()}";
            }
            else
            {
                subPackage = EVLELIX.Instance().GetSubPackageID();
            }

            form.Add("subPackageId", subPackage);
            form.Add("deviceID", EVLELIX.Instance().GetClientID());
            form.Add("sdkVersionCode", version);
            form.Add("deviceOS", deviceOS);
            form.Add("deviceDpi", "0");
            form.Add("deviceType", "0");
            form.Add("mac", GetDeviceMac());
            form.Add("deviceIds", GetServerReportBase().ToJson());
            form.Add("extendId", EVLELIX.Instance().GetExtendId());
            form.Add("appVersion", EVLELIX.Instance().GetAppVersion());
            form.Add("appBuild", EVLELIX.Instance().GetAppBuild());
            form.Add("osVersion", CommonUtil.GetOSVersion());
            form.Add("confPackageName", EVLELIX.Instance().GetConfPackName());
            form.Add("confChannelSortId", EVLELIX.Instance().GetConfChannelSortID());

            StringBuilder sb = new StringBuilder();
            sb.Clear();
            sb.Append("appID=").Append(MyUser.Instance().SDKConfig?.gameId).Append("channelID=")
                .Append(channelID.ToString())
                .Append("deviceDpi=0").Append("deviceID=").Append(EVLELIX.Instance().GetClientID())
                .Append("deviceOS=").Append(deviceOS).Append("deviceType=0").Append("mac=")
                .Append(GetDeviceMac()).Append(EVLELIX.Instance().GetRegion() < 0 ? debugKey : releaseKey);
            var sign = MD5Util.MD5(sb.ToString()).ToLower();
            form.Add("sign", sign);

            var result = await HttpUtil.PostAsync(GetU8Url() + addDevice, form);
            if (!string.IsNullOrEmpty(result.ErrorMessage))
            {
                EVLELIX.Instance()
                    .SDKError("AddDevice fail:" + result.ErrorMessage + " param:" + JsonMapper.ToJson(form), true);
            }
        }

        public static async Task<HttpBaseData> GetToken(string extension, string reportExtend = "")
        {
            while (CommonUtil.IsCooling("GetToken",1))
            {
                await Task.Delay(200);
            }

            if (string.IsNullOrEmpty(extension))
            {
                extension = savaTokenArgvs;
            }

            Dictionary<string, string> form = new Dictionary<string, string>();
            int channelID = EVLELIX.Instance().GetChannelID();
            string packageName = EVLELIX.Instance().GetPackName();

            form.Add("appID", MyUser.Instance().SDKConfig?.gameId.ToString() ?? "");
            form.Add("channelID", channelID.ToString());
            form.Add("channelSortId", EVLELIX.Instance().GetChannelSortID());
            form.Add("sessionId", EVLELIX.Instance().GetSession());
            form.Add("packageName", packageName);
            string subPackage = "";
            if (EVLELIX.Instance().GetSubChannelID() != 0)
            {
                subPackage = $"{EVLELIX.Instance().GetSubChannelID()}_{EVLELIX.Instance().GetSubPackageID()}";
            }
            else
            {
                subPackage = EVLELIX.Instance().GetSubPackageID();
            }

            form.Add("subPackageId", subPackage);
            form.Add("deviceID", EVLELIX.Instance().GetClientID());
            form.Add("sdkVersionCode", version);
            form.Add("extension", extension);
            if (!string.IsNullOrEmpty(reportExtend))
            {
                form.Add("reportExtension", reportExtend);
            }

            form.Add("deviceIds", GetServerReportBase().ToJson());

            form.Add("extendId", EVLELIX.Instance().GetExtendId());
            form.Add("appVersion", EVLELIX.Instance().GetAppVersion());
            form.Add("appBuild", EVLELIX.Instance().GetAppBuild());
            form.Add("osVersion", CommonUtil.GetOSVersion());
            form.Add("platformType", EVLELIX.Instance().GetPlatformType());
            form.Add("confPackageName", EVLELIX.Instance().GetConfPackName());
            form.Add("confChannelSortId", EVLELIX.Instance().GetConfChannelSortID());

            StringBuilder sb = new StringBuilder();
            sb.Clear();
            sb.Append("appID=").Append(form["appID"] ?? "").Append("channelID=").Append(form["channelID"] ?? "")
                .Append("extension=").Append(form["extension"] ?? "")
                .Append(EVLELIX.Instance().GetRegion() < 0 ? debugKey : releaseKey);
            var sign = MD5Util.MD5(sb.ToString()).ToLower();
            form.Add("sign", sign);

            var result = await HttpUtil.PostAsync(GetU8Url() + getToken, form);

            if (result != null && result.StatusCode == HttpStatusCode.OK)
            {
                EVLELIX.Instance().SDKError("非报错 仅上报用 GetToken返回: " + result.Content, true);
                LoginData data = new LoginData(result.Content);
                if (string.IsNullOrEmpty(data.userID))
                {
                    EVLELIX.Instance().SDKError("登录失败，请检查: " + result.Content + "\n" + JsonMapper.ToJson(data), true);
                    EVLELIX.Instance().TraceError("get_token_fail");
                }
                else
                {
                    string sdkToken = MyUser.Instance().GetLoginData()?.sdkToken;
                    if (!string.IsNullOrEmpty(sdkToken))
                    {
                        data.sdkToken = sdkToken;
                    }

                    MyUser.Instance().SetLoginData(data);
                    EVLELIX.Instance().OnLoginSuccess();
                    savaTokenArgvs = extension;
                    EVLELIX.Instance().TraceError("get_token_success");
                }

                return data;
            }
            else
            {
                EVLELIX.Instance()
                    .SDKError("GetToken fail:" + result?.ErrorMessage + " form = " + JsonMapper.ToJson(form), true);
                EVLELIX.Instance().TraceError("get_token_fail");
            }

            return null;
        }

        public static async Task<OrderData> GetOrderID(SDKMsgConfig.PayInfo payInfo)
        {
            Dictionary<string, string> form = new Dictionary<string, string>();
            int channelID = EVLELIX.Instance().GetChannelID();
            string packageName = EVLELIX.Instance().GetPackName();

            form.Add("appID", MyUser.Instance().SDKConfig?.gameId.ToString() ?? "");
            form.Add("channelID", channelID.ToString());
            form.Add("channelSortId", EVLELIX.Instance().GetChannelSortID());
            form.Add("subChannelID", EVLELIX.Instance().GetSubChannelID().ToString());
            form.Add("sessionId", EVLELIX.Instance().GetSession());
            form.Add("packageName", packageName);
            string subPackage = "";
            if (EVLELIX.Instance().GetSubChannelID() != 0)
            {
                subPackage = $"{EVLELIX.Instance().GetSubChannelID()}_{EVLELIX.Instance().GetSubPackageID()}";
            }
            else
            {
                subPackage = EVLELIX.Instance().GetSubPackageID();
            }

            form.Add("subPackageId", subPackage);
            form.Add("deviceID", CommonUtil.GetMachineGUID());
            form.Add("sdkVersionCode", version);
            form.Add("userID", MyUser.Instance().GetLoginData()?.userID ?? "");
            form.Add("signType", "MD5");

            form.Add("money", payInfo.money.ToString());
            form.Add("productID", payInfo.feePointID.ToString());
            form.Add("roleID", payInfo.roleID);
            form.Add("serverName", payInfo.serverName);
            form.Add("serverID", payInfo.serverID);
            form.Add("productName", payInfo.productName);
            if (!string.IsNullOrEmpty(payInfo.productDesc))
            {
                form.Add("productDesc", payInfo.productDesc);
            }
            form.Add("roleName", payInfo.roleName);
            form.Add("cpOrderId", payInfo.gameOrderID);
            if (!string.IsNullOrEmpty(payInfo.extra))
            {
                form.Add("sdkExInfo", payInfo.extra);
            }

            if (!string.IsNullOrEmpty(payInfo.notifyUrl))
            {
                form.Add("notifyUrl", payInfo.notifyUrl);
            }
            else if (!string.IsNullOrEmpty(EVLELIX.Instance().GetPayCallBackUrl()))
            {
                form.Add("notifyUrl", EVLELIX.Instance().GetPayCallBackUrl());
            }

            if (!string.IsNullOrEmpty(payInfo.extension))
            {
                form.Add("extension", payInfo.extension);
            }

            form.Add("deviceIds", GetServerReportBase().ToJson());

            form.Add("extendId", EVLELIX.Instance().GetExtendId());
            form.Add("appVersion", EVLELIX.Instance().GetAppVersion());
            form.Add("appBuild", EVLELIX.Instance().GetAppBuild());
            form.Add("osVersion", CommonUtil.GetOSVersion());
            form.Add("platformType", EVLELIX.Instance().GetPlatformType());
            form.Add("confPackageName", EVLELIX.Instance().GetConfPackName());
            form.Add("confChannelSortId", EVLELIX.Instance().GetConfChannelSortID());

            StringBuilder sb = new StringBuilder();
            sb.Clear();
            sb.Append("userID=").Append(GetValueByKey(form, "userID"))
                .Append("&")
                .Append("productID=").Append(GetValueByKey(form, "productID"))
                .Append("&")
                .Append("money=").Append(GetValueByKey(form, "money"))
                .Append("&")
                .Append("roleID=").Append(GetValueByKey(form, "roleID"))
                .Append("&")
                .Append("roleLevel=").Append(GetValueByKey(form, "roleLevel"))
                .Append("&")
                .Append("serverID=").Append(GetValueByKey(form, "serverID"))
                .Append("&")
                .Append("appID=").Append(GetValueByKey(form, "appID"))
                .Append("&")
                .Append("channelID=").Append(GetValueByKey(form, "channelID"));
            sb.Append(EVLELIX.Instance().GetRegion() < 0 ? debugKey : releaseKey);
            var sign = MD5Util.MD5(WebUtility.UrlEncode(sb.ToString()).Replace("(", "%28").Replace(")", "%29"))
                .ToLower();
            EVLELIX.Instance().SDKLog("sign = " + sign, false);
            form.Add("sign", sign);

            var result = await HttpUtil.PostAsync(GetU8Url() + getOrderID, form);
            if (result != null && result.StatusCode == HttpStatusCode.OK)
            {
                OrderData data = new OrderData(result.Content);

                //失败的话统一传appPayResult
                if (!data.isSuccess)
                {
                    CommonUtil.SendPayFail(data.msg);
                    return data;
                }

                return data;
            }
            else
            {
                EVLELIX.Instance()
                    .SDKError("GetOrderID fail:" + result?.ErrorMessage + " param:" + JsonMapper.ToJson(form),
                        true);
                CommonUtil.SendPayFail("支付失败");
            }

            return null;
        }

        public class AntiAddictParam
        {
            public string realNamePageUrl = "";
            public int realNamePageFlag = 0;
            public int playSecondsLimitFlag = 0;
            public int reportOnlineSeconds = 0;
            public int juvenilesPlaySeconds = 0;
            public int touristLimitResetFlag = 0;
            public int touristPlaySeconds = 0;
            public int preShowRealNameTipSeconds = 0;
            public int preShowLimitTipSeconds = 0;
        }



        public static string GetGameOrderID(SDKMsgConfig.GMPayInfo gmPayInfo)
        {
            JsonData body = new JsonData();
            body["cpExtendParam"] = gmPayInfo.cpExtendParam;
            body["feepointId"] = gmPayInfo.feepointId.ToString();
            body["gameUid"] = (MyUser.Instance().SDKConfig?.gmAppid ?? "YOUR_GM_APP_ID");

            body["money"] = gmPayInfo.money.ToString();
            body["propId"] = gmPayInfo.propId;
            body["propName"] = gmPayInfo.propName;
            body["roleId"] = gmPayInfo.roleId;
            body["roleName"] = gmPayInfo.roleName;
            body["sdkAccountId"] = gmPayInfo.sdkAccountId;
            body["serverId"] = gmPayInfo.serverId;
            body["serverName"] = gmPayInfo.serverName;
            if (!string.IsNullOrEmpty(gmPayInfo.region))
            {
                body["region"] = gmPayInfo.region;
            }

            EVLELIX.Instance().SDKLog(JsonMapper.ToJson(body), false);
            var result = HttpUtil.Post(GetGmPayPreUrl() + GMPrePayUrl, AESUtil.AesEncryptBytes(JsonMapper.ToJson(body), GMPayAesKey));
            if (result != null && result.StatusCode == HttpStatusCode.OK)
            {
                try
                {
                    EVLELIX.Instance().SDKLog(AESUtil.AESDecrypt(result.RawBytes, GMPayAesKey), false);
                    GMOrderData data = JsonMapper.ToObject<GMOrderData>(AESUtil.AESDecrypt(result.RawBytes, GMPayAesKey));
                    if (data.code == 200)
                    {
                        return data.data.orderId;
                    }

                    EVLELIX.Instance()
                        .SDKError(string.Format("GetGameOrderID fail:{0}|{1}", data.code, data.msg), true);
                    CommonUtil.SendPayFail("获取订单失败");
                }
                catch (Exception ex)
                {
                    EVLELIX.Instance().SDKError(ex.Message, true);
                }
            }
            else
            {
                EVLELIX.Instance()
                    .SDKError("GetGameOrderID fail:" + result?.ErrorMessage + "\n param:" + JsonMapper.ToJson(body),
                        true);
            }

            return "";
        }

        public static string GetGameOrderID(SDKMsgConfig.NoRolePayInfo noRolePayInfo)
        {
            JsonData body = new JsonData();
            body["cpExtendParam"] = noRolePayInfo.cpExtendParam;
            body["feepointId"] = noRolePayInfo.feepointId;
            body["gameUid"] = (MyUser.Instance().SDKConfig?.gmAppid ?? "YOUR_GM_APP_ID");
            if (string.IsNullOrEmpty(noRolePayInfo.sdkAccountId))
            {
                body["sdkAccountId"] = MyUser.Instance().GetLoginData().userID;
            }
            else
            {
                body["sdkAccountId"] = noRolePayInfo.sdkAccountId;
            }

            body["channelZoneId"] = noRolePayInfo.channelZoneId;

            body["money"] = noRolePayInfo.money;
            body["propId"] = noRolePayInfo.propId;
            body["propName"] = noRolePayInfo.propName;
            int? channelId = MyUser.Instance().SDKConfig?.channelId;
            body["channelId"] = channelId.HasValue ? (JsonData)channelId.Value : null;
            if (!string.IsNullOrEmpty(noRolePayInfo.region))
            {
                body["region"] = noRolePayInfo.region;
            }

            EVLELIX.Instance().SDKLog(JsonMapper.ToJson(body), false);
            var result = HttpUtil.Post(GetGmPayPreUrl() + GMNoRolePrePayUrl, AESUtil.AesEncryptBytes(JsonMapper.ToJson(body), GMPayAesKey));
            if (result != null && result.StatusCode == HttpStatusCode.OK)
            {
                try
                {
                    EVLELIX.Instance().SDKLog(AESUtil.AESDecrypt(result.RawBytes, GMPayAesKey), false);
                    GMOrderData data = JsonMapper.ToObject<GMOrderData>(AESUtil.AESDecrypt(result.RawBytes, GMPayAesKey));
                    if (data.code == 200)
                    {
                        return data.data.orderId;
                    }

                    EVLELIX.Instance()
                        .SDKError(string.Format("GetGameOrderID fail:{0}|{1}", data.code, data.msg), true);
                    CommonUtil.SendPayFail("获取订单失败");
                }
                catch (Exception ex)
                {
                    EVLELIX.Instance().SDKError(ex.Message, true);
                }
            }
            else
            {
                EVLELIX.Instance()
                    .SDKError("GetGameOrderID fail:" + result?.ErrorMessage + "\n param:" + JsonMapper.ToJson(body),
                        true);
            }

            return "";
        }


        public class FusionPayJson
        {
            public FusionPayData data;
            public int state = 0;
            public string message = "";
        }

        public class FusionPayData
        {
            public string h5Url = "";
            public int orderState = 0;
        }

        public static async Task<string> FusionPayInit(SDKMsgConfig.PayInfo info)
        {
            Dictionary<string, string> form = new Dictionary<string, string>();
            int channelID = EVLELIX.Instance().GetChannelID();
            string packageName = EVLELIX.Instance().GetPackName();

            form.Add("appID", MyUser.Instance().SDKConfig?.gameId.ToString() ?? "");
            form.Add("channelID", channelID.ToString());
            form.Add("channelSortId", EVLELIX.Instance().GetChannelSortID());
            form.Add("packageName", packageName);
            string subPackage = "";
            if (EVLELIX.Instance().GetSubChannelID() != 0)
            {
                subPackage = $"{EVLELIX.Instance().GetSubChannelID()}_{EVLELIX.Instance().GetSubPackageID()}";
            }
            else
            {
                subPackage = EVLELIX.Instance().GetSubPackageID();
            }

            form.Add("subPackageId", subPackage);
            form.Add("deviceID", EVLELIX.Instance().GetClientID());

            form.Add("confPackageName", EVLELIX.Instance().GetConfPackName());
            form.Add("confChannelSortId", EVLELIX.Instance().GetConfChannelSortID());

            StringBuilder sb = new StringBuilder();
            sb.Clear();
            sb.Append("appID=").Append(MyUser.Instance().SDKConfig?.gameId).Append("&")
                .Append("channelID=").Append(channelID.ToString()).Append("&")
                .Append("deviceID=").Append(EVLELIX.Instance().GetClientID()).Append("&")
                .Append("packageName=").Append(packageName);
            sb.Append(EVLELIX.Instance().GetRegion() < 0 ? debugKey : releaseKey);
            var sign = MD5Util.MD5(sb.ToString()).ToLower();
            form.Add("sign", sign);

            var result = await HttpUtil.PostAsync(GetU8Url() + FusionPayInitUrl, form);
            if (result != null && result.StatusCode == HttpStatusCode.OK)
            {
                try
                {
                    FusionPayJson json = JsonMapper.ToObject<FusionPayJson>(result.Content);
                    if (json != null && json.data != null)
                    {
                        return GetFusionUrl(json.data.h5Url, info);
                    }
                    else
                    {
                        EVLELIX.Instance().SDKError("获取支付链接失败："+(result?.Content ?? "result content为空"), true);
                        return "";
                    }
                    
                }
                catch (Exception e)
                {
                    EVLELIX.Instance().SDKError("FusionPayInit fail:" + e.Message + "\n " + result.Content,
                        true);
                }
            }
            else
            {
                EVLELIX.Instance().SDKError("FusionPayInit fail:" + result?.ErrorMessage,
                    true);
            }

            return "";
        }

        public static string GetFusionUrl(string h5Url, SDKMsgConfig.PayInfo payInfo)
        {
            string[] urlArray = h5Url.Split('?');
            if (urlArray.Length != 2)
            {
                EVLELIX.Instance().SDKError("h5格式解析异常："+h5Url, true);
                return h5Url;
            }

            string[] items = urlArray[1].Split('&');
            string fullUrl = urlArray[0] + "?";
            for (int i = 0; i < items.Length; i++)
            {
                string[] nametexts = items[i].Split('=');
                if (nametexts[0] != "data")
                {
                    fullUrl += items[i] + "&";
                }
                else
                {
                    string text = HttpUtility.UrlDecode(nametexts[1], Encoding.UTF8);
                    JsonData json = JsonMapper.ToObject(text);
                    int? gameId = MyUser.Instance().SDKConfig?.gameId;
                    json["appID"] = gameId.HasValue ? (JsonData)gameId.Value : null;
                    json["channelID"] = EVLELIX.Instance().GetChannelID();
                    json["channelSortId"] = EVLELIX.Instance().GetChannelSortID();
                    json["sessionId"] = EVLELIX.Instance().GetSession();
                    json["packageName"] = EVLELIX.Instance().GetPackName();
                    json["deviceId"] = EVLELIX.Instance().GetClientID();
                    json["sdkVersionCode"] = version;
                    json["subChannelID"] = EVLELIX.Instance().GetSubChannelID();
                    json["userID"] = MyUser.Instance().GetLoginData()?.userID;
                    json["signType"] = "MD5";
                    json["money"] = payInfo.money;
                    json["productID"] = payInfo.productID;
                    json["roleID"] = payInfo.roleID;
                    json["serverName"] = payInfo.serverName;
                    json["serverID"] = payInfo.serverID;
                    json["productName"] = payInfo.productName;
                    json["productDesc"] = payInfo.productDesc;
                    json["roleName"] = payInfo.roleName;

                    if (!string.IsNullOrEmpty(payInfo.notifyUrl))
                    {
                        json["notifyUrl"] = payInfo.notifyUrl;
                    }

                    json["roleLevel"] = payInfo.roleLevel;
                    json["cpOrderId"] = payInfo.gameOrderID;

                    json["deviceIds"] = GetServerReportBase().ToJson();
                    json["extendId"] = EVLELIX.Instance().GetExtendId();
                    json["appVersion"] = EVLELIX.Instance().GetAppVersion();
                    json["appBuild"] = EVLELIX.Instance().GetAppBuild();
                    json["osVersion"] = CommonUtil.GetOSVersion();
                    json["platformType"] = CommonUtil.GetOSVersion();
                    json["extension"] = payInfo.gameOrderID;

                    StringBuilder sb = new StringBuilder(150);
                    sb.Append("userID=").Append(json["userID"]).Append("&")
                        .Append("productID=").Append(json["productID"])
                        .Append("&")
                        .Append("productName=").Append(json["productName"])
                        .Append("&")
                        .Append("productDesc=").Append(json["productDesc"])
                        .Append("&")
                        .Append("money=").Append(payInfo.money)
                        .Append("&")
                        .Append("roleID=").Append(payInfo.roleID)
                        .Append("&")
                        .Append("roleName=").Append(payInfo.roleName)
                        .Append("&")
                        .Append("roleLevel=").Append(payInfo.roleLevel)
                        .Append("&")
                        .Append("serverID=").Append(payInfo.serverID)
                        .Append("&")
                        .Append("serverName=").Append(payInfo.serverName)
                        .Append("&")
                        .Append("appID=").Append(json["appID"])
                        .Append("&")
                        .Append("channelID=").Append(json["channelID"])
                        .Append("&")
                        .Append("subChannelID=").Append(json["subChannelID"])
                        .Append("&")
                        .Append("extension=").Append(payInfo.gameOrderID);
                    if (!string.IsNullOrEmpty(payInfo.notifyUrl))
                    {
                        sb.Append("&notifyUrl=").Append(payInfo.notifyUrl);
                    }

                    int plainLength = sb.Length;
                    sb.Append(EVLELIX.Instance().GetRegion() < 0 ? debugKey : releaseKey);

                    var sign = MD5Util.MD5(WebUtility.UrlEncode(sb.ToString()).Replace("(", "%28")
                        .Replace(")", "%29")).ToLower();
                    json["sign"] = sign;
                    fullUrl += "data=" + json.ToJson() + "&";
                    EVLELIX.Instance().SDKLog(string.Format("签名原文:{0}", sb.ToString(0, plainLength)), false);
                }
            }

            if (string.IsNullOrEmpty(fullUrl))
            {
                return "";
            }

            EVLELIX.Instance().SDKLog("url=" + fullUrl, false);
            return fullUrl.Substring(0, fullUrl.Length - 1);
        }

        public static async Task<string> QueryOrder(string orderID)
        {
            Dictionary<string, string> form = new Dictionary<string, string>();
            int channelID = EVLELIX.Instance().GetChannelID();
            string packageName = EVLELIX.Instance().GetPackName();

            form.Add("appID", MyUser.Instance().SDKConfig?.gameId.ToString() ?? "");
            form.Add("channelID", channelID.ToString());
            form.Add("orderID", orderID);
            form.Add("packageName", packageName);
            string subPackage = "";
            if (EVLELIX.Instance().GetSubChannelID() != 0)
            {
                subPackage = $"{EVLELIX.Instance().GetSubChannelID()}_{EVLELIX.Instance().GetSubPackageID()}";
            }
            else
            {
                subPackage = EVLELIX.Instance().GetSubPackageID();
            }

            form.Add("subPackageId", subPackage);

            form.Add("confPackageName", EVLELIX.Instance().GetConfPackName());
            form.Add("confChannelSortId", EVLELIX.Instance().GetConfChannelSortID());

            StringBuilder sb = new StringBuilder();
            sb.Clear();
            sb.Append("appID=").Append(MyUser.Instance().SDKConfig?.gameId).Append("&")
                .Append("channelID=").Append(channelID.ToString()).Append("&")
                .Append("orderID=").Append(orderID).Append("&")
                .Append("packageName=").Append(packageName);
            sb.Append(EVLELIX.Instance().GetRegion() < 0 ? debugKey : releaseKey);
            var sign = MD5Util.MD5(sb.ToString()).ToLower();
            form.Add("sign", sign);

            var result = await HttpUtil.PostAsync(GetU8Url() + QueryOrderResult, form);
            if (result != null && result.StatusCode == HttpStatusCode.OK)
            {
                try
                {
                    FusionPayJson json = JsonMapper.ToObject<FusionPayJson>(result.Content);
                    if (json != null && json.data != null)
                    {
                        if (json.data.orderState == 2 || json.data.orderState == 3)
                        {
                            if (queryOrderTimer != null)
                            {
                                queryOrderTimer.Stop();
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    EVLELIX.Instance().SDKError("FusionPayInit fail:" + e.Message + "\n " + result.Content,
                        true);
                }
            }
            else
            {
                EVLELIX.Instance().SDKError("FusionPayInit fail:" + result?.ErrorMessage,
                    true);
            }

            return "";
        }


        public static string GetU8Url()
        {
            switch (EVLELIX.Instance().GetRegion())
            {
                case -1:
                    return devUrl;
                case 0:
                    return debugUrl;
                case 1:
                    return grayU8Url;
                case 2:
                {
                    EVLELIX.Instance().SDKLog("gray_domain = " + gray_domain, false);
                    if (string.IsNullOrEmpty(gray_domain))
                    {
                        return url;
                    }

                    return gray_domain;
                }
                default:
                    return url;
            }
        }

        private static string evn = "";

        public static string gray_domain = "";
        
        public static async Task InitU8Url(){
            EVLELIX.Instance().SDKLog("InitU8Url",false);
            Dictionary<string, string> form = new Dictionary<string, string>();
            int channelID = EVLELIX.Instance().GetChannelID();
            form.Add("channelId", channelID.ToString());
            form.Add("deviceID", CommonUtil.GetMachineGUID());
            StringBuilder sb = new StringBuilder();
            sb.Clear();
            sb.Append("channelId=").Append(channelID.ToString()).Append("deviceID=")
                .Append(CommonUtil.GetMachineGUID()).Append(EVLELIX.Instance()
                    .GetRegion() < 0 ? debugKey : releaseKey);
            var sign = MD5Util.MD5(sb.ToString()).ToLower();

            form.Add("sign", sign);
            var result = await HttpUtil.PostAsync(GetU8Url() + SDKInit, form);
            if (result == null || string.IsNullOrEmpty(result.Content) || result.StatusCode != HttpStatusCode.OK)
            {
                EVLELIX.Instance().SDKError("返回失败：" + GetU8Url() + SDKInit, true);
                return;
            }
            JsonData json = JsonMapper.ToObject(result.Content);
            if (json.ContainsKey("data") && json["data"].IsObject)
            {
                if (json["data"].ContainsKey("evn"))
                {
                    evn = json["data"]["evn"].ToString();
                }
                if (json["data"].ContainsKey("gray-domain"))
                {
                    gray_domain = json["data"]["gray-domain"].ToString();
                }
                if (json["data"].ContainsKey("antiAddictParam"))
                {
                    try
                    {
                        JsonData tmp = json["data"]["antiAddictParam"];
                        MyUser.Instance().AntiAddict = JsonMapper.ToObject<AntiAddictParam>(tmp.ToJson());
                    }
                    catch (Exception e)
                    {
                        EVLELIX.Instance().SDKError("antiAddictParam fail : " + e.Message, true);
                        MyUser.Instance().AntiAddict = null;
                    }
                }

                if (json["data"].ContainsKey("tokenExpireDuration"))
                {
                    MyUser.Instance().tokenExpireDuration = (long) json["data"]["tokenExpireDuration"];
                }
                
                if (json["data"].ContainsKey("userBindUrl"))
                {
                    MyUser.Instance().channelBindUrl = json["data"]["userBindUrl"].ToString();
                    EVLELIX.Instance().SDKLog("MyUser.Instance().userBindUrl = " + MyUser.Instance().channelBindUrl , false);
                }
                
                if (json["data"].ContainsKey("userBindWxUrl"))
                {
                    MyUser.Instance().userBindWxUrl = json["data"]["userBindWxUrl"].ToString();
                    EVLELIX.Instance().SDKLog("MyUser.Instance().userBindWxUrl = " + MyUser.Instance().userBindWxUrl , false);
                }
                
                if (json["data"].ContainsKey("userUnbindUrl"))
                {
                    MyUser.Instance().userUnbindWxUrl = json["data"]["userUnbindUrl"].ToString();
                    EVLELIX.Instance().SDKLog("MyUser.Instance().userUnbindUrl = " + MyUser.Instance().userUnbindWxUrl ,isLogRelease: false);
                }

                if (json["data"].ContainsKey("userBindSwitch"))
                {
                    MyUser.Instance().userBindSwitch = (int)json["data"]["userBindSwitch"];
                    EVLELIX.Instance().SDKLog(string.Format("MyUser.Instance().userBindSwitch = {0}",MyUser.Instance().userBindSwitch ), false);
                }
            }
            
        }
        
        public static async Task GetAddictTips()
        {
            Dictionary<string, string> form = new Dictionary<string, string>();
            int channelID = EVLELIX.Instance().GetChannelID();
            form.Add("channelId", channelID.ToString());
            StringBuilder sb = new StringBuilder();
            sb.Clear();
            sb.Append("channelId=").Append(channelID.ToString()).Append( EVLELIX.Instance()
                .GetRegion() < 0 ? debugKey : releaseKey);
            var sign = MD5Util.MD5(sb.ToString()).ToLower();

            form.Add("sign", sign);
            var result = await HttpUtil.PostAsync(GetU8Url() + addictTipUrl, form);
            if (result == null || string.IsNullOrEmpty(result.Content) || result.StatusCode != HttpStatusCode.OK)
            {
                EVLELIX.Instance().SDKError("返回失败：" + GetU8Url() + addictTipUrl, true);
                return;
            }

            try
            {
                antiAddictTips = JsonMapper.ToObject<AntiAddictTips>(result.Content);
            }
            catch (Exception e)
            {
                EVLELIX.Instance().SDKError("GetAddictTips fail:" + e.Message, true);
            }
        }
        
        public static void StartTimeToQueryOrder(string orderId)
        {
            if (queryOrderTimer != null)
            {
                queryOrderTimer.Stop();
            }

            queryOrderTimer = new Timer();
            queryOrderTimer.Elapsed += async (sender, args) =>
            {
                await QueryOrder(orderId);
            };
            queryOrderTimer.Interval = 2000;
            queryOrderTimer.AutoReset = true;
            queryOrderTimer.Start();
        }

        private static Timer queryOrderTimer = new Timer();

        private static string savaTokenArgvs = "";

        public static bool isScanLogin = false;

        public static void TrackError(string msg, int index = 0, int type = 0, string key= "")
        {
            string trackBaseUrl = MyUser.Instance().SDKConfig?.webTrackBaseUrl;
            if (string.IsNullOrEmpty(trackBaseUrl))
            {
                return;
            }

            if (listErrorMsg.Contains(msg))
            {
                return;
            }
            listErrorMsg.Add(msg);
            _ = Task.Run(async () =>
            {
                await HttpUtil.GetAsync(trackBaseUrl + GetTrackBaseMsg(index, type, key) + "&errorMsg=" + HttpUtility.UrlEncode(msg));
            }).ConfigureAwait(false);

        }

        private static List<string> listErrorMsg = new List<string>();

        private static string GetTrackBaseMsg(int index = 0, int type = 0, string key="")
        {
            try
            {
                var dic = new Dictionary<string, string>();
                dic.Add("userID", MyUser.Instance().GetLoginData()?.userID);
                dic.Add("sdkUserId", MyUser.Instance().GetLoginData()?.sdkUserID);
                dic.Add("time", DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss"));
                dic.Add("displayDevice", CommonUtil.GetDisplayDeviceName());
                dic.Add("machineId", CommonUtil.GetMachineGUID());
                dic.Add("session", EVLELIX.Instance().GetSession());
                dic.Add("dllName", MyUser.Instance().SDKConfig?.dllName ?? "unknown");
                dic.Add("cpuCounter", CommonUtil.GetCpuCounter().ToString());
                dic.Add("ramCounter", CommonUtil.GetRamCounter().ToString());
                dic.Add("winVersion", CommonUtil.GetOSVersion());
                dic.Add("sdkVersion", string.IsNullOrEmpty(EVLELIX.Instance().GetVersion()) ? version : EVLELIX.Instance().GetVersion());
                dic.Add("packageName", EVLELIX.Instance().GetPackName());
                dic.Add("uuid", EVLELIX.Instance().GetClientID());
                dic.Add("type", type == 0 ? "info" : "error");
                dic.Add("key", key);
                dic.Add("channelSortID", EVLELIX.Instance().GetConfChannelSortID());
                dic.Add("region", MyUser.Instance().SDKConfig?.region.ToString());
                string map = "";
                foreach (KeyValuePair<string, string> stringStringPair in dic)
                {
                    map = map + "&" + stringStringPair.Key + "=" + HttpUtility.UrlEncode(stringStringPair.Value);
                }

                return map;
            }
            catch (Exception exception)
            {
                return "";
            }
        }

        public static async Task<JsonData> GetSLSToken()
        {
            JsonData body = new JsonData();
            body["body"] = new JsonData();
            var result = await HttpUtil.PostAsync(GetJTUrl() + JTSLSToken,
                AESUtil.AesEncryptBytes(JsonMapper.ToJson(body), JTPayKey));

            JsonData data = null;
            try
            {
                EVLELIX.Instance().SDKLog("slsToken = " + AESUtil.AESDecrypt(result.RawBytes, JTPayKey),false);
                data = JsonMapper.ToObject(AESUtil.AESDecrypt(result.RawBytes, JTPayKey));
            }
            catch (Exception e)
            {
                // 请求失败或回包解不开时走下面的失败分支
                EVLELIX.Instance().SDKLog("slsToken decrypt fail:" + e.Message, false);
            }
            if (data != null && data.ContainsKey("code") && data["code"].ToString() == "200")
            {
                try
                {
                    EVLELIX.Instance().SDKLog(data.ToJson(), false);
                    return data;
                }
                catch (Exception e)
                {
                    EVLELIX.Instance().SDKError("GetSLSToken fail:" + e.Message, true);
                }
            }
            else
            {
                EVLELIX.Instance().SDKError("GetSLSToken fail:" + result?.ErrorMessage, true);
            }

            return null;
        }


        public static async Task UnionDeviceReport()
        {
            Dictionary<string, string> form = new Dictionary<string, string>();
            try
            {
                int channelID = EVLELIX.Instance().GetChannelID();
                string packageName = EVLELIX.Instance().GetPackName();

                form.Add("appID", MyUser.Instance().SDKConfig?.gameId.ToString() ?? "");
                form.Add("channelID", channelID.ToString());
                form.Add("channelSortId", EVLELIX.Instance().GetChannelSortID());
                form.Add("subChannelID", EVLELIX.Instance().GetSubChannelID().ToString());
                form.Add("sessionId", EVLELIX.Instance().GetSession());
                form.Add("packageName", packageName);
                string subPackage = "";
                if (EVLELIX.Instance().GetSubChannelID() != 0)
                {
                    subPackage = $"{EVLELIX.Instance().GetSubChannelID()}_{EVLELIX.Instance().GetSubPackageID()}";
                }
                else
                {
                    subPackage = EVLELIX.Instance().GetSubPackageID();
                }

                form.Add("subPackageId", subPackage);
                form.Add("deviceID", CommonUtil.GetMachineGUID());
                form.Add("uuid", CommonUtil.GetUUID());
                form.Add("sdkVersionCode", version);
                form.Add("userID", MyUser.Instance().GetLoginData()?.userID ?? "");
                form.Add("signType", "MD5");

                form.Add("sdkVersion", EVLELIX.Instance().GetVersion());
                form.Add("sdkBuild", EVLELIX.Instance().GetAppBuild());
                form.Add("sdkAnalysisVersion", "unknown");
                form.Add("sdkAnalysisBuild", "unknown");
                form.Add("deviceModel", CommonUtil.GetDisplayDeviceName());
                form.Add("userAgent", "unknown");
                form.Add("extendId", EVLELIX.Instance().GetExtendId());
                form.Add("appVersion", EVLELIX.Instance().GetAppVersion());
                form.Add("appBuild", EVLELIX.Instance().GetAppBuild());
                form.Add("osVersion", CommonUtil.GetOSVersion());
                form.Add("platformType", EVLELIX.Instance().GetPlatformType());
                form.Add("confPackageName", EVLELIX.Instance().GetConfPackName());
                form.Add("confChannelSortId", EVLELIX.Instance().GetConfChannelSortID());
                form.Add("macAddress", CommonUtil.GetClientMAC());
                form.Add("cpuId", CommonUtil.Get_CPUID());
                form.Add("winMachineId", CommonUtil.GetMachineGUID());
                form.Add("winProductId", CommonUtil.GetWindowProductID());
                form.Add("winUuid", CommonUtil.GetBaseBoardID());
                form.Add("diskDrivers", CommonUtil.GetDiskDrives());
                form.Add("displayDeviceName", CommonUtil.GetDisplayDeviceName());
                form.Add("cpuDeviceName", CommonUtil.GetCPUName());
                form.Add("totalMemory", CommonUtil.GetPhysicalMemory());
                EVLELIX.Instance().SDKLog("UnionDeviceReport2", false);
                StringBuilder sb = new StringBuilder();
                sb.Clear();
                sb.Append("channelID=").Append(GetValueByKey(form, "channelID"))
                    .Append("channelSortId=").Append(GetValueByKey(form, "channelSortId")).Append("deviceID=")
                    .Append(GetValueByKey(form, "deviceID")).Append("packageName=").Append(GetValueByKey(form, "packageName"));

                sb.Append(EVLELIX.Instance().GetRegion() < 0 ? debugKey : releaseKey);
                var sign = MD5Util.MD5(sb.ToString());
                form.Add("sign", sign);
                var result = await HttpUtil.PostAsync(GetU8Url() + unionDeviceReport, form);
            }
            catch (Exception ex)
            {
                EVLELIX.Instance().SDKError("UnionDeviceReport fail:" + ex.Message, true);
            }
        }

        public static async Task<bool> UnionQueryDebug()
        {
            Dictionary<string, string> form = new Dictionary<string, string>();
            try
            {
                int channelID = EVLELIX.Instance().GetChannelID();
                string packageName = EVLELIX.Instance().GetPackName();

                form.Add("appID", MyUser.Instance().SDKConfig?.gameId.ToString() ?? "");
                form.Add("channelID", channelID.ToString());
                form.Add("deviceID", CommonUtil.GetMachineGUID());
                string lastLoginInfo =  EVLELIX.Instance().GetPlayerPref("LastLoginInfo", "");
                LoginData tmpLogin = null;
                if (!string.IsNullOrEmpty(lastLoginInfo))
                {
                    try
                    {
                        tmpLogin = JsonMapper.ToObject<LoginData>(lastLoginInfo);
                    }
                    catch{}
                }
                
                string debugIdentifier = $"{CommonUtil.GetUUID()};{tmpLogin?.sdkUserID};{tmpLogin?.userID}";
                form.Add("debugIdentifier", debugIdentifier);

                StringBuilder sb = new StringBuilder();
                sb.Clear();
                sb.Append("appID=").Append(GetValueByKey(form, "appID"))
                    .Append("channelID=").Append(GetValueByKey(form, "channelID")).Append("debugIdentifier=").Append(WebUtility.UrlEncode(GetValueByKey(form, "debugIdentifier"))).Append("deviceID=").Append(GetValueByKey(form, "deviceID"));
                int plainLength = sb.Length;
                sb.Append(EVLELIX.Instance().GetRegion() < 0 ? debugKey : releaseKey);
                EVLELIX.Instance().SDKLog($"sign before = {sb.ToString(0, plainLength)}",isLogRelease: false);
                var sign = MD5Util.MD5(sb.ToString());
                form.Add("sign", sign);
                var result = await HttpUtil.PostAsync(GetU8Url() + unionQueryDebug, form);
                if (result != null && result.StatusCode == HttpStatusCode.OK)
                {
                    JsonData json = JsonMapper.ToObject(result.Content);
                    string debugMode = json["data"]["debugMode"].ToString();

                    return debugMode == "1";
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                EVLELIX.Instance().SDKError("UnionQueryDebug fail:" + ex.Message, true);
            }

            return false;
        }

        public static string GetValueByKey(IDictionary<string, string> dic, string key, string defaultStr = "")
        {
            if (dic.ContainsKey(key))
            {
                if (string.IsNullOrEmpty(dic[key]))
                {
                    return defaultStr;
                }
                else
                {
                    return dic[key];
                }
            }
            else if (!string.IsNullOrEmpty(defaultStr))
            {
                return defaultStr;
            }
            else
            {
                return "";
            }
        }

        private static string GetGmPayPreUrl()
        {
            switch (EVLELIX.Instance().GetRegion())
            {
                case 0:
                    return GMPayPreRleeaseUrlPre;
                case -1:
                    return GMPayPreDebugUrl;
                case 1:
                    return GMPayPreReleaseUrl;
                case 2:
                    return GMPayPreReleaseUrl;
                case 3:
                    return GMPayPreReleaseUrl;
            }

            return GMPayPreDebugUrl;
        }

        public static string GetJTUrl()
        {
            switch (EVLELIX.Instance().GetRegion())
            {
                case 0:
                    return JTTestPayUrl;
                case 1:
                    return "https://sdkapi-gray.sdkplatform.example";
                case 2:
                    return JTReleasePayUrl;
                case 3:
                    return JTOutSeaPayUrl;
                case -1:
                    return JTTestPayUrl;
            }

            return JTTestPayUrl;
        }

        private static string GetRegitryKey(string path, string key, string defaultValue = "Unknow",
            bool isCurUser = false)
        {
            try
            {
                RegistryKey rkt = null;
                RegistryKey rkt32 = null;
                if (isCurUser)
                {
                    rkt = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64);
                    rkt32 = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry32);
                }
                else
                {
                    rkt = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                    rkt32 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                }

                RegistryKey rkt2 = rkt.OpenSubKey(path, RegistryKeyPermissionCheck.ReadSubTree);
                RegistryKey rkt2_32 = rkt32.OpenSubKey(path, RegistryKeyPermissionCheck.ReadSubTree);

                object result = null;

                if (rkt2 != null)
                {
                    result = rkt2.GetValue(key, "default");
                    rkt2.Close();
                    rkt2.Dispose();
                }

                object result2 = null;
                if (rkt2_32 != null)
                {
                    result2 = rkt2_32.GetValue(key, "default");
                    rkt2_32.Close();
                    rkt2_32.Dispose();
                }

                if (rkt != null)
                {
                    rkt.Close();
                    rkt.Dispose();
                }

                if (rkt32 != null)
                {
                    rkt32.Close();
                    rkt32.Dispose();
                }

                rkt2 = null;
                rkt2_32 = null;
                rkt = null;
                rkt32 = null;
                if (result != null && result.ToString() != "default")
                {
                    return result.ToString();
                }
                else
                {
                    if (result2 != null && result2.ToString() != "default")
                    {
                        return result2.ToString();
                    }
                }
            }
            catch
            {
                return defaultValue;
            }

            return defaultValue;
        }
    }
}
