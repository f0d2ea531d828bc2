// Stand-in for the channels' sign-in and anti-addiction services the plug-ins call: the 4399 anti-addiction
// heartbeat, the Douyu conversion report and the JT account server of LORRAREN (AES bodies with the pay key,
// the player named by the Authorization header). Answers are computed from the request and the player.
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Text;
using System.Threading;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SdkBackend
{
    public partial class BackendServer
    {
        public const string DouyuKey = "YOUR_DOUYU_SDK_KEY";

        /// <summary>4399 heartbeats a minor may send before the play limit (code 203).</summary>
        public int HeartbeatsBeforeLimit = int.MaxValue;
        /// <summary>4399 heartbeat state by uid: the token last issued and the beats counted.</summary>
        public readonly ConcurrentDictionary<string, JObject> Heartbeats = new ConcurrentDictionary<string, JObject>();
        /// <summary>Whether U8 orders carry the channel's pay sign in their extension.</summary>
        public bool OrderSign = true;
        public readonly ConcurrentQueue<JObject> Conversions = new ConcurrentQueue<JObject>();

        private Response HandleChannels(Received r)
        {
            if (r.Host == "apps.4399.com" && r.Path == "/online/heartbeat")
            {
                return Heartbeat(HttpUtility.ParseQueryString(r.Query.TrimStart('?')));
            }
            if (r.Host == "mgame.douyu.com")
            {
                var report = JObject.Parse(Encoding.UTF8.GetString(r.Body));
                var plain = string.Join("&", report.Properties().Where(x => x.Name != "sdk_sign").OrderBy(x => x.Name, StringComparer.Ordinal).Select(x => x.Name + "=" + x.Value)) + "&key=" + DouyuKey;
                r.Accepted = Md5(plain).ToUpper() == (string)report["sdk_sign"];
                if (r.Accepted)
                {
                    Conversions.Enqueue(report);
                }
                return Json(new JObject { ["error"] = r.Accepted ? 0 : 1 });
            }
            if (!r.Host.EndsWith(".gamepub.example"))
            {
                return null;
            }
            r.Headers.TryGetValue("Authorization", out var token);
            var account = Accounts.Values.FirstOrDefault(x => x.ChannelToken != null && x.ChannelToken == token);
            var realNameType = account == null ? 5 : (int)account.Player["realNameType"];
            switch (r.Path)
            {
                case "/login/user/init":
                    return Aes(r, PayKey, body => new JObject { ["code"] = 200, ["data"] = new JObject { ["realNameConfig"] = new JObject { ["reportingInterval"] = "1" } } });
                case "/login/user/getTips":
                    return Aes(r, PayKey, body => new JObject
                    {
                        ["code"] = 200,
                        ["data"] = new JObject
                        {
                            ["underAgeNonGameHours"] = "<header>温馨提示</header><p>当前为未成年人不可游戏时段</p>",
                            ["chargeLimitTipsUnder12Age"] = "<p>未满12周岁不能充值</p>"
                        }
                    });
                case "/login/device/windows/report":
                    return Aes(r, PayKey, body => new JObject { ["code"] = 200 });
                case "/login/realName/query":
                    // 未实名的账号查不到实名信息
                    return Aes(r, PayKey, body => realNameType == 0 || account == null
                        ? new JObject { ["code"] = 4001, ["msg"] = "未实名" }
                        : new JObject { ["code"] = 200, ["data"] = new JObject { ["adult"] = realNameType == 5, ["parentSetAdult"] = true } });
                case "/login/antiAddict/report":
                    return Aes(r, PayKey, body => new JObject
                    {
                        ["code"] = 200,
                        ["data"] = realNameType == 5
                            ? new JObject { ["antiAddictState"] = "NORMAL", ["antiAddictSource"] = "0" }
                            : new JObject { ["antiAddictState"] = "UN_NORMAL", ["antiAddictSource"] = "2" }
                    });
                case "/charge/pay/payInit":
                    return Aes(r, PayKey, body =>
                    {
                        var order = body["preOrderParam"];
                        if (account == null || !Orders.ContainsKey((string)order["cpOrderId"]))
                        {
                            return new JObject { ["code"] = 4000, ["msg"] = "订单不存在" };
                        }
                        if (realNameType != 5)
                        {
                            return new JObject { ["code"] = 4406, ["msg"] = "未成年限制充值", ["data"] = new JObject { ["antiAddictInfo"] = new JObject { ["antiAddictSource"] = "0" } } };
                        }
                        return new JObject { ["code"] = 200, ["data"] = new JObject { ["h5Url"] = "https://pay.gamepub.example/h5?cpOrderId=" + order["cpOrderId"] + "&money=" + order["money"], ["payType"] = 1 } };
                    });
            }
            return null;
        }

        private Response Heartbeat(System.Collections.Specialized.NameValueCollection query)
        {
            var uid = query["uid"];
            var state = Heartbeats.GetOrAdd(uid, _ => new JObject { ["token"] = "", ["beats"] = 0 });
            lock (state)
            {
                int code;
                var result = new JObject { ["interval"] = 1 };
                if (query["is_adult"] == "1")
                {
                    code = 100;
                }
                else if (query["token"] != "" && query["token"] != (string)state["token"])
                {
                    code = 402;
                }
                else if ((int)state["beats"] >= HeartbeatsBeforeLimit)
                {
                    code = 203;
                    result["pop_config"] = new JArray(new JObject { ["sort"] = 1, ["tips"] = new JArray("您今日游戏时间已用完", "请注意休息") });
                }
                else
                {
                    code = 200;
                }
                state["beats"] = (int)state["beats"] + 1;
                if (code != 402)
                {
                    state["token"] = "hb" + Interlocked.Increment(ref nextId);
                    result["token"] = state["token"];
                }
                return Json(new JObject { ["code"] = code, ["message"] = "", ["result"] = result });
            }
        }
    }
}
