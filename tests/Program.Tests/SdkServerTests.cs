using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SDKBase;
using Star.LauncherCore;
using Xunit;

namespace Program.Tests
{
    public class SdkServerTests
    {

        [Fact]
        public void StartTakesAntiAddictionTipsClockAndDebugModeFromTheBackEnd()
        {
            var server = Sdk.Server;
            var mark = server.Requests.Count;
            server.DebugDevices.Add(AppUtils.GetLauncherUid());
            server.CurrentTime = 2000000000000;
            var develop = false;
            MessageDispatcher.Instance().RegisterMessageHandler("EVLELIX_SetDevelop", _ => develop = true);
            try
            {
                MyUser.Instance().AntiAddict = null;
                Sdk.Start(Sdk.Config());
                Sdk.Until(() => develop && MyUser.Instance().ServerTime >= 2000000000000);
                Assert.Equal(300, MyUser.Instance().AntiAddict.preShowLimitTipSeconds);
                Assert.Equal(server.TokenExpireDuration, MyUser.Instance().tokenExpireDuration);
                Assert.Equal((string)server.AntiAddictTips["juvenilesPreAddictTip"], HttpLogic.antiAddictTips.data.antiAddictTipsTextParam.juvenilesPreAddictTip);
                Sdk.Until(() => Sdk.SeenSince(mark, "/user/addDevice").Any(x => x.Accepted) && Sdk.SeenSince(mark, "/user/windows/reportDevice").Any(x => x.Accepted));
            }
            finally
            {
                server.DebugDevices.Clear();
                server.CurrentTime = null;
            }
        }

        [Fact]
        public void TokenLoginAndItsRefusals()
        {
            Sdk.Start(Sdk.Config());
            var good = Sdk.Login("c-good");
            var account = Sdk.Server.Accounts["c-good"];
            Assert.Equal(EErrorCode.E_OK, good.code);
            Assert.Equal(account.Token, good.token);
            Assert.Equal(account.UserID, good.userID);
            Assert.Equal("sdk_c-good", good.sdkUserID);
            Assert.Equal(account.UserID, MyUser.Instance().GetLoginData().userID);

            Assert.Equal(EErrorCode.E_NO_ACTION, Sdk.Login("c-minor", realNameType: 2).code);
            Assert.Equal(EErrorCode.E_NOT_STRENGTHENED, Sdk.Login("c-unregistered", realNameType: 0).code);
            Sdk.Server.U8Key = "rotated";
            try
            {
                Assert.Equal(EErrorCode.E_TOKEN_CHECK_ERROR, Sdk.Login("c-good").code);
            }
            finally
            {
                Sdk.Server.U8Key = Sdk.U8Key;
            }
        }

        [Fact]
        public void GamePayGetsTheOrdersPayUrlOrPayFail()
        {
            Sdk.Start(Sdk.Config("SDKYFY", "SDKYFY.SDKYFY"));
            Sdk.Login("c-payer");
            using (var game = new GameClient())
            {
                var cpOrderId = Guid.NewGuid().ToString("N");
                game.Send(new { infoID = 11, type = 1, payInfo = new { money = 600, productID = "p1", roleID = "r1", roleName = "role", serverID = "s1", serverName = "S1", productName = "gem", gameOrderID = cpOrderId, feePointID = 3 } });
                var reply = game.Receive(101);
                var order = Sdk.Server.Orders.Values.Single(x => (string)x["cpOrderId"] == cpOrderId);
                Assert.Equal(11, (int)reply["infoID"]);
                Assert.Equal("https://pay.u8.example/h5?orderID=" + order["orderID"] + "&money=600", (string)reply["str"]);
                Assert.False((bool)order["paid"]);

                game.Send(new { infoID = 12, type = 1, payInfo = new { money = 0, roleID = "r1", gameOrderID = "cp-refused" } });
                Assert.Equal("订单参数错误", (string)game.Receive(104)["str"]);
            }
        }

        [Fact]
        public void GmAndNoRolePayPreOrderFirstAndPayWithThatOrder()
        {
            Sdk.Start(Sdk.Config("SDKYFY", "SDKYFY.SDKYFY"));
            var userID = Sdk.Login("c-gm").userID;
            using (var game = new GameClient())
            {
                game.Send(new { infoID = 21, type = 4, str = JsonConvert.SerializeObject(new { money = 300, feepointId = 5, propId = "prop5", propName = "coin", roleId = "r1", roleName = "role", serverId = "s1", serverName = "S1", sdkAccountId = userID }) });
                Assert.Equal(21, (int)game.Receive(101)["infoID"]);
                var gmOrder = Sdk.Server.Orders.Single(x => x.Key.StartsWith("GM") && (string)x.Value["propId"] == "prop5");
                Assert.Contains(Sdk.Server.Orders.Values, x => (string)x["cpOrderId"] == gmOrder.Key && (string)x["money"] == "300");

                game.Send(new { infoID = 22, type = 11, str = JsonConvert.SerializeObject(new { money = 100, feepointId = 6, propId = "prop6", propName = "vip", channelZoneId = "z1" }) });
                Assert.Equal(22, (int)game.Receive(101)["infoID"]);
                var accountOrder = Sdk.Server.Orders.Single(x => x.Key.StartsWith("GM") && (string)x.Value["propId"] == "prop6");
                Assert.Equal(userID, (string)accountOrder.Value["sdkAccountId"]);
                Assert.Contains(Sdk.Server.Orders.Values, x => (string)x["cpOrderId"] == accountOrder.Key && (string)x["roleID"] == userID);
            }
        }

        [Fact]
        public void ReGetTokenAnswersTheNewTokenOrClosesTheGame()
        {
            Sdk.Start(Sdk.Config());
            var page = new Page();
            var first = Sdk.Login("c-reget").token;
            using (var game = new GameClient())
            {
                game.Send(new { infoID = 31, type = 9 });
                var reply = game.Receive(107);
                Assert.Equal(31, (int)reply["infoID"]);
                Assert.Equal(Sdk.Server.Accounts["c-reget"].Token, (string)reply["str"]);
                Assert.NotEqual(first, (string)reply["str"]);

                Sdk.Server.U8Key = "rotated";
                try
                {
                    game.Send(new { infoID = 32, type = 9 });
                    Assert.True((bool)JObject.Parse((string)game.Receive(102)["str"])["needCloseApp"]);
                    page.Notified("SDKLogoutNotify");
                }
                finally
                {
                    Sdk.Server.U8Key = Sdk.U8Key;
                }
            }
        }

        [Fact]
        public void GameEventsReachTheCollectorAndPageErrorsTheTrackLog()
        {
            Sdk.Start(Sdk.Config(region: 2));
            using (var game = new GameClient())
            {
                game.Send(new { infoID = 41, type = 5, str = "{\"eventName\":\"role_levelup\",\"isSendThink\":true,\"eventJson\":{\"level\":12}}" });
                Sdk.Until(() => Sdk.Server.Events.Any(e => (string)e["#event_name"] == "role_levelup"));
            }
            var evt = Sdk.Server.Events.Last(e => (string)e["#event_name"] == "role_levelup");
            Assert.Equal("thinking-app", (string)evt["appid"]);
            Assert.Equal(12, (int)evt["properties"]["level"]);
            Assert.Equal(AppUtils.GetSession(), (string)evt["properties"]["session_id"]);
            Assert.Equal("1_0_110", (string)evt["properties"]["channel_sort_id"]);

            var msg = "h5_error_" + Guid.NewGuid().ToString("N");
            new Page().Send("TraceError", msg);
            Sdk.Until(() => Sdk.Server.Requests.Any(r => r.Host == "track.example" && r.Query.Contains("errorMsg=" + msg)));
        }

        [Fact]
        public void MinorGetsTheTipThenTheClosingLimitAndAnAdultIsNotChecked()
        {
            Sdk.Server.CurrentTime = 2000000000000;
            try
            {
                Sdk.Start(Sdk.Config());
                Sdk.Until(() => MyUser.Instance().ServerTime >= 2000000000000 && MyUser.Instance().AntiAddict != null);
                using (var game = new GameClient())
                {
                    Sdk.Login("c-minor-soon", 2, MyUser.Instance().ServerTime + 60000);
                    EVLELIX.Instance().StartCheckAdult("");
                    var tip = JObject.Parse((string)game.Receive(102)["str"]);
                    Assert.False((bool)tip["needCloseApp"]);
                    Assert.Equal((string)Sdk.Server.AntiAddictTips["juvenilesPreAddictTip"], (string)tip["errorMsg"]);

                    Sdk.Login("c-minor-over", 2, MyUser.Instance().ServerTime - 1000);
                    EVLELIX.Instance().StartCheckAdult("");
                    var limit = JObject.Parse((string)game.Receive(102)["str"]);
                    Assert.True((bool)limit["needCloseApp"]);
                    Assert.Equal((string)Sdk.Server.AntiAddictTips["juvenilesClockAddictLimitTip"], (string)limit["errorMsg"]);

                    Sdk.Login("c-adult");
                    EVLELIX.Instance().StartCheckAdult("");
                    game.ReceiveNone(102, 2500);
                }
            }
            finally
            {
                Sdk.Server.CurrentTime = null;
            }
        }

        [Fact]
        public void LogUploadStoresTheFileInTheBucketUnderTheUser()
        {
            Sdk.Start(Sdk.Config());
            OSSManager.Init().Wait();
            var file = Path.Combine(Environment.CurrentDirectory, "upload-test.log");
            File.WriteAllText(file, "launcher log line");
            CustomResult result = null;
            var release = new ManualResetEventSlim();
            Task upload = null;
            // the log is still open for writing, and the caller gets its thread back while the upload (held here at its result) goes on
            using (new FileStream(file, FileMode.Open, FileAccess.Write, FileShare.ReadWrite))
            {
                try
                {
                    Assert.True(Task.Run(() => { upload = OSSManager.AsyncPutObject(file, "uid42", r => { release.Wait(); result = r; }, "text/plain"); }).Wait(10000));
                }
                finally
                {
                    release.Set();
                }
                upload.Wait();
            }
            Assert.True(result.isSuccess, result.errorMsg);
            Assert.Equal("RALRONOR/User_uid42/upload-test.log", result.extra);
            Assert.Equal("launcher log line", Encoding.UTF8.GetString(Sdk.Server.Objects["galneno-logcat/RALRONOR/User_uid42/upload-test.log"]));

            Sdk.Server.PayKey = "rotated";
            try
            {
                Assert.Null(HttpLogic.GetSLSToken().Result);
            }
            finally
            {
                Sdk.Server.PayKey = Sdk.PayKey;
            }
        }

        [Fact]
        public void FirstTimeMarksAndConditionTimeoutsKeepTheirWord()
        {
            EVLELIX.Instance().SetNoFirst("first-login");
            Assert.False(EVLELIX.Instance().CheckFirst("first-login"));
            EVLELIX.Instance().SetFirst("first-login");
            Assert.True(EVLELIX.Instance().CheckFirst("first-login"));

            var conditions = new ConditionManager("config", "token");
            conditions.SetTimeout(1);
            var timedOut = new ManualResetEventSlim();
            var completed = false;
            conditions.OnTimeOut += () => timedOut.Set();
            conditions.OnComplete += () => completed = true;
            conditions.ConditionComplete("config");
            Assert.True(timedOut.Wait(5000));
            Assert.False(completed);
        }
    }
}
