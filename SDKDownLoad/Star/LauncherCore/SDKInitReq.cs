/*
 * Handles the launcher's init request. It applies optional settings from the args JSON to EVLELIX
 * and MyUser, can switch to another channel SDK, and forwards channel parameters and stored player
 * preferences. It then answers with the SDK name, version, channel id and a JSON extra of
 * configuration values, broadcasting SDKInitFilnish just before returning.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using GameLibLitJson;
using SDKBase;

namespace Star.LauncherCore {
    public class SDKInitReq : BaseReq<SDKInitResp> {
        public string args = "";
        
        protected override async Task<SDKInitResp> ExecInner() {
            var resp = new SDKInitResp();
            resp.code = EErrorCode.E_OK;
            resp.sdkName = SDKBase.Singleton<MyUser>.Instance().SDKConfig?.dllName;
            resp.sdkVersion = HttpLogic.version;
            // Parsing args sits outside any try, so malformed JSON leaves this method as an
            // exception; each optional key below is applied only when present.
            var obj = JsonMapper.ToObject(args);
            if (obj != null) {
                if (obj.ContainsKey("extend_id")) {
                    SDKBase.Singleton<EVLELIX>.Instance().SetExtendId(obj["extend_id"].ToString());
                }

                if (obj.ContainsKey("app_version")) {
                    SDKBase.Singleton<EVLELIX>.Instance().SetAppVersion(obj["app_version"].ToString());
                }

                if (obj.ContainsKey("app_build")) {
                    SDKBase.Singleton<EVLELIX>.Instance().SetAppBuild(obj["app_build"].ToString());
                }
                
                // The channel switch needs all three keys and a current config whose isMulti is
                // non-empty; when it succeeds, its returned name replaces the dllName default.
                if (obj.ContainsKey("channelId") && obj.ContainsKey("packageName") && obj.ContainsKey("channelSortId")
                    && !string.IsNullOrEmpty(SDKBase.Singleton<EVLELIX>.Instance().GetCurConfig()?.isMulti)) {
                    try {
                        resp.sdkName = SDKBase.Singleton<EVLELIX>.Instance().InitSDKByName(int.Parse(obj["channelId"].ToString()),
                                obj["packageName"].ToString(), obj["channelSortId"].ToString());
                    }catch (Exception e) {
                        SDKBase.Singleton<EVLELIX>.Instance().SDKError("InitSDKByName fail:" + e.Message);
                    }
                }
                
                if (obj.ContainsKey("channelParam")) {
                    if (obj["channelParam"] != null) {
                        // channelParam is passed on as JSON text, not as an object.
                        Singleton<MessageDispatcher>.Instance().SendMessage(MessageType_DownLoad.SetChannelParam, obj["channelParam"].ToJson());
                    }
                }

                if (obj.ContainsKey("PlayerPref")) {
                    try {
                        // The PlayerPref value's string form is parsed again as JSON.
                        var playerPref = JsonMapper.ToObject(obj["PlayerPref"].ToString());
                        SDKBase.Singleton<EVLELIX>.Instance().SDKLog("获取最近的token时间戳");
                        if (playerPref.ContainsKey("TokenLastTime")) {
                            // long.TryParse writes 0 into tokenLastTime when the text is not a
                            // number, so a bad value resets it rather than keeping the old one.
                            long.TryParse(playerPref["TokenLastTime"].ToString(),
                                out SDKBase.Singleton<MyUser>.Instance().tokenLastTime);
                        }

                        SDKBase.Singleton<EVLELIX>.Instance().PlayerInfoInit(playerPref);
                    } catch (Exception e) {
                        SDKBase.Singleton<EVLELIX>.Instance().SDKError($"PlayerPref fail:{e.Message}\n{obj}");
                    }
                }
            }

            resp.channel_id = SDKBase.Singleton<EVLELIX>.Instance().GetChannelID().ToString();
            JsonData extra = new JsonData();
            extra["swTag"] = "swtag";
            extra["offsetPort"] = SDKBase.Singleton<MyTcpServer>.Instance().offsetPort;
            // A missing config yields region -1 and empty URLs instead of nulls.
            extra["region"] = SDKBase.Singleton<MyUser>.Instance().SDKConfig?.region ?? -1;
            extra["webTrackBaseUrl"] = SDKBase.Singleton<MyUser>.Instance().SDKConfig?.webTrackBaseUrl ?? "";
            extra["cdn"] = ApplicationConfig.config.cdn;
            var gameId = SDKBase.Singleton<MyUser>.Instance().SDKConfig?.gameId;
            // appID here and gameId below carry the same configured gameId, written as JSON null
            // when none is set.
            extra["appID"] = gameId.HasValue ? new JsonData(gameId.Value) : null;
            extra["conf_package_name"] = SDKBase.Singleton<EVLELIX>.Instance().GetConfPackName();
            extra["conf_channel_sort_id"] = SDKBase.Singleton<EVLELIX>.Instance().GetConfChannelSortID();
            extra["DownLoadName"] = Process.GetCurrentProcess().ProcessName;
            extra["userBindUrl"] = SDKBase.Singleton<MyUser>.Instance().channelBindUrl ?? "";
            extra["userBindWxUrl"] = SDKBase.Singleton<MyUser>.Instance().userBindWxUrl ?? "";
            extra["userBinSwitch"] = SDKBase.Singleton<MyUser>.Instance().userBindSwitch;
            extra["userUnbindWxUrl"] = SDKBase.Singleton<MyUser>.Instance().userUnbindWxUrl ?? "";
            // A negative region picks debugKey; otherwise releaseKey is used.
            extra["key"] = SDKBase.Singleton<EVLELIX>.Instance().GetRegion() < 0 ? HttpLogic.debugKey : HttpLogic.releaseKey;
            extra["gmAppid"] = SDKBase.Singleton<MyUser>.Instance().SDKConfig?.gmAppid;
            gameId = SDKBase.Singleton<MyUser>.Instance().SDKConfig?.gameId;
            extra["gameId"] = gameId.HasValue ? new JsonData(gameId.Value) : null;
            
            resp.extra = extra.ToJson();
            // Sent after extra is serialized, so listeners run only once the response content is
            // fixed.
            Singleton<MessageDispatcher>.Instance().SendMessage(MessageType_DownLoad.SDKInitFilnish);
            return resp;
        }

    }
}
