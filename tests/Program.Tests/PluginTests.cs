using Newtonsoft.Json.Linq;
using SDKBase;
using Xunit;

namespace Program.Tests
{
    public class PluginTests
    {
        [Theory]
        [InlineData("SDK4399", "CheckToken4399Req", "")]
        [InlineData("SDKSWJoy", "CheckTokenSWJoyReq", "https://gamesite.swjoy.com/oauth2/3587/?redirectUri=")]
        [InlineData("SDKDouyu", "CheckDouyuTokenReq", "")]
        [InlineData("LORRAREN", "CheckTokenReq", "")]
        [InlineData("SDKYFY", "CheckTokenTELLETROReq", "")]
        [InlineData("SDKFeihuo", "SDKFeihuoInit", "https://oauth2.feihuo.com/qmjl_authorize.php")]
        public void PluginStartsFromTheConfigAndAnswersThroughTheBridge(string name, string ownRequest, string loginUrl)
        {
            Assert.Equal("", Sdk.Start(Sdk.Config(name, name + "." + name)));
            Assert.Equal(name + "." + name, EVLELIX.Instance().sdk.GetType().FullName);
            var page = new Page();
            Assert.Equal(loginUrl, (string)page.Request("ShowLoginReq", new { args = "{}" })["url"]);
            Assert.NotNull(page.Request(ownRequest)["code"]);
        }

        [Fact]
        public void SwJoyPayPageComesFromLoginCodeReq()
        {
            Sdk.Start(Sdk.Config("SDKSWJoy", "SDKSWJoy.SDKSWJoy"));
            new Page().Request("LoginCodeSWJoyReq", new { shunwangPay = "https://pay.swjoy.example/pay.html" });
            Assert.Equal("https://pay.swjoy.example/pay.html", ((SDKSWJoy.SDKSWJoy)EVLELIX.Instance().sdk).payUrl);
        }

        [Fact]
        public void MultiChannelInitSwitchesThePluginByTheSortId()
        {
            var config = Sdk.Config("SDKSWJoy", "SDKSWJoy.SDKSWJoy");
            config["isMulti"] = "SDKSWJoy;SDKFeihuo";
            Sdk.Start(config);
            var args = new JObject { ["channelId"] = 3112, ["packageName"] = "com.feihuo.pc", ["channelSortId"] = "1_0_111" };
            var resp = new Page().Request("SDKInitReq", new { args = args.ToString() });
            Assert.Equal("SDKFeihuo", (string)resp["sdkName"]);
            Assert.IsType<SDKFeihuo.SDKFeihuo>(EVLELIX.Instance().sdk);
            Assert.Equal("1_0_111", EVLELIX.Instance().GetChannelSortID());
            Assert.Equal(3112, EVLELIX.Instance().GetChannelID());

            args["channelSortId"] = "1_0_999";
            Assert.Equal("", (string)new Page().Request("SDKInitReq", new { args = args.ToString() })["sdkName"]);
            Assert.Null(EVLELIX.Instance().sdk);
        }
    }
}
