using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using LORRAREN;
using SDKBase;
using Star.LauncherCore;
using Xunit;

namespace Program.Tests
{
    public class LorraRenTests : IDisposable
    {
        private readonly string sortId = ApplicationConfig.config.channelSortId;
        private readonly Page page;
        private readonly UnityGameInstance game;
        private readonly int mark;

        public LorraRenTests()
        {
            ApplicationConfig.config.channelSortId = "1_0_1";
            game = new UnityGameInstance(new LauncherConfig { gameId = "jt" + Guid.NewGuid().ToString("N"), exePath = "zgame.exe", gameVersion = "1.0", defaultInstallPath = Sdk.NewFolder() });
            GameDepository.RegistGame(game);
            mark = Sdk.Server.Requests.Count;
            var config = Sdk.Config("LORRAREN", "LORRAREN.LORRAREN");
            config["channel_sort_id"] = "1_0_1";
            Sdk.Start(config);
            page = new Page();
            Sdk.Until(() => JTRealNameLogic.tipJson != null && MyUser.Instance().ServerTime != 0);
        }

        public void Dispose()
        {
            ApplicationConfig.config.channelSortId = sortId;
            HttpLogic.isScanLogin = false;
            JTRealNameLogic.Destroy();
            game.Dispose();
        }

        /// <summary>The page's check with its JT login: the JT user, its token and real-name data.</summary>
        private JObject CheckToken(string user, int realNameType, object extra = null)
        {
            var jtToken = "jt-" + user;
            Sdk.Player("{\"userid\":\"" + user + "\"}", realNameType);
            var data = JObject.FromObject(new
            {
                userid = user,
                timestamp = "1700000000",
                sign = "jt-sign",
                token = jtToken,
                sdkData = JsonConvert.SerializeObject(new { needRealName = true, realNameStatus = "1", minorAntiAddictionTime = "0-24", birthday = 0 }),
                kf_url = "https://kf.example/?d=",
                kf_game_id = 9
            });
            if (extra != null)
            {
                data.Merge(JObject.FromObject(extra));
            }
            return page.Request("CheckTokenReq", data);
        }

        [Fact]
        public void StartReportsTheDeviceToJt()
        {
            Sdk.Until(() => Sdk.SeenSince(mark, "/login/device/windows/report").Any(x => x.Accepted));
        }

        [Fact]
        public void CheckTokenGivesTheAntiAddictionStateTipsAndLaunchArguments()
        {
            var adult = CheckToken("jt-adult", 5);
            Assert.Equal(0, (int)adult["code"]);
            Assert.Equal(Sdk.Server.Accounts["jt-adult"].Token, (string)adult["token"]);
            Assert.Equal("NORMAL", (string)adult["antiAddictState"]);
            Assert.Contains("underAgeNonGameHours", (string)adult["antiAddictTip"]);
            Assert.StartsWith("https://kf.example/?d=", (string)adult["kf_url"]);
            Assert.Equal(3152, (int)game.extraArgs["conf_channelid"]);
            Assert.Equal("1_0_1", (string)game.extraArgs["channel_sort_id"]);
            Assert.True(EVLELIX.Instance().CanGame());

            // 未成年：实名查询得到未成年；未实名：实名查询失败，两者防沉迷上报都不正常
            var minor = CheckToken("jt-minor", 2);
            Assert.Equal((int)EErrorCode.PLAT_ANTI_ADDICT_LOCK_CHECK_TOKEN, (int)minor["code"]);
            Assert.Equal("UN_NORMAL", (string)minor["antiAddictState"]);
            Assert.False(EVLELIX.Instance().CanGame());
            Assert.Equal("1", EVLELIX.Instance().GetPlayerPref("JTAdultInfo" + minor["userID"]));
            var unnamed = CheckToken("jt-unnamed", 0);
            Assert.Equal((int)EErrorCode.PLAT_ANTI_ADDICT_LOCK_CHECK_TOKEN, (int)unnamed["code"]);
            Assert.Equal("", EVLELIX.Instance().GetPlayerPref("JTAdultInfo" + unnamed["userID"]));
        }

        [Fact]
        public void RunningGameOfAMinorIsClosedInTheNonGameHoursUntilLogout()
        {
            var exe = Path.Combine(Path.GetDirectoryName(game.saveFolder), "zgame");
            File.Copy("/bin/sleep", exe, true);
            Process.Start("chmod", "+x " + exe).WaitForExit();
            using (var process = Process.Start(exe, "60"))
            using (var client = new GameClient())
            {
                Sdk.Until(() => game.isRunning);
                CheckToken("jt-minor-run", 2);
                var error = JObject.Parse((string)client.Receive(102)["str"]);
                Assert.True((bool)error["needCloseApp"]);
                Assert.Equal("当前为未成年人不可游戏时段", (string)error["errorMsg"]);

                Assert.Equal(0, (int)page.Request("SDKLogoutReq")["code"]);
                var logout = JObject.Parse((string)client.Receive(102, match: x => (int)x["errorType"] == (int)SDKMsgConfig.E_ErrorType.normal)["str"]);
                Assert.False((bool)logout["needCloseApp"]);
                Assert.Null(JTRealNameLogic.time);
                process.Kill();
            }
        }

        [Fact]
        public void PayGoesThroughTheJtPayPageOrTheScanPayPage()
        {
            CheckToken("jt-payer", 5);
            using (var client = new GameClient())
            {
                var cpOrderId = Guid.NewGuid().ToString("N");
                client.Send(new { infoID = 61, type = 1, payInfo = new { money = 600, roleID = "r1", roleName = "role", serverID = "s1", serverName = "S1", productName = "gem", gameOrderID = cpOrderId, feePointID = 3 } });
                var url = (string)client.Receive(101)["str"];
                var order = Sdk.Server.Orders.Values.Single(x => (string)x["cpOrderId"] == cpOrderId);
                Assert.Equal("https://pay.gamepub.example/h5?cpOrderId=" + order["orderID"] + "&money=600&feepointId=3", url);

                var scan = new { scanCodeType = "1", masterType = 0, payScanCodeStatus = 1, channelID = 3154, packageName = "com.jt.scan", channelSortId = "1_0_1", userGetTokenDTO = new { token = "scan-token", userID = "9001", username = "scanner" } };
                Assert.Equal(0, (int)page.Request("CheckTokenReq", new { scanLogin = JsonConvert.SerializeObject(scan), sdkData = "{}" })["code"]);
                client.Send(new { infoID = 62, type = 1, payInfo = new { money = 600, roleID = "r1", gameOrderID = "cp-scan", feePointID = 3 } });
                url = (string)client.Receive(101)["str"];
                Assert.StartsWith("https://testh5page.sdkhost.example/scanpay/index.html?appID=10001&channelID=3154&channelSortId=1_0_1&", url);
                Assert.Contains("&userID=9001&", url);
            }
            var broken = JsonConvert.SerializeObject(new { scanCodeType = "1", token = (string)null });
            Assert.Equal((int)EErrorCode.SDK_ERROR, (int)page.Request("CheckTokenReq", new { scanLogin = broken, sdkData = "{}" })["code"]);
            Assert.False(EVLELIX.Instance().CanGame());
        }
    }
}
