/*
 * Sends an encrypted online heartbeat to the DMP endpoint, uses the reply to seed
 * MyUser.ServerTime, and then keeps that value ticking locally. HeartReportDmp stops the running
 * timer, posts the AES-encrypted body and decrypts the answer. On a 200 code it stores
 * data.currentTime, and it then starts a fresh one-second timer. Destroy only stops the timer.
 * GetDmpUrl returns the release endpoint for regions 2 and 3 and the debug endpoint for every
 * other region.
 */
using System.Threading.Tasks;
using System.Timers;
using GameLibLitJson;
using RestSharp;

namespace SDKBase
{
    public static class ServerTimeLogic
    {
        private const string DebugDmpUrl = "https://dmptest.gamesdk.example/server/sdk/online";
        private const string ReleaseUrl = "https://dmp.gamesdk.example/server/sdk/online";
        
        /// <summary>
        /// Replaced on each HeartReportDmp call. The previous timer is stopped first, so two timers
        /// never both advance ServerTime.
        /// </summary>
        private static Timer serverTimer = new Timer();
        
        public static async Task HeartReportDmp(int dmpTime, string realNameId = "")
        {
            if (serverTimer != null)
            {
                serverTimer.Stop();
            }
            var info = new JsonData();
            info["packageName"] = Singleton<EVLELIX>.Instance().GetPackName();
            info["sdkServerType"] = "U8";
            // Falls back to accountId "100" when there is no login data or its userID is empty.
            info["accountId"] = string.IsNullOrEmpty(Singleton<MyUser>.Instance().GetLoginData()?.userID)?
                "100": Singleton<MyUser>.Instance().GetLoginData()?.userID;
            info["limitType"] = 2;
            info["intervalTs"] = dmpTime.ToString();
            if (!string.IsNullOrEmpty(realNameId))
            {
                info["realNameId"] = realNameId;
            }

            var common = new JsonData();
            common["deviceId"] = CommonUtil.GetMachineGUID();
            common["packageName"] = Singleton<EVLELIX>.Instance().GetPackName();
            common["platform"] = Singleton<EVLELIX>.Instance().GetPlatformType();

            var client = new JsonData();
            client["version"] = HttpLogic.version;
            client["buildNo"] = "";
            client["os"] = CommonUtil.GetOSVersion();
            client["sdkServerType"] = "U8";
            client["sdkPackageType"] = "STANDARD";
            client["sdkUiType"] = "MAINLAND";
            client["language"] = "chinese";
            common["ClientVersion"] = client;

            info["common"] = common;

            var ret = await HttpUtil.PostAsync(GetDmpUrl(), AESUtil.AesEncryptBytes(JsonMapper.ToJson(info), HttpLogic.JTInitKey));

            // If decryption or parsing throws here, the method exits before the timer is
            // restarted, so the local clock stays stopped until the next call.
            var jsonData = JsonMapper.ToObject(AESUtil.AESDecrypt(ret.RawBytes, HttpLogic.JTInitKey));
            if (jsonData != null && (jsonData.ContainsKey("code") && jsonData["code"].ToString() == "200"))
            {
                if (jsonData.ContainsKey("data") && jsonData["data"].IsObject && jsonData["data"].ContainsKey("currentTime"))
                {
                    long serverTime = 0L;
                    // currentTime is parsed as a long. A value that fails to parse leaves
                    // ServerTime unchanged.
                    bool serverTimeResult = long.TryParse(jsonData["data"]["currentTime"].ToString(), out serverTime);
                    if (serverTimeResult)
                    {
                        Singleton<MyUser>.Instance().ServerTime = serverTime;
                    }
                }

            }
            else
            {
                Singleton<EVLELIX>.Instance().SDKError("HeartReportDmp fail:" + jsonData?.ToJson());
            }
            serverTimer = new Timer();
            serverTimer.Elapsed += (sender, args) =>
            {
                // While ServerTime is 0 it counts as unknown and is not advanced. Otherwise each
                // tick adds 1000, so 5000 becomes 6000 after one second.
                if (Singleton<MyUser>.Instance().ServerTime != 0L)
                {
                    Singleton<MyUser>.Instance().ServerTime += 1000;
                }
            };
            serverTimer.Interval = 1000;
            serverTimer.AutoReset = true;
            serverTimer.Start();
        }

        public static void Destroy()
        {
            if (serverTimer != null)
            {
                serverTimer.Stop();
            }
        }

        public static string GetDmpUrl()
        {
            switch (Singleton<EVLELIX>.Instance().GetRegion())
            {
                case -1:
                    return DebugDmpUrl;
                case 2:
                    return ReleaseUrl;
                case 3:
                    return ReleaseUrl;
                case 0:
                    return DebugDmpUrl;
                case 1:
                    return DebugDmpUrl;
                default:
                    return DebugDmpUrl;
            }
        }
    }
}
