/*
 * Builds a customer-service link from the user's ID and name, the given game ID and the visit
 * channel. These are serialized to JSON, Base64-encoded from UTF-8, URL-encoded, and appended
 * directly to url. The caller's url must already end where the parameter value starts, because
 * nothing is inserted between the two.
 */
using System;
using System.Text;
using GameLibLitJson;
using System.Web;

namespace SDKBase
{
    public static class ServiceLogic
    {
        public static string GetServiceUrl(string url, int visitChannel, int id)
        {
            //拼接客服链接
            ServiceInfo sInfo = new ServiceInfo();
            //客服用户信息
            ServiceUserInfo uInfo = new ServiceUserInfo();
            long userID;
            // A missing or non-numeric userID leaves userId at 0, while username still gets the
            // raw string or null.
            long.TryParse(Singleton<MyUser>.Instance().GetLoginData()?.userID, out userID);
            uInfo.userId = userID;

            uInfo.username = Singleton<MyUser>.Instance().GetLoginData()?.userID;
            uInfo.nick_name = Singleton<MyUser>.Instance().GetLoginData()?.sdkUserName;
            uInfo.vipLevel = 0;
            sInfo.userInfo = uInfo;
            //客服游戏信息
            ServiceGameInfo gInfo = new ServiceGameInfo();
            gInfo.id = id;//游戏ID;
            sInfo.gameInfo = gInfo;
            sInfo.visitChannel = visitChannel;
            sInfo.comeFrom = 1; //1-客户端内访问; 
            //Base64编码
            String enStr = System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(JsonMapper.ToJson(sInfo)));
            //url编码
            String urlEnStr = HttpUtility.UrlEncode(enStr, Encoding.UTF8); 
            Singleton<EVLELIX>.Instance().SDKLog("\u5ba2\u670d\u94fe\u63a5\uff1a" + url + urlEnStr);
            return url + urlEnStr;
        }
    }

    //客服信息类，
    public class ServiceInfo
    {
        public ServiceUserInfo userInfo;
        public ServiceGameInfo gameInfo;
        public int visitChannel;
        public int comeFrom;
    }

    public class ServiceGameInfo
    {
        public int id;
    }

    public class ServiceUserInfo
    {
        public long userId;
        public string username;
        public string nick_name;
        public int vipLevel;
    }
}
