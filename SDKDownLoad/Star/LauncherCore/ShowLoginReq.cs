/*
 * Handles the show-login request by building a ShowLoginResp from EVLELIX, MyUser and
 * ApplicationConfig state, with the login URL taken from EVLELIX.ShowLogin. Launcher details such
 * as the TCP offset port, region, CDN and current process id and name are packed into a JSON
 * string in extra. After the response is built, the request's args JSON is read, and any
 * extend_id, app_version or app_build values are pushed into EVLELIX before the response is
 * returned.
 */
using GameLibLitJson;
using SDKBase;
using System.Threading.Tasks;

namespace Star.LauncherCore
{
    public class ShowLoginReq : BaseReq<ShowLoginResp> 
    {
        /// <summary>
        /// JSON text supplied by the caller; it is parsed only after the response fields are
        /// filled.
        /// </summary>
        public string args = "";
        protected override async Task<ShowLoginResp> ExecInner()
        {
            ShowLoginResp resp = new ShowLoginResp();
            resp.code = EErrorCode.SUCCESS;
            resp.channel = Singleton<EVLELIX>.Instance().GetChannelID().ToString();
            resp.url = Singleton<EVLELIX>.Instance().ShowLogin();
            resp.sdkName = Singleton<MyUser>.Instance().SDKConfig?.dllName;
            resp.sdkVersion = HttpLogic.version;
            JsonData extra = new JsonData();
            extra["swTag"] = "swtag";
            extra["offsetPort"] = Singleton<MyTcpServer>.Instance().offsetPort;
            // With no SDKConfig, region becomes -1 and webTrackBaseUrl an empty string.
            extra["region"] = Singleton<MyUser>.Instance().SDKConfig?.region ?? -1;
            extra["webTrackBaseUrl"] = Singleton<MyUser>.Instance().SDKConfig?.webTrackBaseUrl ?? "";
            extra["cdn"] = ApplicationConfig.config.cdn;
            extra["startPid"] = System.Diagnostics.Process.GetCurrentProcess().Id;
            extra["DownLoadName"] = System.Diagnostics.Process.GetCurrentProcess().ProcessName;
            resp.extra = extra.ToJson();
            // Yields so that the rest of the method continues asynchronously.
            await Task.Yield();
            JsonData jsonData = JsonMapper.ToObject(args);
            // Only the keys present are applied; the response is returned the same way whether or
            // not they exist.
            if (jsonData != null)
            {
                if (jsonData.ContainsKey("extend_id"))
                {
                    Singleton<EVLELIX>.Instance().SetExtendId(jsonData["extend_id"].ToString());
                }
                if (jsonData.ContainsKey("app_version"))
                {
                    Singleton<EVLELIX>.Instance().SetAppVersion(jsonData["app_version"].ToString());
                }
                if (jsonData.ContainsKey("app_build"))
                {
                    Singleton<EVLELIX>.Instance().SetAppBuild(jsonData["app_build"].ToString());
                }
            }
            return resp;
        }
    }
}
