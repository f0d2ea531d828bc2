/*
 * Handles JSON requests from the web view by dispatching on the method field. Only getOrderIDSign
 * is handled; any other method does nothing. For it, the code builds a query string of appID,
 * channelID, orderID and packageName, appends the region's sign key, and takes the lowercase MD5.
 * The sign and orderID are sent back wrapped in a WebViewSend message. Any parse or build error is
 * logged.
 */
using System;
using System.Text;
using GameLibLitJson;

namespace SDKBase
{
    public class WebviewReceiveAction: IMessageActionBase
    {
        private string msg = "";

        public WebviewReceiveAction(string msg)
        {
            this.msg = msg;
        }
        public void Start()
        {
            try
            {
                WebViewCommon webJson = JsonMapper.ToObject<WebViewCommon>(msg);
                switch (webJson.method)
                {
                    case "getOrderIDSign":
                        // A negative region uses the debug key; zero and every positive region use
                        // the release key.
                        string signKey = Singleton<EVLELIX>.Instance().GetRegion() < 0 ? HttpLogic.debugKey : HttpLogic.releaseKey;
                        StringBuilder sbSign = new StringBuilder(150);
                        // The key is appended right after the packageName value with no separator.
                        // For example, appID=1&channelID=2&orderID=A&packageName=p followed
                        // directly by the key is the text that gets hashed.
                        sbSign.Append("appID=")
                            .Append(Singleton<MyUser>.Instance().SDKConfig?.gameId)
                            .Append("&")
                            .Append("channelID=")
                            .Append(Singleton<EVLELIX>.Instance().GetChannelID())
                            .Append("&")
                            .Append("orderID=")
                            .Append(webJson.data?.orderID ?? "")
                            .Append("&")
                            .Append("packageName=")
                            .Append(Singleton<EVLELIX>.Instance().GetPackName())
                            .Append(signKey);
                        string sign = MD5Util.MD5(sbSign.ToString()).ToLower();

                        // The logged text has the key's length trimmed off the end, so the key
                        // itself is not written to the log.
                        Singleton<EVLELIX>.Instance().SDKLog($"查询签名原文：{sbSign.ToString(0, sbSign.Length - (signKey?.Length ?? 0))}");
                        Singleton<EVLELIX>.Instance().SDKLog($"sign：{sign}");
                        SDKMsgConfig.MessageInfo mi = new SDKMsgConfig.MessageInfo();
                        mi.type = SDKMsgConfig.E_MessageType.WebViewSend;

                        JsonData data = new JsonData();
                        data["sign"] = sign;
                        data["orderID"] = webJson.data?.orderID;
                        //将sign,orderID返回给js
                        JsonData callbackInfo = new JsonData();
                        callbackInfo["method"] = webJson.method;
                        callbackInfo["data"] = data;

                        mi.str = callbackInfo.ToJson();
                        string fixJson = JsonMapper.ToJson(mi);
                        Singleton<EVLELIX>.Instance().SendMessageToGame(fixJson);
                        break;
                }

            }
            catch (Exception e)
            {
                Singleton<EVLELIX>.Instance().SDKError(e.Message);
            }
        }
    }

    class WebViewCommon
    {
        public WebViewData data;
        public string method = "";
}

    class WebViewData
    {
        public int code;
        public string orderID;
    }
}
