/*
 * Abstract base for a platform SDK wrapper: subclasses supply identity, payment, logging, session
 * and event reporting, while the base keeps pay callbacks, a game-allowed flag and defaults for
 * optional hooks. Its main shared logic is anti-addiction: StartCheckAdult starts a
 * System.Timers.Timer whose ticks run CheckAdult, which reads MyUser's login and anti-addiction
 * data, warns once before the minors' time limit and reports an error once server time passes it.
 * StopCheckAdult or Destroy halts the timer, and Destroy also shuts down ServerTimeLogic.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using GameLibLitJson;
using System.Timers;

namespace SDKBase {
    public abstract class EVLELIXBase {
        #region 平台线程 抽象方法

        public abstract string GetClientID();
        public abstract string GetPackName();
        public abstract string GetChannelSortID();
        public abstract string GetConfPackName();
        public abstract string GetConfChannelSortID();
        public abstract string GetSubPackageID();

        protected int gameID = 10000;
        protected string extraSDKInfo = "";
        public string reportUrl = "https://reports.example/data_debug";
        public abstract Task<string> Pay(SDKMsgConfig.PayInfo info);
        /// <summary>
        /// Multicast pay handler; SetPayCallBack replaces it, AddPayCallBack combines into it, and
        /// RemoveCallBack takes one handler back out.
        /// </summary>
        protected Action<string> payCallBack;
        public abstract void Log(string msg, bool isLogRelease);
        public abstract void LogError(string msg);
        public abstract void LogError(string msg, bool isTrace);

        public abstract void LogWarn(string msg);
        public abstract string GetSession();
        public Dictionary<string, Action<string>> extraMethodDict = new Dictionary<string, Action<string>>();

        #endregion

        public virtual void Init() {

        }

        /// <summary>
        /// Stops and disposes the current anti-addiction timer before shutting down
        /// ServerTimeLogic, so CheckAdult is no longer scheduled.
        /// </summary>
        public virtual void Destroy() {
            if (antiAddictTimer != null) {
                antiAddictTimer.Stop();
                antiAddictTimer.Close();
            }
            ServerTimeLogic.Destroy();
        }

        bool canGame = false;

        // 渠道获取子渠道ID
        public virtual int GetSubChannelID() {
            return 0;
        }

        public bool CanGame {
            get => canGame;
            set => canGame = value;
        }

        public virtual bool HasMethod(string methodName) {
            return false;
        }

        public virtual void Update() {

        }

        public abstract void ReportEvent(string eventName, JsonData eventJson, bool isSendThink, bool isFirst);

        public virtual void SetSDKInfo(string sdkInfo) {
            extraSDKInfo = sdkInfo;
        }

        public virtual void SetPayCallBack(Action<string> callback) {
            payCallBack = callback;
        }

        public virtual void AddPayCallBack(Action<string> callback) {
            if (payCallBack != null) {
                payCallBack += callback;

            } else {
                payCallBack = callback;
            }
        }
        /// <summary>
        /// Removing a handler that was never added leaves the chain unchanged; removing the last
        /// one leaves payCallBack null.
        /// </summary>
        public virtual void RemoveCallBack(Action<string> callback) {
            if (payCallBack != null) {
                payCallBack -= callback;
            }
        }

        public virtual string ShowLogin() {
            return "";
        }

        public virtual string Login(string info, Action<string> action = null) {
            return "";
        }

        public virtual IEnumerable<Type> GetExtraAckMsg() {
            return null;
        }

        public virtual void OnGameStart(string msg) {

        }

        public virtual int GetClientType() {
            return 0;
        }

        #region 防沉迷

        /// <summary>
        /// Counts ticks on which MyUser reported a server time of zero; it is only ever
        /// incremented, so the count covers the object's whole lifetime.
        /// </summary>
        int underAgeTime = 0;
        int maxFailServerTime = 5;
        System.Timers.Timer antiAddictTimer = new System.Timers.Timer();
        /// <summary>
        /// Does nothing when no anti-addiction data exists or playSecondsLimitFlag is 0; otherwise
        /// replaces any running timer with a fresh one whose first tick comes after one second.
        /// </summary>
        public virtual void StartCheckAdult(string msg) {
            EVLELIX.Instance().SDKLog("StartCheckAdult");

            if (MyUser.Instance().AntiAddict == null) {
                EVLELIX.Instance().SDKLog("没有融合防沉迷数据");
                return;
            }

            if (MyUser.Instance().AntiAddict.playSecondsLimitFlag == 0) {
                return;
            }

            if (antiAddictTimer != null) {
                antiAddictTimer.Stop();
                antiAddictTimer.Close();
            }
            antiAddictTimer = new Timer();
            antiAddictTimer.Elapsed += (sender, args) => {
                CheckAdult();
            };
            antiAddictTimer.Interval = 1000;
            antiAddictTimer.AutoReset = true;
            antiAddictTimer.Start();
        }

        /// <summary>
        /// Runs on a thread-pool thread for each tick, since the timer has no synchronizing object.
        /// </summary>
        private async void CheckAdult() {
            if (MyUser.Instance().AntiAddict == null) {
                EVLELIX.Instance().SDKLog("没有融合防沉迷数据");
                return;
            }
            if (MyUser.Instance().GetLoginData()?.realNameInfo == null || MyUser.Instance().GetLoginData()?.antiAddictInfo == null) {
                EVLELIX.Instance().SDKLog($"融合实名数据为空{MyUser.Instance().GetLoginData()?.realNameInfo == null}{MyUser.Instance().GetLoginData()?.antiAddictInfo == null}");
                return;
            }
            // Interval becomes reportOnlineSeconds in milliseconds, floored at 30 s: 60 gives
            // 60000 ms, 10 gives 30000 ms. This runs before the adult check, so adult players also
            // tick at this slower rate.
            antiAddictTimer.Interval = Math.Max(MyUser.Instance().AntiAddict.reportOnlineSeconds * 1000, 30000);
            // A limit time of 0 or realNameType 5 ends this tick here; the timer keeps running and
            // re-evaluates on each interval.
            if (MyUser.Instance().GetLoginData()?.antiAddictInfo?.juvenilesLimitLoginTime == 0 || MyUser.Instance().GetLoginData()?.realNameInfo.realNameType == 5) {
                EVLELIX.Instance().SDKLog("成年不需要检查实名数据");
                return;
            }
            EVLELIX.Instance().SDKLog($"需要检查实名 serverTime = {MyUser.Instance().ServerTime} \n needExittime = {MyUser.Instance().GetLoginData()?.antiAddictInfo?.juvenilesLimitLoginTime}");
            if (MyUser.Instance().ServerTime == 0) {
                underAgeTime += 1;
            }
            // Fires once underAgeTime exceeds maxFailServerTime, that is from the sixth zero
            // server time on; the counter is not reset, so every later tick that reaches here
            // repeats the error.
            if (underAgeTime > maxFailServerTime) {
                CommonUtil.SendError("多次获取服务器时间失败,即将退出游戏", 1, SDKMsgConfig.E_ErrorType.AddictionError, true, 10);
                EVLELIX.Instance().SDKError($"防沉迷异常：{JsonMapper.ToJson(MyUser.Instance().AntiAddict)}| serverTime = {MyUser.Instance().ServerTime}", true);
                return;
            }

            // Times are compared in milliseconds: with a limit of 1000000 and
            // preShowLimitTipSeconds 300, server times strictly between 700000 and 1000000 trigger
            // the pre-warning, and isTipAddict limits it to one tip per instance.
            if (!isTipAddict && MyUser.Instance().ServerTime < MyUser.Instance().GetLoginData()?.antiAddictInfo?.juvenilesLimitLoginTime && MyUser.Instance().ServerTime > MyUser.Instance().GetLoginData()?.antiAddictInfo?.juvenilesLimitLoginTime - MyUser.Instance().AntiAddict.preShowLimitTipSeconds * 1000) {
                isTipAddict = true;
                string tip = "防沉迷预提示";
                if (!string.IsNullOrEmpty(HttpLogic.antiAddictTips?.data?.antiAddictTipsTextParam?.juvenilesPreAddictTip)) {
                    tip = HttpLogic.antiAddictTips.data.antiAddictTipsTextParam.juvenilesPreAddictTip;
                }
                CommonUtil.SendError(tip, 1, SDKMsgConfig.E_ErrorType.AddictionError, false, 10);
            }

            // Past the limit the error is sent on every tick, since no flag suppresses repeats.
            if (MyUser.Instance().ServerTime > MyUser.Instance().GetLoginData()?.antiAddictInfo?.juvenilesLimitLoginTime) {
                string tip = "防沉迷提示";
                if (!string.IsNullOrEmpty(HttpLogic.antiAddictTips?.data?.antiAddictTipsTextParam?.juvenilesClockAddictLimitTip)) {
                    tip = HttpLogic.antiAddictTips.data.antiAddictTipsTextParam.juvenilesClockAddictLimitTip;
                }
                EVLELIX.Instance().SDKLog(tip);
                CommonUtil.SendError(tip, 1, SDKMsgConfig.E_ErrorType.AddictionError, true, 10);
                EVLELIX.Instance().SDKError($"防沉迷异常：{JsonMapper.ToJson(MyUser.Instance().AntiAddict)}| serverTime = {MyUser.Instance().ServerTime}", true);
                return;
            }
        }

        /// <summary>
        /// Stops and disposes without clearing the field, so StartCheckAdult can later build a new
        /// timer.
        /// </summary>
        public void StopCheckAdult() {
            if (antiAddictTimer != null) {
                antiAddictTimer.Stop();
                antiAddictTimer.Close();
            }
        }
        /// <summary>
        /// Set once the pre-limit tip has been shown; nothing in this class clears it.
        /// </summary>
        bool isTipAddict = false;
        #endregion

        List<string> existFuncName = new List<string>();
    }
}
