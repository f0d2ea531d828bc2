/*
 * Gives the launcher's downloader its SDK base: Init runs once per instance, preparing player-pref
 * storage, reporting, OSS and the channel sort id, then subscribes handlers on the shared
 * MessageDispatcher singleton and starts a background activation report. Destroy removes exactly
 * the handlers Init added, so the two lists must stay in step. The package and channel getters
 * prefer overrides from the current EVLELIX config and fall back to ApplicationConfig. Logging
 * goes to Logger, and ReportEvent merges event fields into public report arguments on a background
 * task.
 */
using GameLibLitJson;
using System;
using System.Threading.Tasks;
namespace Star.LauncherCore
{
    using SDKBase;
    using SDKDownLoad;
    public class EVLELIXDownLoadBase : EVLELIXBase, ILogout, IGetVersion, IPlayerPref, IMessageDispatcher
    {
        /// <summary>
        /// Guards Init; it is per instance, while the dispatcher it registers on is a shared
        /// singleton.
        /// </summary>
        bool hasInit = false;
        public override void Init()
        {
            // A second Init on the same instance returns here, so handlers are not registered
            // twice.
            if (hasInit)
            {
                return;
            }
           DownLoadPlayerPrefFile.Init();
            // GetExtraAckMsg is called again for the argument; only a non-null result is passed
            // on.
            if (GetExtraAckMsg() != null)
            {
                APIService.RequireExtraAckMessage(GetExtraAckMsg());
            }
            hasInit = true;
            HttpUtil.SetReportUrl(reportUrl);
            OSSManager.Init();
            // Null-conditional Trim: a missing channelSortId stays null instead of throwing.
            Singleton<MyUser>.Instance().SDKConfig.channel_sort_id = ApplicationConfig.config.channelSortId?.Trim();
            // Each name/delegate pair registered here is removed in Destroy; add new handlers to
            // both places.
            Singleton<MessageDispatcher>.Instance().RegisterMessageHandler("CloseDownLoad", CloseDownLoad);
            Singleton<MessageDispatcher>.Instance().RegisterMessageHandler("TraceException", TraceException);
            Singleton<MessageDispatcher>.Instance().RegisterMessageHandler("TraceError", TraceError);
            Singleton<MessageDispatcher>.Instance().RegisterMessageHandler("TraceInfo", TraceInfo);
            Singleton<MessageDispatcher>.Instance().RegisterMessageHandler("LogoutSuccess", LogoutSuccess);
            Singleton<MessageDispatcher>.Instance().RegisterMessageHandler("GameExit", GameExit);
            Singleton<MessageDispatcher>.Instance().RegisterMessageHandler("LoginSuccess", LoginSuccess);
            // Not awaited, so Init returns at once and any failure inside the task does not reach
            // the caller. Device registration finishes before public args are fetched, then a 500
            // ms delay runs before the "sdk_activate" report is sent.
            Task.Run(async () =>
            {
                await HttpLogic.AddDevice();
                var args = await ReportLogic.GetPublicArgs();
                await Task.Delay(500);
                HttpUtil.ReportThink(reportUrl, ReportLogic.GetReportData("sdk_activate", args, false));
            }).ConfigureAwait(false);
        }
        private void LoginSuccess(string obj)
        {
            Singleton<EVLELIX>.Instance().TraceError("login_success");
        }
        /// <summary>
        /// Only sends the logout notification; the empty string is the whole return value.
        /// </summary>
        public string Logout()
        {
            APIService.Notify(new SDKLogoutNotify());
            return "";
        }
        private void GameExit(string obj)
        {
            Singleton<EVLELIX>.Instance().StopCheckAdult();
        }
        private void LogoutSuccess(string obj)
        {
            // Clearing login data with null and stopping the adult check together resets the user
            // session state.
            Singleton<MyUser>.Instance().SetLoginData(null);
            Singleton<EVLELIX>.Instance().StopCheckAdult();
        }

        private void TraceInfo(string obj)
        {
        }

        private void TraceError(string obj)
        {
            Singleton<EVLELIX>.Instance().TraceError(obj);
        }

        private void TraceException(string obj)
        {
            Singleton<EVLELIX>.Instance().TraceError(obj);
        }
       
        public override void Destroy()
        {
            base.Destroy();
            // Runs after base.Destroy and mirrors the registrations in Init one for one.
            Singleton<MessageDispatcher>.Instance().UnRegisterMessageHandler("CloseDownLoad", CloseDownLoad);
            Singleton<MessageDispatcher>.Instance().UnRegisterMessageHandler("TraceException", TraceException);
            Singleton<MessageDispatcher>.Instance().UnRegisterMessageHandler("TraceError", TraceError);
            Singleton<MessageDispatcher>.Instance().UnRegisterMessageHandler("TraceInfo", TraceInfo);
            Singleton<MessageDispatcher>.Instance().UnRegisterMessageHandler("LogoutSuccess", LogoutSuccess);
            Singleton<MessageDispatcher>.Instance().UnRegisterMessageHandler("GameExit", GameExit);
            Singleton<MessageDispatcher>.Instance().UnRegisterMessageHandler("LoginSuccess", LoginSuccess);
        }
        private void CloseDownLoad(string obj)
        {
            // The error is sent only while the default game is running; otherwise the message is
            // ignored.
            IGame game = GameDepository.GetDefault();
            if (game.isRunning)
            {
                CommonUtil.SendError("下载器异常退出，请退出游戏重新登录!", 1, SDKMsgConfig.E_ErrorType.JSON_CHILD_ERROR, isTrace: true);
            }
        }
        public override string GetClientID()
        {
            return AppUtils.GetLauncherUid();
        }
        public override string GetPackName()
        {
            // An empty or null realPackage falls back to application_id; e.g. realPackage ""
            // returns the configured application_id.
            if (!string.IsNullOrEmpty(Singleton<EVLELIX>.Instance().GetCurConfig().realPackage))
            {
                return Singleton<EVLELIX>.Instance().GetCurConfig().realPackage;
            }
            return ApplicationConfig.config.application_id;
        }
        public override string GetSubPackageID()
        {
            return ApplicationConfig.config.subpackage_id;
        }
        public override string GetChannelSortID()
        {
            // Same override rule as GetPackName, but the fallback is trimmed.
            if (!string.IsNullOrEmpty(Singleton<EVLELIX>.Instance().GetCurConfig().realChannelSortId))
            {
                return Singleton<EVLELIX>.Instance().GetCurConfig().realChannelSortId;
            }
            return ApplicationConfig.config.channelSortId?.Trim();
        }
        /// <summary>
        /// The Conf getters always read ApplicationConfig and ignore the
        /// realPackage/realChannelSortId overrides.
        /// </summary>
        public override string GetConfPackName()
        {
            return ApplicationConfig.config.application_id;
        }
        public override string GetConfChannelSortID()
        {
            return ApplicationConfig.config.channelSortId?.Trim();
        }
        public override Task<string> Pay(SDKMsgConfig.PayInfo info)
        {
            return null;
        }
        public override void Log(string msg, bool isLogRealse = false)
        {
            Logger.Info(msg, isLogRealse);
        }
        public override void LogError(string msg)
        {
            Logger.Error(msg);           
        }
        public override void LogError(string msg, bool isTrace)
        {
            Logger.Error(msg, isTrace);
        }
        public override void LogWarn(string msg)
        {
            Logger.Warning(msg);
        }

        public override string GetSession()
        {
            return AppUtils.GetSession();
        }

        /// <summary>
        /// Does nothing when isSendThink is false. Event keys overwrite public args of the same
        /// name: args {a:1} with event {a:2,b:3} gives {a:2,b:3}; a null or non-object eventJson
        /// adds nothing. Unlike Init, an empty report URL is passed.
        /// </summary>
        public override void ReportEvent(string eventName, JsonData eventJson, bool isSendThink, bool isCheckFirst)
        {
            if (isSendThink)
            {
                Task.Run(async () =>
                {
                    JsonData reportData = await ReportLogic.GetPublicArgs();
                    if (eventJson != null && eventJson.IsObject)
                    {
                        foreach (var key in eventJson.Keys)
                        {
                            reportData[key] = eventJson[key];
                        }
                    }                   
                    HttpUtil.ReportThink("", ReportLogic.GetReportData(eventName, reportData, isCheckFirst));
                }).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// 获取版本
        /// </summary>
        public string GetVersion()
        {
            // Reads the launcher version from the default user setting.
            return UserSetting.defaultSetting.launcherVersion;
        }
        /// <summary>
        /// 保存玩家信息
        /// </summary>
        public void SavePlayerPref(string saveKey, string saveValue)
        {
            // Stored through DownLoadPlayerPrefFile, which Init prepares first.
            DownLoadPlayerPrefFile.SavePlayerInfo(saveKey, saveValue);
        }
        /// <summary>
        /// 获取玩家信息
        /// </summary>
        public string GetPlayerPref(string key, string defaultValue)
        {
            return DownLoadPlayerPrefFile.GetPlayerInfo(key, defaultValue);
        }

        public override int GetClientType()
        {
            return 7;
        }

        /// <summary>
        /// Dispatches to whatever handler is registered under key, e.g. "GameExit" reaches GameExit
        /// after Init.
        /// </summary>
        public void FireMessage(string key, string value)
        {
            Singleton<MessageDispatcher>.Instance().SendMessage(key, value);
        }
    }
}
