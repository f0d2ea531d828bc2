using System;
using System.Threading.Tasks;
using CefSharp;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Star.LauncherCore
{
    /// <summary>
    /// H5 与 C# 的消息桥：H5 用 CefSharp.PostMessage 发送 {name, seq, data}，
    /// 请求按类名执行后以相同 seq 应答，其余消息交给 MessageDispatcher；应答与通知通过页面中的 LauncherBridge.onMessage 送达
    /// </summary>
    public class CEFMessageBridge : IDisposable
    {
        private const string InitScript =
            "(function(){if(window.LauncherBridge)return;var seq=0,pending={};window.LauncherBridge={listeners:{}," +
            "request:function(name,data){return new Promise(function(resolve){var s=++seq;pending[s]=resolve;" +
            "CefSharp.PostMessage(JSON.stringify({name:name,seq:s,data:data}));});}," +
            "send:function(name,data){CefSharp.PostMessage(JSON.stringify({name:name,seq:0,data:data}));}," +
            "on:function(name,cb){(this.listeners[name]=this.listeners[name]||[]).push(cb);}," +
            "onMessage:function(msg){if(msg.seq&&pending[msg.seq]){pending[msg.seq](msg.data);delete pending[msg.seq];return;}" +
            "(this.listeners[msg.name]||[]).forEach(function(cb){cb(msg.data);});}};})();";

        private static readonly JsonSerializerSettings s_readSettings = new JsonSerializerSettings { DateParseHandling = DateParseHandling.None };
        private static readonly JsonSerializerSettings s_writeSettings = new JsonSerializerSettings { StringEscapeHandling = StringEscapeHandling.EscapeNonAscii };

        private IWebBrowser m_browser;

        public CEFMessageBridge(IWebBrowser browser)
        {
            m_browser = browser;
        }

        public string GetInitScript()
        {
            return InitScript;
        }

        public async Task HandMessage(string message)
        {
            JObject msg;
            try
            {
                msg = JsonConvert.DeserializeObject<JObject>(message, s_readSettings);
            }
            catch (Exception e)
            {
                Logger.Exception(e, "HandMessage " + message);
                return;
            }
            var name = (string)msg["name"];
            var seq = (uint?)msg["seq"] ?? 0;
            var data = msg["data"];
            var reqType = APIService.GetReqType(name);
            if (reqType == null)
            {
                var text = data == null || data.Type == JTokenType.Null ? "" : data.Type == JTokenType.String ? (string)data : data.ToString(Formatting.None);
                MessageDispatcher.Instance().SendMessage(name, text);
                return;
            }

            BaseResp resp;
            try
            {
                var req = data != null && data.Type == JTokenType.Object ? (BaseReq)data.ToObject(reqType) : (BaseReq)Activator.CreateInstance(reqType, true);
                resp = await req.Exec();
            }
            catch (ErrorCodeException e)
            {
                resp = new BaseResp { code = e.code };
            }
            catch (Exception e)
            {
                Logger.Exception(e, "HandMessage " + name);
                resp = new BaseResp { code = EErrorCode.UndefinedError };
            }
            Send(name, seq, resp);
        }

        internal void Send(string name, uint seq, object data)
        {
            var browser = m_browser;
            if (browser == null)
            {
                return;
            }
            try
            {
                var json = JsonConvert.SerializeObject(new { name, seq, data }, s_writeSettings);
                browser.GetBrowser().MainFrame.ExecuteJavaScriptAsync("LauncherBridge.onMessage(" + json + ");");
            }
            catch (Exception e)
            {
                Logger.Exception(e, "CEFMessageBridge " + name);
            }
        }

        public void Dispose()
        {
            m_browser = null;
        }
    }
}
