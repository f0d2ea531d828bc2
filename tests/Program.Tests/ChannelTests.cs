using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SDKBase;
using Star.LauncherCore;
using Xunit;

namespace Program.Tests
{
    public class ChannelTests
    {

        /// <summary>What MainWindow does when the channel's login page ends on its channelback.html address.</summary>
        private static void ChannelBack(string query)
        {
            MessageDispatcher.Instance().SendMessage("LoginSuccess", query);
        }

        /// <summary>The game asks to pay 6.5 yuan; the pay URL it gets back and the order the back end made.</summary>
        private static string Pay(GameClient game, out JObject order)
        {
            var cpOrderId = Guid.NewGuid().ToString("N");
            game.Send(new { infoID = 51, type = 1, payInfo = new { money = 650, productID = "p1", roleID = "r1", roleName = "role", serverID = "s1", serverName = "S1", productName = "gem", gameOrderID = cpOrderId, feePointID = 3 } });
            var reply = game.Receive(101);
            Assert.Equal(51, (int)reply["infoID"]);
            order = Sdk.Server.Orders.Values.Single(x => (string)x["cpOrderId"] == cpOrderId);
            return (string)reply["str"];
        }

        [Fact]
        public void G4399LoginStartsTheHeartbeatWhichEndsInTheLimit()
        {
            Sdk.Start(Sdk.Config("SDK4399", "SDK4399.SDK4399"));
            var page = new Page();
            var closed = false;
            MessageDispatcher.Instance().RegisterMessageHandler("CloseLoginWin", _ => closed = true);
            Sdk.Server.HeartbeatsBeforeLimit = 3;
            try
            {
                using (var game = new GameClient())
                {
                    ChannelBack("username=u4399&time=1700000000&flag=f1&cm=0&site=s&serverid=1&account=acc");
                    var token = (string)page.Notified("LoginResultNotify")["token"];
                    Assert.Equal(Sdk.Server.Accounts["u4399"].Token, token);
                    Sdk.Until(() => closed && Sdk.Server.Heartbeats.ContainsKey("u4399"));
                    var beat = Sdk.Server.Heartbeats["u4399"];
                    lock (beat)
                    {
                        beat["token"] = "renewed-elsewhere";
                    }
                    var limit = JObject.Parse((string)game.Receive(102)["str"]);
                    Assert.True((bool)limit["needCloseApp"]);
                    Assert.Equal("您今日游戏时间已用完\n请注意休息", (string)limit["errorMsg"]);
                    var beats = Sdk.Server.Requests.Where(x => x.Host == "apps.4399.com" && x.Query.Contains("uid=u4399&")).Select(x => HttpUtility.ParseQueryString(x.Query.TrimStart('?'))).ToList();
                    Assert.All(beats, x => Assert.Equal("2", x["is_adult"]));
                    Assert.Contains(beats.Skip(1), x => x["token"] == "");
                }

                ChannelBack("username=u4399adult&time=1700000000&flag=f2&cm=1&site=s&serverid=1&account=acc2");
                page.Notified("LoginResultNotify");
                System.Threading.Thread.Sleep(3000);
                Assert.Equal(1, (int)Sdk.Server.Heartbeats["u4399adult"]["beats"]);
            }
            finally
            {
                Sdk.Server.HeartbeatsBeforeLimit = int.MaxValue;
            }
        }

        [Fact]
        public void G4399RequestsLetTheGameStartAndPayGoesToTheWalletPage()
        {
            Sdk.Start(Sdk.Config("SDK4399", "SDK4399.SDK4399"));
            var page = new Page();
            var login = new { username = "u4399pay", account = "acc", time = "1700000000", flag = "f", cm = "1", site = "s", serverid = "1" };
            var code = page.Request("LoginCode4399Req", login);
            Assert.Equal(0, (int)code["code"]);
            Assert.Equal(Sdk.Server.Accounts["u4399pay"].Token, (string)code["token"]);
            EVLELIX.Instance().SetCanGame(false);
            Assert.Equal(0, (int)page.Request("CheckToken4399Req", new { data = JsonConvert.SerializeObject(login) })["code"]);
            Assert.True(EVLELIX.Instance().CanGame());
            Sdk.Server.U8Key = "rotated";
            try
            {
                Assert.Equal(EErrorCode.eErrorCode_CheckTokenFail, SDK4399.G4399HttpLogic.GetToken(JsonConvert.SerializeObject(login)).Result.code);
            }
            finally
            {
                Sdk.Server.U8Key = Sdk.U8Key;
            }
            using (var game = new GameClient())
            {
                var url = Pay(game, out var order);
                Assert.StartsWith("https://cz.4399.com/wpay.html?pay_union=88022&username=name_u4399pay&pay_money=6.5&", url);
                Assert.Contains("&mark=" + order["orderID"] + "&", url);
            }
        }

        [Fact]
        public void SwJoyLoginLastsForTheTokensTime()
        {
            Sdk.Start(Sdk.Config("SDKSWJoy", "SDKSWJoy.SDKSWJoy"));
            var page = new Page();
            EVLELIX.Instance().SetCanGame(false);
            ChannelBack("code=sw-code&state=1");
            var notify = page.Notified("LoginResultNotify");
            Assert.Equal(0, (int)notify["code"]);
            Assert.Equal(Sdk.Server.Accounts["sw-code"].UserID, (string)notify["userID"]);
            Assert.True(EVLELIX.Instance().CanGame());
            Assert.Equal(0, (int)page.Request("CheckTokenSWJoyReq")["code"]);

            Sdk.Server.CurrentTime = Sdk.Server.Now - Sdk.Server.TokenExpireDuration - 60000;
            try
            {
                ChannelBack("code=sw-code-old");
                page.Notified("LoginResultNotify");
            }
            finally
            {
                Sdk.Server.CurrentTime = null;
            }
            Assert.Equal((int)EErrorCode.CheckTokenError, (int)page.Request("CheckTokenSWJoyReq")["code"]);
        }

        [Fact]
        public void SwJoyPayShowsTheOrdersQrCode()
        {
            Sdk.Start(Sdk.Config("SDKSWJoy", "SDKSWJoy.SDKSWJoy"));
            Sdk.Login("sw-payer");
            new Page().Request("SDKInitReq", new { args = "{\"channelParam\":{\"shunwangParam\":{\"shunwangPay\":\"https://pay.swjoy.example/qr.html\"}}}" });
            using (var game = new GameClient())
            {
                var url = Pay(game, out var order);
                Assert.Equal("https://pay.swjoy.example/qr.html?qrcode=weixin://wxpay/" + order["orderID"] + "&money=650", url);
            }
        }

        [Fact]
        public void DouyuLoginReportsTheConversionAndItsTokenChecksGiveTheRealNameCodes()
        {
            Sdk.Start(Sdk.Config("SDKDouyu", "SDKDouyu.SDKDouyu"));
            var page = new Page();
            var closed = false;
            MessageDispatcher.Instance().RegisterMessageHandler("CloseLoginWin", _ => closed = true);
            ChannelBack("code=dy-code");
            Assert.Equal(0, (int)page.Notified("LoginResultNotify")["code"]);
            var account = Sdk.Server.Accounts["dy-code"];
            Sdk.Until(() => closed && Sdk.Server.Conversions.Any(x => (string)x["access_token"] == account.AccessToken));

            var check = page.Request("CheckDouyuTokenReq", new { sdkToken = account.AccessToken, kf_url = "https://kf.example/?d=", kf_game_id = 7 });
            Assert.Equal(0, (int)check["code"]);
            Assert.Equal(account.Token, (string)check["token"]);
            var service = JObject.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(HttpUtility.UrlDecode(((string)check["kf_url"]).Substring("https://kf.example/?d=".Length)))));
            Assert.Equal(account.UserID, (string)service["userInfo"]["userId"]);
            Assert.Equal(13, (int)service["visitChannel"]);

            Sdk.Player("{\"code\":\"dy-minor\"}", 2);
            Assert.Equal((int)EErrorCode.TokenRealNameForAdult, (int)page.Request("CheckDouyuTokenReq", new { code = "dy-minor" })["code"]);
            Sdk.Player("{\"code\":\"dy-unnamed\"}", 0);
            Assert.Equal((int)EErrorCode.TokenNeedRealName, (int)page.Request("CheckDouyuTokenReq", new { code = "dy-unnamed" })["code"]);

            var codeLogin = page.Request("LoginCodeReq", new { code = "dy-raw-code" });
            Assert.Equal(0, (int)codeLogin["code"]);
            Assert.Equal(Sdk.Server.Accounts["dy-raw-code"].Token, (string)codeLogin["token"]);
        }

        [Fact]
        public void DouyuPayIsSignedWithTheOrdersSignOrFails()
        {
            Sdk.Start(Sdk.Config("SDKDouyu", "SDKDouyu.SDKDouyu"));
            Sdk.Login("dy-payer");
            using (var game = new GameClient())
            {
                var url = Pay(game, out var order);
                Assert.StartsWith("https://launch.example/pages/douyu_channel.html?type=pay&", url);
                var args = url.Split('?')[1].Split('&').Skip(1).Select(x => x.Split(new[] { '=' }, 2)).ToDictionary(x => x[0], x => x[1]);
                Assert.Equal(SdkBackend.BackendServer.Md5((string)order["orderID"] + order["money"] + Sdk.U8Key), args["sign"]);
                var plain = string.Join("&", args.Where(x => x.Key != "sdk_sign").OrderBy(x => x.Key).Select(x => x.Key + "=" + HttpUtility.UrlDecode(x.Value))) + "&key=YOUR_DOUYU_SDK_KEY";
                Assert.Equal(MD5Util.MD5(plain).ToUpper(), args["sdk_sign"]);

                Sdk.Server.OrderSign = false;
                try
                {
                    game.Send(new { infoID = 52, type = 1, payInfo = new { money = 650, roleID = "r1", gameOrderID = "cp-unsigned" } });
                    Assert.Equal("签名获取失败", (string)game.Receive(104)["str"]);
                }
                finally
                {
                    Sdk.Server.OrderSign = true;
                }
            }
        }

        [Fact]
        public void YfyLoginAndItsTokenCheckRealNameCodes()
        {
            Sdk.Start(Sdk.Config("SDKYFY", "SDKYFY.SDKYFY"));
            var page = new Page();
            ChannelBack("token=fuse-1&ts=1");
            var notify = page.Notified("LoginResultNotify");
            Assert.Equal(0, (int)notify["code"]);
            Assert.Equal("{\"fuse_token\":\"fuse-1\"}", (string)notify["extra"]);
            Assert.Equal(Sdk.Server.Accounts["fuse-1"].Token, (string)notify["token"]);

            Assert.Equal(0, (int)page.Request("CheckTokenTELLETROReq", new { data = "{\"fuse_token\":\"fuse-1\"}" })["code"]);
            Sdk.Player("{\"fuse_token\":\"fuse-minor\"}", 3);
            Assert.Equal((int)EErrorCode.Error_IdCard_No_Adult, (int)page.Request("CheckTokenTELLETROReq", new { data = "{\"fuse_token\":\"fuse-minor\"}" })["code"]);
            Sdk.Player("{\"fuse_token\":\"fuse-unnamed\"}", 0);
            Assert.Equal((int)EErrorCode.Error_IdCard_No_Register, (int)page.Request("CheckTokenTELLETROReq", new { data = "{\"fuse_token\":\"fuse-unnamed\"}" })["code"]);
        }

        [Fact]
        public void FeihuoLoginByCallbackOrCode()
        {
            Sdk.Start(Sdk.Config("SDKFeihuo", "SDKFeihuo.SDKFeihuo"));
            var page = new Page();
            ChannelBack("code=fh-code");
            var notify = page.Notified("LoginResultNotify");
            Assert.Equal(0, (int)notify["code"]);
            Assert.Equal(Sdk.Server.Accounts["fh-code"].Token, (string)notify["token"]);
            var resp = page.Request("LoginCodeFeihuoReq", new { code = "fh-raw" });
            Assert.Equal(0, (int)resp["code"]);
            Assert.Equal(Sdk.Server.Accounts["fh-raw"].Token, (string)resp["token"]);
        }

        [Fact]
        public void FeihuoPayIsASignedQrCodeInYuan()
        {
            Sdk.Start(Sdk.Config("SDKFeihuo", "SDKFeihuo.SDKFeihuo"));
            Sdk.Login("fh-payer");
            using (var game = new GameClient())
            {
                var url = Pay(game, out var order);
                var query = url.Substring("https://www.feihuo.com/dyApi/getPayQrcode?".Length);
                var signAt = query.IndexOf("&sign=", StringComparison.Ordinal);
                Assert.StartsWith("ext=" + order["orderID"] + "&game_id=2221&money=6.5&pay_type=1008&server=1&suc_url=&time=", query);
                Assert.EndsWith("&uid=sdk_fh-payer", query.Substring(0, signAt));
                Assert.Equal(MD5Util.MD5(query.Substring(0, signAt) + "&key=YOUR_PAY_SIGN_KEY"), query.Substring(signAt + 6));
            }
        }
    }
}
