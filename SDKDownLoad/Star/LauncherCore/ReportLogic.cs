/*
 * Builds analytics payloads. GetPublicArgs collects common device, channel, account and role
 * fields, and callers add event-specific fields to that object. GetReportData then wraps it in an
 * event envelope and returns a form-style string for HttpUtil.ReportThink.
 */
using System;
using System.Threading.Tasks;
using GameLibLitJson;
using SDKBase;

namespace Star.LauncherCore {
    public static class ReportLogic {
        public static string GetReportData(string event_name, JsonData properties, bool isFirst = false) {
            
            // Without a configured appid no payload is built, and callers receive an empty string.
            if (string.IsNullOrEmpty(SDKBase.Singleton<MyUser>.Instance().SDKConfig?.appid)) {
                SDKBase.Singleton<EVLELIX>.Instance().SDKLog("数数id没有配置");
                return "";
            }
            
            JsonData platform = new JsonData();
            // Envelope fields use the # prefix and sit beside, not inside, properties.
            platform["#distinct_id"] = AppUtils.GetLauncherUid();
            platform["#event_name"] = event_name;
            platform["#type"] = "track";
            platform["#time"] = CommonUtil.GetReportTime();
            if(isFirst) {
                platform["#first_check_id"] = AppUtils.GetLauncherUid();
            }
            // Defaults are written into the caller's properties object itself and never overwrite
            // values the caller already set.
            if (!properties.ContainsKey("#lib")) {
                properties["#lib"] = "tga_C#";
            }
            if (!properties.ContainsKey("#lib_version")) {
                properties["#lib_version"] = "2.0.0";
            }
            platform["properties"] = properties;
            // Example: appid abc gives source=server&appid=abc&dryRun=0&data= followed by the
            // URL-encoded JSON of the whole envelope.
            return "source=server&appid="+SDKBase.Singleton<MyUser>.Instance().SDKConfig?.appid + "&dryRun=0&data=" + System.Web.HttpUtility.UrlEncode(platform.ToJson());
        }
            
        /// <summary>
        /// Nothing inside is awaited, so the task completes synchronously. Any exception is logged
        /// and yields an empty JsonData instead of a partial one.
        /// </summary>
        public static async Task<JsonData> GetPublicArgs()
        {
            try {
                JsonData info = new JsonData();
                info["session_id"] = AppUtils.GetSession();
                // A missing channel sort id, package name, account id or channel account id
                // becomes a single space rather than null.
                info["channel_sort_id"] = SDKBase.Singleton<EVLELIX>.Instance().GetChannelSortID() ?? " ";
                info["package_name"] = SDKBase.Singleton<EVLELIX>.Instance().GetPackName() ?? " ";
                string subPackage = "";
                // A nonzero sub-channel id prefixes the sub-package id, so 3 and 7 give 3_7; with
                // 0 the sub-package id stands alone.
                if (SDKBase.Singleton<EVLELIX>.Instance().GetSubChannelID() != 0) {
                    subPackage =
                            $"{SDKBase.Singleton<EVLELIX>.Instance().GetSubChannelID()}_{SDKBase.Singleton<EVLELIX>.Instance().GetSubPackageID()}";
                } else {
                    subPackage = SDKBase.Singleton<EVLELIX>.Instance().GetSubPackageID();
                }
                info["subpackage_id"] = subPackage;
                info["extend_id"] = SDKBase.Singleton<EVLELIX>.Instance().GetExtendId();
                info["mac_address"] = CommonUtil.GetClientMAC();
                info["cpu_id"] = CommonUtil.Get_CPUID();
                info["win_machine_id"] = CommonUtil.GetMachineGUID();
                info["win_product_id"] = CommonUtil.GetWindowProductID();
                info["win_uuid"] = CommonUtil.GetBaseBoardID();
                info["uuid"] = AppUtils.GetLauncherUid();
                info["app_version"] = SDKBase.Singleton<EVLELIX>.Instance().GetAppVersion();
                info["app_build"] = SDKBase.Singleton<EVLELIX>.Instance().GetAppBuild();
                info["sdk_version"] = HttpLogic.version;
                info["os_version"] = CommonUtil.GetOSVersion();
                info["platform_type"] = SDKBase.Singleton<EVLELIX>.Instance().GetPlatformType();
                info["disk_drivers"] = CommonUtil.GetDiskDrives();
                info["display_device_name"] = CommonUtil.GetDisplayDeviceName();
                info["cpu_device_name"] = CommonUtil.GetCPUName();
                info["total_memory"] = CommonUtil.GetPhysicalMemory();
                // Login data is read at call time, so events built before login carry a single
                // space here.
                info["account_id"] = SDKBase.Singleton<MyUser>.Instance().GetLoginData()?.userID ?? " ";
                info["account_num"] = " ";
                info["channel_account_id"] = SDKBase.Singleton<MyUser>.Instance().GetLoginData()?.sdkUserID ?? " ";
                info["phone"] = " ";
                info["client_type"] = SDKBase.Singleton<EVLELIX>.Instance().GetClientType();
                // A fixed marker, the same on every payload.
                info["sdk_server_type"] = "U8";
                info["conf_package_name"] = SDKBase.Singleton<EVLELIX>.Instance().GetConfPackName();
                info["conf_channel_sort_id"] = SDKBase.Singleton<EVLELIX>.Instance().GetConfChannelSortID();

                // Role and server fields appear only once a current role is set, with nulls turned
                // into empty strings.
                if (SDKBase.Singleton<EVLELIX>.Instance().CurRole != null) {
                    info["role_id"] = SDKBase.Singleton<EVLELIX>.Instance().CurRole.role_id ?? "";
                    info["role_name"] = SDKBase.Singleton<EVLELIX>.Instance().CurRole.role_name ?? "";
                    info["server_id"] = SDKBase.Singleton<EVLELIX>.Instance().CurRole.server_id ?? "";
                    info["server_name"] = SDKBase.Singleton<EVLELIX>.Instance().CurRole.server_name ?? "";
                }
                return info;
            } catch (System.Exception e) {
                SDKBase.Singleton<EVLELIX>.Instance().SDKLog("GetPublicArgs fail : " + e.Message);
            }
            return new JsonData();
        }
    }
}
