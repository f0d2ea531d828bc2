using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using CefSharp;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SDKBase;
using SdkBackend;
using Star.LauncherCore;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Program.Tests
{
    /// <summary>
    /// Plays the H5 page: keeps what the bridge runs in it and sends requests the way the page does.
    /// </summary>
    public class Page : IWebBrowser, IBrowser, IFrame
    {
        private const string Prefix = "LauncherBridge.onMessage(";
        private readonly List<JObject> messages = new List<JObject>();
        private uint seq;

        public readonly CEFMessageBridge Bridge;

        public Page()
        {
            Bridge = new CEFMessageBridge(this);
            APIService.InitBrige(Bridge);
        }

        public IBrowser GetBrowser() => this;
        public IFrame MainFrame => this;
        public bool IsValid => true;
        public bool IsMain => true;
        public Task<JavascriptResponse> EvaluateScriptAsync(string script) => throw new NotSupportedException();

        public void ExecuteJavaScriptAsync(string code, string scriptUrl = "about:blank", int startLine = 1)
        {
            Assert.StartsWith(Prefix, code);
            var msg = JObject.Parse(code.Substring(Prefix.Length, code.Length - Prefix.Length - 2));
            lock (messages)
            {
                messages.Add(msg);
                Monitor.PulseAll(messages);
            }
        }

        /// <summary>Sends a request and returns the reply's data.</summary>
        public JObject Request(string name, object data = null)
        {
            var s = ++seq;
            Bridge.HandMessage(JsonConvert.SerializeObject(new { name, seq = s, data })).Wait();
            return (JObject)WaitFor(m => (uint)m["seq"] == s)["data"];
        }

        public void Send(string name, object data)
        {
            Bridge.HandMessage(JsonConvert.SerializeObject(new { name, seq = 0, data })).Wait();
        }

        /// <summary>Waits for a notify pushed to the page under its class name.</summary>
        public JObject Notified(string name, int timeoutMs = 20000)
        {
            return (JObject)WaitFor(m => (string)m["name"] == name && (uint)m["seq"] == 0, timeoutMs)["data"];
        }

        public JObject WaitFor(Func<JObject, bool> match, int timeoutMs = 20000)
        {
            var end = DateTime.Now.AddMilliseconds(timeoutMs);
            lock (messages)
            {
                while (true)
                {
                    var found = messages.FirstOrDefault(match);
                    if (found != null)
                    {
                        messages.Remove(found);
                        return found;
                    }
                    var left = end - DateTime.Now;
                    Assert.True(left > TimeSpan.Zero, "the page got no such message");
                    Monitor.Wait(messages, left);
                }
            }
        }
    }

    /// <summary>
    /// Plays the game client on the SDK's local TCP link.
    /// </summary>
    public class GameClient : IDisposable
    {
        private readonly TcpClient client = new TcpClient();
        private readonly List<JObject> received = new List<JObject>();
        private string pending = "";

        public GameClient()
        {
            client.Connect("127.0.0.1", 32111 + MyTcpServer.Instance().offsetPort);
            Thread.Sleep(200);
        }

        public void Send(object msg)
        {
            var bytes = Encoding.UTF8.GetBytes((msg as string ?? JsonConvert.SerializeObject(msg)) + "|");
            client.GetStream().Write(bytes, 0, bytes.Length);
        }

        public JObject Receive(int type, int timeoutMs = 20000, Func<JObject, bool> match = null)
        {
            var end = DateTime.Now.AddMilliseconds(timeoutMs);
            var buffer = new byte[10240];
            while (true)
            {
                var found = received.FirstOrDefault(m => (int)m["type"] == type && (match == null || match(JObject.Parse((string)m["str"]))));
                if (found != null)
                {
                    received.Remove(found);
                    return found;
                }
                var left = (int)(end - DateTime.Now).TotalMilliseconds;
                Assert.True(left > 0, "the game got no message of type " + type);
                client.ReceiveTimeout = left;
                var n = client.GetStream().Read(buffer, 0, buffer.Length);
                pending += Encoding.UTF8.GetString(buffer, 0, n);
                var parts = pending.Split('|');
                pending = parts[parts.Length - 1];
                received.AddRange(parts.Take(parts.Length - 1).Select(JObject.Parse));
            }
        }

        public void ReceiveNone(int type, int waitMs)
        {
            JObject got = null;
            try
            {
                got = Receive(type, waitMs);
            }
            catch (Exception e) when (e is IOException || e is Xunit.Sdk.XunitException)
            {
            }
            Assert.Null(got);
        }

        public void Dispose()
        {
            client.Close();
        }
    }

    /// <summary>
    /// Starts the SDK the way the launcher does: config/config.json in the working folder, then EVLELIX.Init.
    /// </summary>
    public static class Sdk
    {
        public const string U8Key = "U8KEY";
        public const string GmKey = "GMKEY0123456789";
        public const string PayKey = "PAYKEY012345678";
        public const string TrackUrl = "https://track.example/log?app=launcher";

        private static readonly Lazy<BackendServer> server = new Lazy<BackendServer>(() =>
        {
            var s = new BackendServer { U8Key = U8Key, GmKey = GmKey, PayKey = PayKey };
            BackendServer.Redirect(
                "https://u8.sdkplatform.example", "https://sdkdev.sdkplatform.example", "https://u8-gray.sdkplatform.example",
                "https://u8test.sdkplatform.example", "https://mptest.sdkplatform.example", "https://mp.sdkplatform.example",
                "https://mppre.sdkplatform.example", "https://sdktest.sdkplatform.example", "https://sdkapi.sdkplatform.example",
                "https://sdkapi-gray.sdkplatform.example", "https://hwsdkapi.sdkplatform.example",
                "https://dmptest.gamesdk.example", "https://dmp.gamesdk.example", "https://reports.example",
                OSSManager.endpoint, TrackUrl, "http://apps.4399.com", "https://mgame.douyu.com",
                "http://sdktest.gamepub.example", "https://sdkapi.gamepub.example", "https://sdkapi-gray.gamepub.example",
                "https://hwsdkapi.gamepub.example", "https://dmptest.gamepub.example", "https://dmp.gamepub.example",
                ApplicationConfig.config.cdn, "https://cdn-down.launcher.example", ApplicationConfig.config.middlePlatformUrl);
            s.CdnRoot = Path.Combine(Path.GetTempPath(), "launcher-tests", "cdn");
            // the stand-in's user ids start again each run: the saved player data of an earlier run goes
            var prefs = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, SDKDownLoad.DownLoadPlayerPrefFile.fileName);
            if (File.Exists(prefs))
            {
                File.Delete(prefs);
            }
            return s;
        });

        public static BackendServer Server => server.Value;

        public static JObject Config(string dllName = "SDKDownLoad", string className = "Star.LauncherCore.EVLELIXDownLoadBase", int region = 0)
        {
            return new JObject
            {
                ["region"] = region,
                ["className"] = className,
                ["dllName"] = dllName,
                ["channelId"] = 3152,
                ["packageName"] = "com.launcher.pc",
                ["channel_sort_id"] = "1_0_110",
                ["gameId"] = 10001,
                ["gmAppid"] = "gm10001",
                ["gmKey"] = GmKey,
                ["payKey"] = PayKey,
                ["key"] = U8Key,
                ["appid"] = "thinking-app",
                ["webTrackBaseUrl"] = TrackUrl
            };
        }

        /// <summary>Writes the config into a fresh working folder, ends the previous channel SDK and starts EVLELIX.</summary>
        public static string Start(JObject config, string rawConfig = null)
        {
            var unused = Server;
            var dir = NewFolder();
            Directory.CreateDirectory(Path.Combine(dir, "config"));
            File.WriteAllText(Path.Combine(dir, "config", "config.json"), rawConfig ?? config.ToString());
            Environment.CurrentDirectory = dir;
            SynchronizationContext.SetSynchronizationContext(null);
            EVLELIX.Instance().sdk?.Destroy();
            MyUser.Instance().SetLoginData(null);
            return EVLELIX.Instance().Init();
        }

        public static string NewFolder()
        {
            var dir = Path.Combine(Path.GetTempPath(), "launcher-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>The requests the stand-in got after the mark (a count of Requests) on that path.</summary>
        public static IEnumerable<Received> SeenSince(int mark, string path)
        {
            return Server.Requests.Skip(mark).Where(x => x.Path == path);
        }

        /// <summary>Makes the channel login's player an adult (5), a minor (1..4) or unregistered (0) on the back end.</summary>
        public static void Player(string channelLogin, int realNameType, long juvenilesLimitLoginTime = 0)
        {
            Server.AccountOf(channelLogin).Player = new JObject
            {
                ["realNameType"] = realNameType,
                ["age"] = realNameType == 5 ? 30 : 12,
                ["antiAddictType"] = realNameType == 5 ? 0 : 1,
                ["juvenilesLimitLoginTime"] = juvenilesLimitLoginTime
            };
        }

        /// <summary>Logs in through the SDK's token call with a channel login of the account.</summary>
        public static LoginResultNotify Login(string account, int realNameType = 5, long juvenilesLimitLoginTime = 0)
        {
            Player("{\"code\":\"" + account + "\"}", realNameType, juvenilesLimitLoginTime);
            return DownloadHelp.SDKGetToken("{\"code\":\"" + account + "\"}").Result;
        }

        /// <summary>Waits until the condition holds, for work the SDK does on pool threads.</summary>
        public static void Until(Func<bool> condition, int timeoutMs = 20000)
        {
            var end = DateTime.Now.AddMilliseconds(timeoutMs);
            while (!condition())
            {
                Assert.True(DateTime.Now < end, "the condition never held");
                Thread.Sleep(50);
            }
        }
    }
}
