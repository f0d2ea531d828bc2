/*
 * Loads a channel-specific SDK implementation at runtime, using an assembly and type named in a
 * JSON config, and puts a singleton facade in front of it for the rest of the launcher. Init reads
 * the config, which may be AES-encrypted and may carry debug overrides, and creates the sdk object
 * by reflection. It then starts the local TCP server, runs background HTTP setup, installs a
 * keyboard hook, requests login and starts a 30-second heartbeat timer. Most public methods
 * forward to sdk and return an empty or default value while sdk is null, so calls made before a
 * successful load have no effect. RecGameMsg turns pipe-separated JSON messages from the game into
 * action objects, and TraceError keeps a short rolling buffer of trace keys that it reports on
 * regions above gray.
 */
using GameLibLitJson;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using System.Timers;
using System.Windows.Forms;
using SLSLog;
using Star.LauncherCore;
using Timer = System.Timers.Timer;

namespace SDKBase
{
    /// <summary>
    /// Facade shared through Instance(); every channel-specific call goes through the sdk field,
    /// and the configuration is read through curConfig.
    /// </summary>
    public class EVLELIX : Singleton<EVLELIX>
    {
        /// <summary>
        /// Channel implementation created by reflection in Init or InitSDKByName. It stays null
        /// until one of them succeeds, and InitSDKByName sets it back to null when switching fails,
        /// so every forwarding method checks it first.
        /// </summary>
        public EVLELIXBase sdk;

        [Serializable]
        public class SDKConfig
        {
            /// <summary>
            /// Compared against AppRegion.Region.gray by TraceError and SDKWarn to choose between
            /// reporting trace keys upstream and logging warnings locally.
            /// </summary>
            public int region; // 1.正式 2.测试
            public string className;
            public string dllName;
            public int channelId;
            public string packageName;
            public string channel_sort_id;
            public int gameId;
			public string gmAppid;
            public string gmKey;
            public string payKey;
            public string key;
            public string subPackName;
            public string gameName;
            public long wegameId;
            public long steamId;
            public string preferred;
            public string appid;
            public string appVersion;
            /// <summary>
            /// Semicolon-separated assembly names; Init loads each one as type Name.Name,
            /// initialises it and destroys it before the main channel is loaded.
            /// </summary>
            public string isMulti;
            public string webTrackBaseUrl;
            public string channelParam;
            public string gameParam;

            /// <summary>
            /// GetChannelID, GetChannelSortID and GetPackName return these in place of the
            /// configured values whenever they are non-zero or non-empty; InitSDKByName fills them.
            /// </summary>
            public int realChannelId = 0; //当sdk需要切换的时候会将这些参数设置
            public string realChannelSortId = "";
            public string realPackage = "";
        }

        public enum Channel
        {
            Lenovo = 2975,
            JT = 3154,
            WeGame = 3153,
            SWJoy = 3152,
            G4399 = 2971,
            TELLETRO = 2970,
            Feihuo = 2969,
            Steam = 2978,
        }

        public enum ReleaseChannel
        {
            Lenovo = 3178,
            JT = 3115,
            WeGame = 3111,
            SWJoy = 3110,
            G4399 = 3114,
            TELLETRO = 3113,
            Feihuo = 3112,
            Steam = 3168,
        }
        private string payCallbackUrl = "";

        /// <summary>
        /// Rolling buffer of the most recent trace keys, capped at maxLogCount and guarded by its
        /// SyncRoot lock in TraceError.
        /// </summary>
        private List<string> logContext = new List<string>();
        private int maxLogCount = 10;

        /// <summary>
        /// Drives Update every 2 seconds once InitTimer has run; Destroy closes it.
        /// </summary>
        private Timer timer;
        /// <summary>
        /// Heartbeat timer owned by StartGetServerTime, which replaces any earlier instance before
        /// creating a new one.
        /// </summary>
        private Timer getServerTime;
        private KeyboardHook k_hook;
        private RoleData curRole = null;

        /// <summary>
        /// Counts separate presses of the hidden key combination; the third press shows the
        /// device-info dialog.
        /// </summary>
        private int i = 0;
        /// <summary>
        /// Set while the key combination is held, so auto-repeat key-downs are not counted as new
        /// presses.
        /// </summary>
        private bool isDown = false;
        /// <summary>
        /// Key values currently held down, kept without duplicates by OnKeyDown and OnKeyUp.
        /// </summary>
        private List<int> listKeyDown = new List<int>();

        /// <summary>
        /// Per-key "first time" flags; CheckFirst treats a key that is missing as first.
        /// </summary>
        private Dictionary<string, bool> firstDic = new Dictionary<string, bool>();

        /// <summary>
        /// Backed by MyUser's SDKConfig, so a config written straight to MyUser (as SwitchConfig
        /// does) is seen here as well.
        /// </summary>
        public SDKConfig curConfig
        {
            get { return MyUser.Instance().SDKConfig; }
            set { MyUser.Instance().SDKConfig = value; }
        }

        private string extendId = "";

        private string appVersion = "unknown";
        private string appBuild = "";

        public RoleData CurRole
        {
            get { return curRole; }
            set { curRole = value; }
        }

        /// <summary>
        /// Returns "" on success, or an error text for the caller to show: a missing-config report,
        /// a dll or class not-found message, or "init fail:" plus the exception message. Config
        /// loading must come first because every later step reads curConfig.
        /// </summary>
        public string Init()
        {
            try
            {
                //进入游戏启动过程
                EVLELIX.Instance().TraceError("launcher_launch");
                //初始化config
                var ret = GetConfig();
                var retSDKInit = "";
                if (!string.IsNullOrEmpty(ret))
                {
                    return ret;
                }

                // On a first call sdk is still null, so SDKLog drops these lines; they only reach
                // a log if Init runs again after a channel is loaded.
                SDKLog("name=" + curConfig.className);
                SDKLog("config = " + JsonMapper.ToJson(curConfig));
                //初始化服务器请求域名地址
                HttpLogic.Init();
                //初始化各渠道sdk
                if (curConfig != null)
                {
                    // Every listed dealer is initialised and then destroyed at once. For "A;B" the
                    // assemblies A and B are loaded as types A.A and B.B, and sdk is left pointing
                    // at B until the main channel below replaces it.
                    if (!string.IsNullOrEmpty(MyUser.Instance().SDKConfig?.isMulti))
                    {
                        var multiDealers = MyUser.Instance().SDKConfig?.isMulti.Split(';');
                        if (multiDealers != null)
                        {
                            foreach (var multiDealer in multiDealers)
                            {
                                var assembly = Assembly.Load(multiDealer);
                                Type myType = assembly.GetType(multiDealer + "." + multiDealer);
                                sdk = (EVLELIXBase)myType.Assembly.CreateInstance(myType.ToString());
                                sdk.Init();
                                sdk.Destroy();
                            }

                            SDKLog("多渠道 MyUser.Instance().SDKConfig?.isMulti : " +
                                   MyUser.Instance().SDKConfig?.isMulti);
                        }
                    }

                    TraceError("init_start");
                    // One dll name is read as raw bytes from sdkDll/<name>.dll.bytes under the
                    // working directory instead of being resolved by assembly name. In both
                    // branches className must be the full type name inside the assembly.
                    if (curConfig.dllName.Equals("SDKWeGame"))
                    {
                        var assembly = Assembly.Load(File.ReadAllBytes(Environment.CurrentDirectory + "/sdkDll/SDKWeGame.dll.bytes"));
                        Type myType = assembly.GetType(curConfig.className);
                        sdk = (EVLELIXBase)myType.Assembly.CreateInstance(myType.ToString());
                        sdk.Init();
                    }
                    else
                    {
                        var assembly = Assembly.Load(curConfig.dllName);
                        if (assembly == null)
                        {
                            return curConfig.dllName + " Dll找不到";
                        }
                        // Assembly.GetType returns null when className is not in the assembly;
                        // Init then returns the class-not-found text without creating sdk.
                        Type myType = assembly.GetType(curConfig.className);
                        if (myType == null)
                        {
                            return curConfig.className + " Class找不到";
                        }
                        sdk = (EVLELIXBase)myType.Assembly.CreateInstance(myType.ToString());
                        sdk.Init();
                    }
                }
                
                // Errors here are only logged, so a missing download assembly does not stop Init.
                InitDownload();
                //初始化本地服务器
                MyTcpServer.Instance().Init();

                // SDK内部基础配置信息服务
                Task.Run(async () =>
                    {
                        await HttpLogic.InitU8Url();
                        await HttpLogic.GetAddictTips();
                        await HttpLogic.UnionDeviceReport();

                        var isDevelop = await HttpLogic.UnionQueryDebug();
                        // Debug mode is reported to the channel only through FireMessage, which
                        // does nothing unless sdk implements IMessageDispatcher.
                        if (isDevelop)
                        {
                            Instance().SDKLog("开启调试模式");
                            FireMessage("EVLELIX_SetDevelop", "");
                        }

                        AppsflyerReport.Init();
                        await SLSSDKManager.SetSLSToken(false);
                    }
                ).ConfigureAwait(false);

                //初始化键盘
                InitKeyboard();

                // Starts the channel's login flow with an empty info string; nothing happens if no
                // channel was loaded.
                Instance().Login("");

                StartGetServerTime();
                EVLELIX.Instance().TraceError("init_complete");
                return "";
            }
            catch (Exception e)
            {
                return "init fail:" + e.Message;
            }
        }

        /// <summary>
        /// 定时获取服务器时间
        /// </summary>
        public void StartGetServerTime()
        {
            // Sends one heartbeat immediately, then one every 30000 ms from a System.Timers
            // thread. Any earlier timer is closed first, so repeated calls never leave two
            // heartbeats running.
            ServerTimeLogic.HeartReportDmp(30, "");
            if (getServerTime != null)
            {
                getServerTime.Close();
                getServerTime = null;
            }

            getServerTime = new Timer();
            getServerTime.Elapsed += new ElapsedEventHandler(
                (object sender, ElapsedEventArgs args) => { ServerTimeLogic.HeartReportDmp(30, ""); });
            getServerTime.Interval = 30000;
            getServerTime.AutoReset = true;
            getServerTime.Start();
        }

        /// <summary>
        /// 非dll调用的地方
        /// </summary>
        public void Update()
        {
            // Called from the InitTimer timer thread, not the UI thread, so channel Update code
            // must not assume the caller's thread.
            if (sdk != null)
            {
                sdk.Update();
            }
        }

        /// <summary>
        /// Shuts down the TCP server, then the channel, then both timers; after this, forwarding
        /// calls still reach the destroyed sdk because the field is not cleared.
        /// </summary>
        public void Destroy()
        {
            MyTcpServer.Instance().Destroy();

            if (sdk != null)
            {
                sdk.Destroy();
            }

            if (timer != null)
            {
                timer.Close();
            }

            if (getServerTime != null)
            {
                getServerTime.Close();
                getServerTime = null;
            }
        }

        /// <summary>
        /// 初始化键盘事件
        /// </summary>
        private void InitKeyboard()
        {
            // If the hook cannot be installed, the failure is only logged and Init continues
            // without the hidden dialog.
            try
            {
                // 安装键盘钩子
                k_hook = new KeyboardHook();
                k_hook.KeyDownEvent += new KeyEventHandler(OnKeyDown);
                k_hook.KeyUpEvent += new KeyEventHandler(OnKeyUp);
                k_hook.Start();
            }
            catch (Exception e)
            {
                SDKLog("InitKeyboard fail:" + e.Message);
            }
        }

        private void OnKeyUp(object sender, KeyEventArgs e)
        {
            // Releasing any key clears isDown, so the next time all four keys are held together it
            // counts as a new press.
            listKeyDown.Remove(e.KeyValue);
            isDown = false;
        }

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            // Holding a key fires repeated key-downs; the Contains check keeps each value in the
            // list only once.
            if (!listKeyDown.Contains(e.KeyValue))
            {
                listKeyDown.Add(e.KeyValue);
            }

            // All four listed key values must be held at the same time. Example: hold them (i=1),
            // release one and press it again (i=2), do it once more (i=3) and the dialog opens and
            // i goes back to 0.
            if (listKeyDown.Contains(160) && listKeyDown.Contains(164) && listKeyDown.Contains(187) &&
                listKeyDown.Contains(189))
            {
                if (isDown == true)
                {
                    return;
                }

                i++;
                isDown = true;

                if (i == 3)
                {
                    i = 0;
                    MessageBox.Show(
                        "\r\nuuid = " + GetClientID() +
                        "\r\nchannel_sort_id = " + GetChannelSortID() +
                        "\r\npackName = " + GetPackName() +
                        "\r\nextend_id = " + GetExtendId() + " \r\nmac_address = " +
                        CommonUtil.GetClientMAC() + "\r\ncpu_id = " + CommonUtil.Get_CPUID() +
                        "\r\nwin_machine_id = " + CommonUtil.GetMachineGUID() +
                        "\r\nwin_product_id = " + CommonUtil.GetWindowProductID() +
                        "\r\nwin_uuid = " + CommonUtil.GetBaseBoardID() +
                        "\r\napp_version = " + GetAppVersion() + "\r\napp_build = " + GetAppBuild() +
                        "\r\nos_version = " + CommonUtil.GetOSVersion() +
                        "\r\ndisk_drivers = " + CommonUtil.GetDiskDrives() + "\r\ndisk_drivers_name = " + CommonUtil.GetDisplayDeviceName() +
                        "\r\ntotal_memory = " + CommonUtil.GetPhysicalMemory() + "\r\n");
                }
            }
            else
            {
                // Any key-down while the combination is incomplete clears isDown, so a partial
                // release followed by a re-press still counts.
                isDown = false;
            }
        }

        /// <summary>
        /// 初始化游戏调度器
        /// </summary>
        private void InitTimer()
        {
            // Calls Update every 2000 ms on a timer thread, with AutoReset keeping it repeating
            // until Destroy closes it.
            timer = new Timer();
            timer.Elapsed += new ElapsedEventHandler(
                (object sender, ElapsedEventArgs args) => { Update(); });
            timer.Interval = 2000;
            timer.AutoReset = true;
            timer.Start();
        }

        /// <summary>
        /// 目前是在没拉起dll之前直接拉起sdk中对应的渠道，后续如果需要读取dll中的渠道，则获取的dll文件是否支持  ，通过sdk.sdk调用
        /// </summary>
        /// <param name="channelId"></param>
        /// <param name="packageName"></param>
        /// <param name="channelSortId"></param>
        /// <returns></returns>
        public string InitSDKByName(int channelId, string packageName, string channelSortId)
        {
            var dllName = "";
            try
            {
                SDKLog("InitSDKByName");
                if (sdk != null)
                {
                    sdk.Destroy();
                }

                dllName = GetDllNameByChannelSort(channelSortId);
                var assembly = Assembly.Load(dllName);
                Type myType = assembly.GetType(dllName + "." + dllName);
                sdk = (EVLELIXBase)myType.Assembly.CreateInstance(myType.ToString());
                curConfig.realChannelId = channelId;
                curConfig.realChannelSortId = channelSortId;
                curConfig.realPackage = packageName;
                sdk.Init();
                HttpLogic.InitU8Url();
            }
            catch (Exception e)
            {
                SDKError("InitSDKByName fail: " + e.Message);
                // 旧渠道已销毁，新渠道没有拉起：不再引用，也不把没加载的 dll 名当作成功返回
                sdk = null;
                dllName = "";
            }

            return dllName;
        }

        /// <summary>
        /// Expects exactly three underscore-separated parts with an integer last part. For example
        /// "a_b_1" gives 1, which maps to "LORRAREN". Any other shape, an unlisted number, or a
        /// null argument (the exception is caught) yields "Unknown", which InitSDKByName then fails
        /// to load.
        /// </summary>
        public string GetDllNameByChannelSort(string channelSortId)
        {
            try
            {
                var tmpArray = channelSortId.Split('_');
                int channel = 0;
                if (tmpArray.Length == 3 && Int32.TryParse(tmpArray[2], out channel))
                {
                    switch (channel)
                    {
                        case 1:
                            return "LORRAREN";
                        case 2:
                            return "SDKBili";
                        case 12:
                            return "SDKLenovo";
                        case 13:
                            return "SDK360";
                        case 16:
                            return "SDK4399";
                        case 18:
                            return "SDKDouyu";
                        case 98:
                            return "SDKWegame";
                        case 110:
                            return "SDKSWJoy";
                        case 111:
                            return "SDKFeihuo";
                        case 112:
                            return "SDKYFY";
                        case 122:
                            return "SDK17173";
                        default:
                            break;
                    }
                }
            }
            catch (Exception)
            {
                return "Unknown";
            }

            return "Unknown";
        }

        public string ShowLogin()
        {
            // Returns "" without showing anything when no channel is loaded.
            if (CheckInit())
            {
                return sdk.ShowLogin();
            }

            return "";
        }

        /// <summary>
        /// The optional action is passed through to the channel unchanged; when no channel is
        /// loaded, "" is returned and the action is never invoked.
        /// </summary>
        public string Login(string info, Action<string> action = null)
        {
            if (CheckInit())
            {
                return sdk.Login(info, action);
            }

            return "";
        }

        public void OnLoginSuccess()
        {
        }

        /// <summary>
        /// Emits the "charge_start" trace before calling the channel. Exceptions from the channel's
        /// Pay are logged and turned into "", which is also what comes back when no channel is
        /// loaded, so callers cannot tell the two cases apart.
        /// </summary>
        public async Task<string> Pay(SDKMsgConfig.PayInfo info)
        {
            try
            {
                if (CheckInit())
                {
                    SDKLog("渠道 Pay");
                    TraceError("charge_start");
                    return await sdk.Pay(info);
                }
            }
            catch (Exception e)
            {
                SDKError("拉起支付异常 Pay： " + e.Message);
            }

            return "";
        }

        /// <summary>
        /// Gets a game order id from the server first and only then calls the channel. If the id is
        /// empty, it traces the failure and returns "" without charging. The same order id goes
        /// into both gameOrderID and extension before Pay, which checks initialisation again.
        /// </summary>
        public async Task<string> GMPay(SDKMsgConfig.GMPayInfo gmPayInfo)
        {
            SDKLog("开始支付");
            if (CheckInit())
            {
                TraceError("gm_get_order_start");
                // Synchronous server call with no try block here, so an exception from it reaches
                // GMPay's caller.
                var gameOrderId = HttpLogic.GetGameOrderID(gmPayInfo);
                if (string.IsNullOrEmpty(gameOrderId))
                {
                    SDKError("获取订单ID失败");
                    TraceError("gm_get_order_fail");
                    return "";
                }

                TraceError("gm_get_order_success");
                SDKMsgConfig.PayInfo info = new SDKMsgConfig.PayInfo();
                info.money = gmPayInfo.money;
                info.productID = gmPayInfo.propId;
                info.roleID = gmPayInfo.roleId;
                info.roleLevel = gmPayInfo.roleLevel;
                info.serverID = gmPayInfo.serverId;
                info.serverName = gmPayInfo.serverName;
                info.productName = gmPayInfo.propName;
                info.productDesc = gmPayInfo.propDesc;
                info.roleName = gmPayInfo.roleName;
                info.gameOrderID = gameOrderId;
                info.extra = gmPayInfo.extra;
                info.notifyUrl = gmPayInfo.notifyUrl;
                info.extension = gameOrderId;
                info.feePointID = gmPayInfo.feepointId;
                info.propIcon = gmPayInfo.propIcon;
                return await Pay(info);
            }

            return "";
        }

        /// <summary>
        /// Account-level payment with no role or server. Role and server ids both take the
        /// logged-in userID, or "defaultRoleId" when there is no login data; roleLevel is fixed at
        /// 1 and role and server names are placeholder texts. Unlike GMPay, it emits no order trace
        /// events.
        /// </summary>
        public async Task<string> NoRolePay(SDKMsgConfig.NoRolePayInfo noRolePayInfo)
        {
            SDKLog("开始支付");
            if (CheckInit())
            {
                var gameOrderId = HttpLogic.GetGameOrderID(noRolePayInfo);
                if (string.IsNullOrEmpty(gameOrderId))
                {
                    SDKError("获取订单ID失败");
                    return "";
                }

                SDKMsgConfig.PayInfo info = new SDKMsgConfig.PayInfo
                {
                    money = noRolePayInfo.money,
                    productID = noRolePayInfo.propId,
                    roleID = MyUser.Instance().GetLoginData()?.userID ?? "defaultRoleId",
                    roleLevel = 1,
                    serverID = MyUser.Instance().GetLoginData()?.userID ?? "defaultRoleId",
                    serverName = "账号级支付无区服名称",
                    productName = noRolePayInfo.propName,
                    productDesc = noRolePayInfo.propDesc,
                    roleName = "账号级支付无角色名称",
                    gameOrderID = gameOrderId,
                    extra = noRolePayInfo.cpExtendParam,
                    notifyUrl = noRolePayInfo.notifyUrl,
                    extension = gameOrderId
                };
                return await Pay(info);
            }

            return "";
        }

        /// <summary>
        /// True once sdk is set; it does not check whether the channel's own Init succeeded.
        /// </summary>
        private bool CheckInit()
        {
            if (sdk == null)
            {
                return false;
            }

            return true;
        }

        public SDKConfig GetCurConfig()
        {
            return curConfig;
        }

        /// <summary>
        /// A non-zero realChannelId wins; otherwise the configured channelId is returned. With no
        /// config, curConfig?.realChannelId is null, null != 0 is true, and the ?? fallback returns
        /// 0.
        /// </summary>
        public int GetChannelID()
        {
            if (curConfig?.realChannelId != 0)
            {
                return curConfig?.realChannelId ?? 0;
            }

            return curConfig?.channelId ?? 0;
        }

        public string GetChannelSortID()
        {
            // The override takes priority over the channel's own value; "" is returned when there
            // is no override and no channel.
            if (!string.IsNullOrEmpty(curConfig?.realChannelSortId))
            {
                return curConfig?.realChannelSortId;
            }
            else if (sdk != null)
            {
                return sdk.GetChannelSortID();
            }
            
            return "";
        }

        public string GetConfChannelSortID()
        {
            // Always the configured value, ignoring any runtime override; a fixed fallback text is
            // returned when no config is loaded.
            return curConfig?.channel_sort_id ?? "配置异常读不到";
        }

        public int GetConfChannelID()
        {
            return curConfig?.channelId ?? 0;
        }

        public int GetSubChannelID()
        {
            if (sdk != null)
            {
                return sdk.GetSubChannelID();
            }

            return 0;
        }

        public string GetPackName()
        {
            // Same priority as GetChannelSortID: runtime override, then the channel's value, then
            // "".
            if (!string.IsNullOrEmpty(curConfig?.realPackage))
            {
                return curConfig?.realPackage;
            }
            else if (sdk != null)
            {
                return sdk.GetPackName();
            }
            
            return "";
        }

        public string GetConfPackName()
        {
            if (sdk != null)
            {
                return sdk.GetConfPackName();
            }

            return "";
        }

        public string GetClientID()
        {
            if (sdk != null)
            {
                return sdk.GetClientID();
            }

            return "";
        }

        public string GetSubPackageID()
        {
            if (sdk != null)
            {
                return sdk.GetSubPackageID();
            }

            return "";
        }

        /// <summary>
        /// Empty messages, and every message sent before a channel is loaded, are dropped because
        /// logging goes only through sdk.
        /// </summary>
        public void SDKLog(string msg, bool isLogRelease = false)
        {
            if (string.IsNullOrEmpty(msg))
            {
                return;
            }

            if (sdk != null)
            {
                sdk.Log(msg, isLogRelease);
            }
        }

        /// <summary>
        /// isTrace is passed to the channel's LogError; like SDKLog, it does nothing without a
        /// channel.
        /// </summary>
        public void SDKError(string msg, bool isTrace = true)
        {
            if (string.IsNullOrEmpty(msg))
            {
                return;
            }

            if (sdk != null)
            {
                sdk.LogError(msg, isTrace);
            }
        }

        /// <summary>
        /// Appends msg and drops the oldest entry once more than 10 are held. On regions above gray
        /// it reports msg with the buffer count and then clears the buffer, so the count sent there
        /// is 1. On gray or lower nothing is sent and the last 10 keys are kept.
        /// </summary>
        public void TraceError(string msg)
        {
            // Callers can be on task or timer threads, and the lock keeps their appends, trims and
            // clears from interleaving.
            lock (((ICollection)logContext).SyncRoot)
            {
                logContext.Add(msg);
                if (logContext.Count > maxLogCount)
                {
                    logContext.RemoveAt(0);
                }

                if (GetRegion() > AppRegion.Region.gray)
                {
                    try
                    {
                        // A failed report is only logged, and the buffer is still cleared below.
                        HttpLogic.TrackError(msg + ",", logContext.Count, 1, "");
                    }
                    catch (Exception e)
                    {
                        SDKLog("StackTrace fail:" + e.Message);
                    }

                    logContext.Clear();
                }
                else
                {
                    return;
                }
            }
        }

        /// <summary>
        /// The opposite region test from TraceError: warnings reach the channel only on gray or
        /// lower regions.
        /// </summary>
        public void SDKWarn(string msg)
        {
            if (sdk != null && GetRegion() <= AppRegion.Region.gray)
            {
                sdk.LogWarn(msg);
            }
        }

        public void SetSDKInfo(string sdkInfo)
        {
            if (sdk != null)
            {
                sdk.SetSDKInfo(sdkInfo);
            }
        }

        /// <summary>
        /// Forwarded as-is; whether this replaces or adds to existing callbacks is decided by the
        /// channel, and without one the callback is dropped.
        /// </summary>
        public void SetPayCallBack(Action<string> callBack)
        {
            if (sdk != null)
            {
                sdk.SetPayCallBack(callBack);
            }
        }

        public void AddPayCallBack(Action<string> callBack)
        {
            if (sdk != null)
            {
                sdk.AddPayCallBack(callBack);
            }
        }

        public void RemovePayCallBack(Action<string> callBack)
        {
            if (sdk != null)
            {
                sdk.RemoveCallBack(callBack);
            }
        }

        /// <summary>
        /// Kept only in this facade, not passed to the channel; RecGameMsg's SetPayCallBackUrl
        /// message also ends up here.
        /// </summary>
        public void SetPayCalBackUrl(string url)
        {
            SDKLog("SetPayCalBackUrl " + url);
            payCallbackUrl = url;
        }

        public string GetPayCallBackUrl()
        {
            SDKLog("GetPayCallBackUrl " + payCallbackUrl);
            return payCallbackUrl;
        }

        public string GetSession()
        {
            if (sdk != null)
            {
                return sdk.GetSession();
            }

            return "";
        }

        /// <summary>
        /// 游戏调用防沉迷查询
        /// </summary>
        /// <param name="msg"></param>
        public void StartCheckAdult(string msg)
        {
            if (sdk != null)
            {
                sdk.StartCheckAdult(msg);
            }
        }

        /// <summary>
        /// 游戏调用关闭防沉迷查询
        /// </summary>
        public void StopCheckAdult()
        {
            if (sdk != null)
            {
                sdk.StopCheckAdult();
            }
        }

        public void OnGameStart(string msg)
        {
            if (sdk != null)
            {
                sdk.OnGameStart(msg);
            }
        }

        /// <summary>
        /// Missing keys count as first. Example: CheckFirst("k") is true, after SetNoFirst("k") it
        /// is false, and SetFirst("k") makes it true again.
        /// </summary>
        public bool CheckFirst(string key)
        {
            if (firstDic.ContainsKey(key))
            {
                return firstDic[key];
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Adds the key when missing, so later CheckFirst calls on it return false.
        /// </summary>
        public void SetNoFirst(string key)
        {
            if (firstDic.ContainsKey(key))
            {
                firstDic[key] = false;
            }
            else
            {
                firstDic.Add(key, false);
            }
        }

        public void SetFirst(string key)
        {
            if (firstDic.ContainsKey(key))
            {
                firstDic[key] = true;
            }
            else
            {
                firstDic.Add(key, true);
            }
        }


        public int GetClientType()
        {
            if (sdk != null)
            {
                return sdk.GetClientType();
            }

            return 0;
        }

        //接收游戏加载进度信息
        public void RecGameMsg(string gameMsg)
        {
            // The last character is cut off before splitting on '|', so the input must end with a
            // delimiter. Example: "{a}|{b}|" becomes "{a}|{b}" and yields two messages. Each
            // message is parsed and handled separately, and a failure is logged without stopping
            // the rest.
            if (string.IsNullOrEmpty(gameMsg)) return;
            string[] msgArray = gameMsg.Substring(0, gameMsg.Length - 1).Split('|');
            for (var j = 0; j < msgArray.Length; j++)
            {
                SDKLog(msgArray[j], true);
                try
                {
                    var msgInfo = JsonMapper.ToObject<SDKMsgConfig.MessageInfo>(msgArray[j]);
                    IMessageActionBase msgAction = null;
                    // Most types create an action object that is started after the switch.
                    // SetPayCallBackUrl and SetRoleData are handled inline; GetBindInfo and
                    // unknown types do nothing.
                    switch (msgInfo.type)
                    {
                        case SDKMsgConfig.E_MessageType.ShowPayWin:
                            //调用支付
                            msgAction = new ShowPayWinAction(msgInfo.payInfo, msgInfo.infoID);
                            break;
                        case SDKMsgConfig.E_MessageType.CheckDirtyWords:
                            //检测敏感词
                            msgAction = new CheckDirtyWordsAction(msgInfo.str, msgInfo.infoID);
                            break;
                        case SDKMsgConfig.E_MessageType.ShowPayNoGameOrderId:
                            msgAction = new ShowPNoOrderAction(msgInfo.str, msgInfo.infoID);
                            break;
                        case SDKMsgConfig.E_MessageType.ShowPayNoRole:
                            msgAction = new ShowPNoRoleAction(msgInfo.str, msgInfo.infoID);
                            break;
                        case SDKMsgConfig.E_MessageType.ReportEvent:
                            //自定义
                            msgAction = new ReportEventAction(msgInfo.str, msgInfo.infoID);
                            break;
                        case SDKMsgConfig.E_MessageType.SetPayCallBackUrl:
                            //自定义
                            SetPayCalBackUrl(msgInfo.str);
                            break;
                        case SDKMsgConfig.E_MessageType.WebViewReceive:
                            msgAction = new WebviewReceiveAction(msgInfo.str);
                            break;
                        case SDKMsgConfig.E_MessageType.SetRoleData:
                            //设置角色数据
                            try
                            {
                                // On a parse failure the previous role is kept and only an error
                                // is logged.
                                CurRole = JsonMapper.ToObject<RoleData>(msgInfo.str);
                            }
                            catch (Exception e)
                            {
                                SDKError("SetRoleData fail:" + e.Message);
                            }

                            break;
                        case SDKMsgConfig.E_MessageType.ReGetToken:
                            //重新获取token
                            msgAction = new ReGetTokenAction(msgInfo.infoID);
                            break;
                        case SDKMsgConfig.E_MessageType.GetBindInfo:
                            //获取三方绑定
                            break;
                        case SDKMsgConfig.E_MessageType.Login:
                            msgAction = new LoginAction(msgInfo.infoID);
                            break;
                        case SDKMsgConfig.E_MessageType.WeixinCGGameEvent:
                            msgAction = new WXGameEvent(msgInfo.str, msgInfo.infoID);
                            break;
                        case SDKMsgConfig.E_MessageType.WeixinCGShare:
                            msgAction = new WXCGShareAction(msgInfo.str, msgInfo.infoID);
                            break;
                        default:
                            break;
                    }

                    if (msgAction != null)
                    {
                        msgAction.Start();
                    }
                }
                catch (Exception e2)
                {
                    SDKError(e2.Message);
                }
            }
        }
        /// <summary>
        /// 获取客户端config，赋值给YLSDK类，config是各个渠道所需要的参数
        /// </summary>
        private string GetConfig()
        {
            try
            {
                // These importers let JsonMapper fill string fields from numeric JSON values, so
                // "gameParam": 5 becomes "5" rather than failing.
                JsonMapper.RegisterImporter<int, string>(new ImporterFunc<int, string>(delegate (int value)
                {
                    return value.ToString();
                }));

                JsonMapper.RegisterImporter<float, string>(new ImporterFunc<float, string>(delegate (float value)
                {
                    return value.ToString();
                }));

                JsonMapper.RegisterImporter<double, string>(new ImporterFunc<double, string>(delegate (double value)
                {
                    return value.ToString();
                }));

                var report = "";
                var configPath = Environment.CurrentDirectory + "/config/config.json";
                if (!File.Exists(configPath))
                {
                    report = report + "找不到文件 " + configPath + " \n";
                    configPath = Environment.CurrentDirectory + "/game/config/config.json";
                }

                if (!File.Exists(configPath))
                {
                    configPath = AppDomain.CurrentDomain.BaseDirectory + "/config/config.json";
                }
                
                if (!File.Exists(configPath))
                {

                    report = report + "找不到文件 " + configPath + " \n";
                    var exeFilePath = System.Reflection.Assembly.GetExecutingAssembly().Location;
                    configPath = Path.GetDirectoryName(exeFilePath) + "/config/config.json";
                }

                if (File.Exists(configPath))
                {
                    var ret = "";
                    var Jsonstr = File.ReadAllText(configPath);
                    try
                    {
                        //加密尝试失败，则按照原始数据处理
                        Jsonstr = AESUtil.AESDecrypt(Convert.FromBase64String(Jsonstr), HttpLogic.ConfigKey);
                    }
                    catch (Exception)
                    {
                    }

                    // Debug overrides are applied before the assignment, so curConfig never holds
                    // the config without them.
                    var sdkConfigTmp = JsonMapper.ToObject<SDKConfig>(Jsonstr);
                    GetDebugConfig(ref sdkConfigTmp);
                    curConfig = sdkConfigTmp;
                    return ret;
                }
                else
                {
                    report = report + "找不到文件 " + configPath + " \n";
                    return report;
                }
            }
            catch (Exception e)
            {
                SDKError("GetConfig fail:" + e.Message);
                return "GetConfig fail:" + e.Message;
            }
        }

        /// <summary>
        /// Replaces the shared config with another file's contents, decrypted the same way as in
        /// GetConfig. Debug overrides are not applied and the loaded channel is not reinitialised.
        /// Returns "" on success or a not-found message with the path.
        /// </summary>
        public string SwitchConfig(string configPath)
        {
            if (File.Exists(configPath))
            {
                var ret = "";
                var testStr = File.ReadAllText(configPath);
                
                try
                {
                    //加密尝试失败，则按照原始数据处理
                    testStr = AESUtil.AESDecrypt(Convert.FromBase64String(testStr), HttpLogic.ConfigKey);
                }
                catch (Exception)
                {
                }
                
                var tempConfig = JsonMapper.ToObject<SDKConfig>(testStr);
                MyUser.Instance().SDKConfig = tempConfig;
                return ret;
            }

            return "config not found : " + configPath;
        }

        /// <summary>
        /// Optional Debug/config.json in the working directory that overrides only the listed
        /// fields. Int32.TryParse writes 0 when parsing fails, so an unparsable "region" sets the
        /// region to 0 instead of keeping the file's value. The "application_id" key maps to
        /// packageName.
        /// </summary>
        private void GetDebugConfig(ref SDKConfig sdkConfigTmp)
        {
            var filePath = Environment.CurrentDirectory + "/Debug/config.json";
            if (!File.Exists(filePath))
            {
                return;
            }

            var debugJObj = JsonMapper.ToObject(File.ReadAllText(filePath));
            if (debugJObj.ContainsKey("region"))
            {
                Int32.TryParse(debugJObj["region"].ToString(), out sdkConfigTmp.region);
            }

            if (debugJObj.ContainsKey("gameId"))
            {
                Int32.TryParse(debugJObj["gameId"].ToString(), out sdkConfigTmp.gameId);
            }

            if (debugJObj.ContainsKey("channelId"))
            {
                Int32.TryParse(debugJObj["channelId"].ToString(), out sdkConfigTmp.channelId);
            }

            if (debugJObj.ContainsKey("channel_sort_id"))
            {
                sdkConfigTmp.channel_sort_id = debugJObj["channel_sort_id"].ToString();
            }

            if (debugJObj.ContainsKey("gmAppid"))
            {
                sdkConfigTmp.gmAppid = debugJObj["gmAppid"].ToString();
            }

            if (debugJObj.ContainsKey("application_id"))
            {
                sdkConfigTmp.packageName = debugJObj["application_id"].ToString();
            }
        }

        public void InitDownload()
        {
            var nameSpaceDownload = "Star.LauncherCore";
            var classNameDownload = "DownloadHelp";
            try
            {
                var assemblyDownLoad = Assembly.Load("SDKDownLoad");
                // throwOnError is true and ignoreCase is true, so a missing type throws into the
                // catch below rather than returning null.
                var downloadType = assemblyDownLoad.GetType(nameSpaceDownload + "." + classNameDownload, true, true);
                if (downloadType != null)
                {
                    // Only a public static Init with no parameters is found; it is invoked with no
                    // target and no arguments.
                    MethodInfo method = downloadType.GetMethod("Init", BindingFlags.Static | BindingFlags.Public);
                    method.Invoke(null, null);
                }
            }
            catch (Exception e)
            {
                SDKLog(e.Message);
            }
        }

        public void SendMessageToGame(string msg)
        {
            // Goes through the TCP server that Init starts; before that call there is nothing
            // connected to send to.
            MyTcpServer.Instance().Send(msg);
        }

        public void ReportEvent(string eventName, JsonData eventJson, bool isSendthink, bool isCheckFirst = false)
        {
            if (sdk != null)
            {
                sdk.ReportEvent(eventName, eventJson, isSendthink, isCheckFirst);
            }
        }

        public void SetExtendId(string extendId)
        {
            // Shown in the hidden device-info dialog through GetExtendId.
            this.extendId = extendId;
        }

        public string GetExtendId()
        {
            return extendId;
        }

        public void SetAppVersion(string version)
        {
            appVersion = version;
        }

        public string GetAppVersion()
        {
            // Setting the version to null or "" makes this return "unknown" again, the same as the
            // field's initial value.
            if (string.IsNullOrEmpty(appVersion))
            {
                return "unknown";
            }

            return appVersion;
        }

        public void SetAppBuild(string build)
        {
            appBuild = build;
        }

        public string GetAppBuild()
        {
            // The field starts as "", so this returns "unknown" until SetAppBuild gives it a
            // value.
            if (string.IsNullOrEmpty(appBuild))
            {
                return "unknown";
            }

            return appBuild;
        }

        public int GetRegion()
        {
            // -1 means no config is loaded; TraceError and SDKWarn compare this value against
            // gray.
            return curConfig?.region ?? -1;
        }

        public bool CanGame()
        {
            // With no channel loaded the game is never allowed to start.
            if (sdk == null)
            {
                return false;
            }

            return sdk.CanGame;
        }

        public void SetCanGame(bool canGame)
        {
            if (sdk != null)
            {
                sdk.CanGame = canGame;
            }
        }

        public void SavePlayerPref(string saveKey, string saveValue)
        {
            // Saved only when the channel implements IPlayerPref; otherwise the value is dropped.
            if (sdk != null && sdk is IPlayerPref && sdk is IPlayerPref)
            {
                (sdk as IPlayerPref).SavePlayerPref(saveKey, saveValue);
            }
        }

        public string GetPlayerPref(string key, string defaultValue = "")
        {
            // Returns "" rather than defaultValue when the key is null or the channel has no
            // IPlayerPref support; defaultValue applies only inside the channel.
            if (key != null && sdk != null && sdk is IPlayerPref && sdk is IPlayerPref)
            {
                return (sdk as IPlayerPref).GetPlayerPref(key, defaultValue);
            }

            return "";
        }

        JsonData playerInfo = new JsonData();

        /// <summary>
        /// Replaces the stored object with the caller's JsonData.
        /// </summary>
        public void PlayerInfoInit(JsonData playerPref)
        {
            playerInfo = playerPref;
        }

        /// <summary>
        /// 获取客服链接
        /// </summary>
        /// <returns></returns>
        public string GetKFUrl()
        {
            SDKLog("GetKFUrl");
            try
            {
                if (sdk != null && sdk is ICustomerService)
                {
                    return (sdk as ICustomerService).GetKFUrl();
                }
            }
            catch (Exception e)
            {
                SDKError("GetKFUrl fail:" + e.Message);
            }

            return "";
        }

        /// <summary>
        /// Optional capability: returns "" when the channel does not implement ILogout or when its
        /// Logout throws.
        /// </summary>
        public string Logout()
        {
            try
            {
                if (sdk != null && sdk is ILogout && sdk is ILogout)
                {
                    return (sdk as ILogout).Logout();
                }
            }
            catch (Exception e)
            {
                SDKError("Logout fail:" + e.Message);
            }

            return "";
        }

        /// <summary>
        /// Returns "unknown" when the channel lacks IGetVersion or when the call throws, matching
        /// GetAppVersion's fallback.
        /// </summary>
        public string GetVersion()
        {
            try
            {
                if (sdk != null && sdk is IGetVersion && sdk is IGetVersion)
                {
                    return (sdk as IGetVersion).GetVersion();
                }
            }
            catch (Exception e)
            {
                SDKError("IGetVersion fail:" + e.Message);
            }

            return "unknown";
        }

        /// <summary>
        /// Forwarded only to channels implementing IWXCGGameEvent; in every other case the action
        /// is never called.
        /// </summary>
        public void SendWXCGGameEvent(string msg, Action<string> action)
        {
            try
            {
                if (sdk != null && sdk is IWXCGGameEvent && sdk is IWXCGGameEvent)
                {
                    (sdk as IWXCGGameEvent).SendGameEvent(msg, action);
                }
            }
            catch (Exception e)
            {
                SDKError("SendWXCGGameEvent fail:" + e.Message);
            }
        }

        /// <summary>
        /// Uses the same optional interface as SendWXCGGameEvent; errors are logged and nothing
        /// else happens.
        /// </summary>
        public void SendWXShare(string msg)
        {
            try
            {
                if (sdk != null && sdk is IWXCGGameEvent && sdk is IWXCGGameEvent)
                {
                    (sdk as IWXCGGameEvent).Share(msg);
                }
            }
            catch (Exception e)
            {
                SDKError("SendWXShare fail:" + e.Message);
            }
        }

        /// <summary>
        /// Any failure, a missing channel or a channel without IPlatform returns the default
        /// "Windows".
        /// </summary>
        public string GetPlatformType()
        {
            try
            {
                if (sdk != null && sdk is IPlatform && sdk is IPlatform)
                {
                    return (sdk as IPlatform).GetPlatform();
                }
            }
            catch
            {
            }


            //默认值
            return "Windows";
        }

        /// <summary>
        /// Used by Init's background task to announce debug mode; exceptions are swallowed without
        /// being logged.
        /// </summary>
        public void FireMessage(string key, string value)
        {
            try
            {
                if (sdk != null && sdk is IMessageDispatcher && sdk is IMessageDispatcher)
                {
                    (sdk as IMessageDispatcher).FireMessage(key, value);
                }
            }
            catch
            {
            }
        }
    }
}
