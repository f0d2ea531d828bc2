using Newtonsoft.Json.Linq;
using SDKBase;
using Xunit;

namespace Program.Tests
{
    public class TcpLinkTests
    {
        [Fact]
        public void DirtyWordCheckAnswersWithTheGamesInfoId()
        {
            Assert.Equal("", Sdk.Start(Sdk.Config()));
            using (var game = new GameClient())
            {
                game.Send(new { infoID = 7, type = 3, str = "hello" });
                var reply = game.Receive(103);
                Assert.Equal(7, (int)reply["infoID"]);
                Assert.False((bool)JObject.Parse((string)reply["str"])["result"]);
            }
        }

        [Fact]
        public void WebViewOrderSignIsTheMd5OfTheOrderAndKey()
        {
            Assert.Equal("", Sdk.Start(Sdk.Config()));
            using (var game = new GameClient())
            {
                game.Send(new { infoID = 1, type = 7, str = "{\"method\":\"getOrderIDSign\",\"data\":{\"orderID\":\"order42\"}}" });
                var data = JObject.Parse((string)game.Receive(105)["str"])["data"];
                Assert.Equal("order42", (string)data["orderID"]);
                Assert.Equal(MD5Util.MD5("appID=10001&channelID=3152&orderID=order42&packageName=com.launcher.pc" + Sdk.U8Key), (string)data["sign"]);
            }
        }
    }
}
