using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using SDKBase;
using Star.LauncherCore;
using Xunit;

namespace Program.Tests
{
    public class BridgeTests
    {
        [Fact]
        public void SdkInitAnswersWithTheConfiguredChannelAndPort()
        {
            Assert.Equal("", Sdk.Start(Sdk.Config()));
            var page = new Page();
            var resp = page.Request("SDKInitReq", new { args = "{\"extend_id\":\"ext1\",\"app_version\":\"2.1\",\"app_build\":\"77\",\"PlayerPref\":\"{\\\"TokenLastTime\\\":\\\"123\\\"}\"}" });
            Assert.Equal(0, (int)resp["code"]);
            Assert.Equal("SDKDownLoad", (string)resp["sdkName"]);
            Assert.Equal("3152", (string)resp["channel_id"]);
            var extra = JObject.Parse((string)resp["extra"]);
            Assert.Equal(MyTcpServer.Instance().offsetPort, (int)extra["offsetPort"]);
            Assert.Equal(0, (int)extra["region"]);
            Assert.Equal(Sdk.U8Key, (string)extra["key"]);
            Assert.Equal(10001, (int)extra["gameId"]);
            Assert.Equal("ext1", EVLELIX.Instance().GetExtendId());
            Assert.Equal("2.1", EVLELIX.Instance().GetAppVersion());
            Assert.Equal(123, MyUser.Instance().tokenLastTime);
        }

        [Fact]
        public void ShowLoginAnswersTheChannel()
        {
            Sdk.Start(Sdk.Config());
            var resp = new Page().Request("ShowLoginReq", new { args = "{}" });
            Assert.Equal("3152", (string)resp["channel"]);
            Assert.Equal("", (string)resp["url"]);
            Assert.Equal(MyTcpServer.Instance().offsetPort, (int)JObject.Parse((string)resp["extra"])["offsetPort"]);
        }

        [Fact]
        public void SavedStringComesBackAndIsKeptOnDisk()
        {
            Sdk.Start(Sdk.Config());
            var page = new Page();
            page.Request("SDKSaveStringReq", new { key = "lastServer", value = "s12" });
            Assert.Equal("s12", (string)page.Request("SDKGetSaveStringReq", new { key = "lastServer" })["value"]);
            var file = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "PlayerPref", "saveInfo.txt");
            Assert.Equal("s12", (string)JObject.Parse(File.ReadAllText(file))["lastServer"]);
        }

        [Fact]
        public void LoginSuccessIsDispatchedAndLogoutClearsTheLogin()
        {
            Sdk.Start(Sdk.Config());
            var page = new Page();
            var logins = 0;
            MessageDispatcher.Instance().RegisterMessageHandler("LoginSuccess", _ => logins++);
            page.Request("SDKLoginSuccessReq");
            Assert.Equal(1, logins);

            MyUser.Instance().SetLoginData(new LoginData { userID = "u1" });
            Assert.Equal(0, (int)page.Request("SDKLogoutReq")["code"]);
            Assert.Null(MyUser.Instance().GetLoginData());
        }

        [Fact]
        public void PageMessagesReachTheirHandlersAndNotifiesReachThePage()
        {
            var page = new Page();
            string traced = null;
            MessageDispatcher.Instance().RegisterMessageHandler("TraceError", x => traced = x);
            MessageDispatcher.Instance().RegisterMessageHandler("TraceError", x => throw new System.Exception("a failing handler"));
            MessageDispatcher.Instance().RegisterMessageHandler("TraceError", x => traced += "!");
            page.Send("TraceError", "h5 crashed");
            Assert.Equal("h5 crashed!", traced);

            APIService.Notify(new LoginResultNotify { token = "t1" });
            Assert.Equal("t1", (string)page.Notified("LoginResultNotify")["token"]);
        }

        [Fact]
        public void AnErrorCodeExceptionBecomesTheResponseCode()
        {
            APIService.RequireExtraAckMessage(new[] { typeof(FailingReq) });
            Assert.Equal((int)EErrorCode.GameNotInstalled, (int)new Page().Request("FailingReq")["code"]);
        }

        public class FailingReq : BaseReq<BaseResp>
        {
            protected override System.Threading.Tasks.Task<BaseResp> ExecInner()
            {
                throw new ErrorCodeException(EErrorCode.GameNotInstalled);
            }
        }
    }
}
