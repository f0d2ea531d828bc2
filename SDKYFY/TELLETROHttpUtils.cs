/*
 * Fetches a payment URL with an HTTP GET and reads it from a JSON body shaped like
 * TELLETROPayResult.
 */
using SDKBase;
using RestSharp;
using System.Net;
using GameLibLitJson;

namespace SDKYFY
{
    public static class TELLETROHttpUtils
    {
        public static string GetPayUrl(string url) 
        {
            var response = HttpUtil.Get(url);
            // A non-OK response is logged and returns "". An OK response whose status field is not
            // 200 returns "" without logging.
            if (response != null && response.StatusCode == HttpStatusCode.OK)
            {
                TELLETROPayResult result = JsonMapper.ToObject<TELLETROPayResult>(response.Content);
                if (result.status == 200) 
                {
                    // This returns null, not "", when the body has no data object.
                    return result.data?.url;
                }
            }
            else
            {
                Singleton<EVLELIX>.Instance().SDKError("GetToken fail:" + response?.ErrorMessage);
            }
            return "";
        }
    }

    /// <summary>
    /// Mirrors the JSON response, where a status of 200 marks success.
    /// </summary>
    public class TELLETROPayResult
    {
        public TELLETROPayUrlData data;
        public int status = 0; 
        public string msg = "";


    }

    public class TELLETROPayUrlData  
    {
        public string url = ""; 
        public int type = 0;
    }
}
