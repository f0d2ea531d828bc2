/*
 * Holds per-session user state shared across the SDK as a singleton: login data, role data, SDK
 * config, real-name data, server time and bind settings. SetLoginData also stores the login data
 * as JSON under LastLoginInfo through EVLELIX.SavePlayerPref.
 */
using GameLibLitJson;

namespace SDKBase
{
    public class MyUser : Singleton<MyUser>
    {
        public HttpLogic.AntiAddictParam AntiAddict { get; set; }
        LoginData loginData;
        private long serverTime = 0;
        /// <summary>
        /// One hour in milliseconds: 1000 * 60 * 60 = 3,600,000.
        /// </summary>
        public long tokenExpireDuration = 1000 * 60 * 60;
        public long tokenLastTime = 0;
        public string channelBindUrl = "";
        public string userBindWxUrl = "";
        public string userUnbindWxUrl = "";
        public int userBindSwitch = 0;

        public RoleData roleData { get; set; }

        EVLELIX.SDKConfig sdkConfig;
        public EVLELIX.SDKConfig SDKConfig
        {
            get { return sdkConfig; }
            set { sdkConfig = value; }
        }  
        RealNameData jtRealName;
        public RealNameData JTRealName
        {
            get { return jtRealName; }
            set { jtRealName = value; }
        }

        /// <summary>
        /// Milliseconds value seeded from the heartbeat reply in ServerTimeLogic and advanced by
        /// its one-second timer. A value of 0 means the time is not yet known.
        /// </summary>
        public long ServerTime
        {
            get => serverTime;
            set => serverTime = value;
        }

        public void SetLoginData(LoginData loginData)
        {
            this.loginData = loginData;
            Singleton<EVLELIX>.Instance().SavePlayerPref("LastLoginInfo", JsonMapper.ToJson(loginData));
        }
        public LoginData GetLoginData()
        {
            return loginData;
        }
    }

    public class RoleData
    {
        public string server_id;
        public string server_name;
        public string role_id;
        public string role_name;
    }
}
