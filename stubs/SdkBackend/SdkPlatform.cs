// Stand-in for the SDK platform services (U8 sign-in and orders, GM pre-order, JT SLS token, DMP online clock,
// report collector, track log, OSS bucket). Each answer is computed from the request: signatures are checked
// with the configured keys the way HttpLogic makes them, AES bodies are read and written the way AESUtil does,
// and what was given (devices, accounts, tokens, orders, objects) is kept and answered from. Orders stay unpaid.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SdkBackend
{
    public class Account
    {
        public string Key;
        public string UserID;
        public string Token;
        public string AccessToken;
        /// <summary>The channel's own token given at sign-in (JT), which the JT server knows the player by.</summary>
        public string ChannelToken;
        /// <summary>realNameType (5 adult, 1..4 minor, 0 unregistered), age, antiAddictType, juvenilesLimitLoginTime</summary>
        public JObject Player = new JObject { ["realNameType"] = 5, ["age"] = 30, ["antiAddictType"] = 0, ["juvenilesLimitLoginTime"] = 0 };
    }

    public partial class BackendServer
    {
        private int nextId = 1000;

        /// <summary>Milliseconds the DMP clock answers; the real time when null.</summary>
        public long? CurrentTime;
        public readonly HashSet<string> DebugDevices = new HashSet<string>();
        public readonly ConcurrentDictionary<string, Account> Accounts = new ConcurrentDictionary<string, Account>();
        public readonly ConcurrentDictionary<string, JObject> Orders = new ConcurrentDictionary<string, JObject>();
        public readonly ConcurrentQueue<JObject> Events = new ConcurrentQueue<JObject>();
        public readonly ConcurrentDictionary<string, byte[]> Objects = new ConcurrentDictionary<string, byte[]>();
        private readonly ConcurrentDictionary<string, string> slsCredentials = new ConcurrentDictionary<string, string>();

        public JObject AntiAddictParam = new JObject
        {
            ["realNamePageFlag"] = 1,
            ["playSecondsLimitFlag"] = 1,
            ["reportOnlineSeconds"] = 30,
            ["juvenilesPlaySeconds"] = 5400,
            ["preShowLimitTipSeconds"] = 300
        };

        public long TokenExpireDuration = 2 * 60 * 60 * 1000;

        public JObject AntiAddictTips = new JObject
        {
            ["juvenilesPreAddictTip"] = "距离法定健康时间仅剩5分钟，请注意适时休息。",
            ["juvenilesClockAddictLimitTip"] = "您当前游戏时间已经过长，为了你的健康请妥善安排时间。"
        };

        public long Now => CurrentTime ?? (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalMilliseconds;

        /// <summary>The account a channel login stands for, made on first sight.</summary>
        public Account AccountOf(string extension)
        {
            var key = extension;
            try
            {
                var json = JObject.Parse(extension);
                var accessToken = (string)json["accessToken"];
                var known = Accounts.Values.FirstOrDefault(x => accessToken != null && x.AccessToken == accessToken);
                if (known != null)
                {
                    return known;
                }
                key = new[] { "userid", "username", "fuse_token", "accessToken", "code", "js_code" }
                    .Select(x => (string)json[x]).FirstOrDefault(x => !string.IsNullOrEmpty(x)) ?? extension;
            }
            catch (JsonException)
            {
            }
            return Accounts.GetOrAdd(key, k => new Account { Key = k, UserID = Interlocked.Increment(ref nextId).ToString(), AccessToken = "at-" + Guid.NewGuid().ToString("N") });
        }

        private Response HandleSdk(Received r)
        {
            switch (r.Path)
            {
                case "/sdk/init":
                    return U8(r, "channelId=" + F(r, "channelId") + "deviceID=" + F(r, "deviceID"), () => new JObject
                    {
                        ["evn"] = "test",
                        ["antiAddictParam"] = AntiAddictParam,
                        ["tokenExpireDuration"] = TokenExpireDuration
                    });
                case "/sdk/getAntiAddictTipsText":
                    if (!Signed(r, "channelId=" + F(r, "channelId")))
                    {
                        return Json(new JObject { ["state"] = 1, ["message"] = "sign error" });
                    }
                    return Json(new JObject { ["state"] = 0, ["data"] = new JObject { ["antiAddictTipsTextParam"] = AntiAddictTips } });
                case "/user/windows/reportDevice":
                    return U8(r, "channelID=" + F(r, "channelID") + "channelSortId=" + F(r, "channelSortId") + "deviceID=" + F(r, "deviceID") + "packageName=" + F(r, "packageName"), () => new JObject());
                case "/user/addDevice":
                    return U8(r, "appID=" + F(r, "appID") + "channelID=" + F(r, "channelID") + "deviceDpi=" + F(r, "deviceDpi") + "deviceID=" + F(r, "deviceID")
                        + "deviceOS=" + F(r, "deviceOS") + "deviceType=" + F(r, "deviceType") + "mac=" + F(r, "mac"), () => new JObject());
                case "/sdk/config/queryDebugMode":
                    var identifier = F(r, "debugIdentifier");
                    return U8(r, "appID=" + F(r, "appID") + "channelID=" + F(r, "channelID") + "debugIdentifier=" + WebUtility.UrlEncode(identifier) + "deviceID=" + F(r, "deviceID"),
                        () => new JObject { ["debugMode"] = DebugDevices.Contains(identifier.Split(';')[0]) ? "1" : "0" });
                case "/user/getToken":
                    return GetToken(r);
                case "/pay/v3/getOrderID":
                    return GetOrderID(r);
                case "/pay/order/pre":
                case "/pay/order/accountPreOrder":
                    return Aes(r, GmKey, body => PreOrder(r.Path, body));
                case "/login/other/slsToken":
                    return Aes(r, PayKey, body =>
                    {
                        var ak = "AK" + Guid.NewGuid().ToString("N");
                        var token = "STS" + Guid.NewGuid().ToString("N");
                        slsCredentials[ak] = token;
                        return new JObject { ["code"] = 200, ["data"] = new JObject { ["accessKeyId"] = ak, ["accessKeySecret"] = "SK" + Guid.NewGuid().ToString("N"), ["token"] = token } };
                    });
                case "/server/sdk/online":
                    return Aes(r, InitKey, body => new JObject { ["code"] = 200, ["data"] = new JObject { ["currentTime"] = Now } });
                case "/data_debug":
                    // 数数上报: source=server&appid=..&dryRun=0&data={json}
                    var text = Encoding.UTF8.GetString(r.Body);
                    var at = text.IndexOf("&data=", StringComparison.Ordinal);
                    var evt = JObject.Parse(WebUtility.UrlDecode(text.Substring(at + 6)));
                    evt["appid"] = text.Split('&').First(x => x.StartsWith("appid=")).Substring(6);
                    Events.Enqueue(evt);
                    return Json(new JObject { ["code"] = 0 });
            }
            if (r.Method == "GET" && r.Host.StartsWith("track."))
            {
                return new Response(200, "ok");
            }
            if (r.Method == "PUT" && r.Host.StartsWith("oss-"))
            {
                var auth = r.Headers.TryGetValue("Authorization", out var a) ? a : "";
                var ak = auth.StartsWith("OSS ") ? auth.Substring(4) : "";
                if (!slsCredentials.TryGetValue(ak, out var expected) || !r.Headers.TryGetValue("x-oss-security-token", out var given) || given != expected)
                {
                    return new Response(403, "InvalidAccessKeyId");
                }
                Objects[r.Path.TrimStart('/')] = r.Body;
                return new Response(200, "");
            }
            return null;
        }

        private Response GetToken(Received r)
        {
            var extension = F(r, "extension");
            if (!Signed(r, "appID=" + F(r, "appID") + "channelID=" + F(r, "channelID") + "extension=" + extension))
            {
                return Json(new JObject { ["state"] = 0, ["data"] = "sign error" });
            }
            var account = AccountOf(extension);
            account.Token = Guid.NewGuid().ToString("N");
            try
            {
                account.ChannelToken = (string)JObject.Parse(extension)["token"] ?? account.ChannelToken;
            }
            catch (JsonException)
            {
            }
            var p = account.Player;
            return Json(new JObject
            {
                ["state"] = 1,
                ["data"] = new JObject
                {
                    ["userID"] = account.UserID,
                    ["sdkUserID"] = "sdk_" + account.Key,
                    ["sdkUserName"] = "name_" + account.Key,
                    ["token"] = account.Token,
                    ["extension"] = new JObject { ["accessToken"] = account.AccessToken }.ToString(Formatting.None),
                    ["antiAddictInfo"] = new JObject { ["antiAddictType"] = p["antiAddictType"], ["juvenilesLimitLoginTime"] = p["juvenilesLimitLoginTime"] },
                    ["realNameInfo"] = new JObject { ["realNameType"] = p["realNameType"], ["age"] = p["age"] },
                    ["timestamp"] = Now
                }
            });
        }

        private Response GetOrderID(Received r)
        {
            var plain = "userID=" + F(r, "userID") + "&productID=" + F(r, "productID") + "&money=" + F(r, "money") + "&roleID=" + F(r, "roleID")
                + "&roleLevel=" + F(r, "roleLevel") + "&serverID=" + F(r, "serverID") + "&appID=" + F(r, "appID") + "&channelID=" + F(r, "channelID") + U8Key;
            if (Md5(WebUtility.UrlEncode(plain).Replace("(", "%28").Replace(")", "%29")) != F(r, "sign"))
            {
                return Json(new JObject { ["state"] = 0, ["message"] = "sign error" });
            }
            if (!Accounts.Values.Any(x => x.UserID == F(r, "userID")) || !int.TryParse(F(r, "money"), out var money) || money <= 0)
            {
                return Json(new JObject { ["state"] = 0, ["message"] = "订单参数错误" });
            }
            var orderID = "U8" + Interlocked.Increment(ref nextId);
            var order = new JObject(r.Form.Select(x => new JProperty(x.Key, x.Value))) { ["orderID"] = orderID, ["paid"] = false };
            Orders[orderID] = order;
            var extension = new JObject
            {
                ["channelOrderId"] = "CH" + orderID,
                ["qrcode"] = "weixin://wxpay/" + orderID,
                ["url"] = "https://pay.u8.example/h5?orderID=" + orderID + "&money=" + money,
                ["payCallbackUrl"] = F(r, "notifyUrl")
            };
            if (OrderSign)
            {
                extension["sign"] = Md5(orderID + money + U8Key);
            }
            return Json(new JObject { ["state"] = 1, ["data"] = new JObject { ["orderID"] = orderID, ["extension"] = extension } });
        }

        private JObject PreOrder(string path, JObject body)
        {
            var known = path.EndsWith("accountPreOrder") ? Accounts.Values.Any(x => x.UserID == (string)body["sdkAccountId"]) : !string.IsNullOrEmpty((string)body["roleId"]);
            if (!known || !int.TryParse((string)body["money"], out var money) || money <= 0)
            {
                return new JObject { ["code"] = 400, ["msg"] = "参数错误" };
            }
            var orderId = "GM" + Interlocked.Increment(ref nextId);
            body["paid"] = false;
            Orders[orderId] = body;
            return new JObject { ["code"] = 200, ["msg"] = "ok", ["data"] = new JObject { ["orderId"] = orderId } };
        }

        private Response U8(Received r, string plain, Func<JObject> data)
        {
            if (!Signed(r, plain))
            {
                return Json(new JObject { ["state"] = 0, ["data"] = "sign error" });
            }
            return Json(new JObject { ["state"] = 1, ["data"] = data() });
        }

        private bool Signed(Received r, string plain)
        {
            return r.Accepted = Md5(plain + U8Key) == F(r, "sign");
        }

        private static string F(Received r, string key)
        {
            return r.Form.TryGetValue(key, out var value) ? value ?? "" : "";
        }

        public static string Md5(string text)
        {
            using (var md5 = MD5.Create())
            {
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(text)).Select(b => b.ToString("x2")));
            }
        }

        private static Response Json(JToken json)
        {
            return new Response(200, json.ToString(Formatting.None));
        }

        /// <summary>AES-128-ECB, PKCS7, the key padded to 16 with spaces: the body is read and the answer written with it.</summary>
        private Response Aes(Received r, string key, Func<JObject, JObject> answer)
        {
            var body = JObject.Parse(Encoding.UTF8.GetString(Crypt(r.Body, key, false)));
            r.Json = body.ToString(Formatting.None);
            r.Accepted = true;
            return new Response(200, Crypt(Encoding.UTF8.GetBytes(answer(body).ToString(Formatting.None)), key, true));
        }

        public static byte[] Crypt(byte[] data, string key, bool encrypt)
        {
            using (var aes = System.Security.Cryptography.Aes.Create())
            {
                aes.Mode = CipherMode.ECB;
                aes.Padding = PaddingMode.PKCS7;
                aes.Key = Encoding.ASCII.GetBytes(key.PadRight(16)).Take(16).ToArray();
                var transform = encrypt ? aes.CreateEncryptor() : aes.CreateDecryptor();
                return transform.TransformFinalBlock(data, 0, data.Length);
            }
        }
    }
}
