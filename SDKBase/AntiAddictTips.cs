/*
 * Plain data holders for anti-addiction tip text: AntiAddictTips carries a status code and a
 * message, and its data field nests an AntiAddictTipsTextData whose antiAddictTipsTextParam holds
 * the individual tip strings. The juvenile fields hold play-time limit warnings and the tourist
 * fields hold notices about the permitted service hours, as their documented texts show. None of
 * the classes has logic, so every field keeps its default until something assigns it.
 */
namespace SDKBase
{
    public class AntiAddictTips
    {
        //返回的状态码，0：成功，其他失败
        public int state=0;
        /// <summary>
        /// Stays null unless set; check state first to decide whether the call succeeded.
        /// </summary>
        public string message = null;
        public AntiAddictTipsTextData data;
    }
    public class AntiAddictTipsTextData
    {
        public AntiAddictTipsTextParam antiAddictTipsTextParam;
    }

    public class AntiAddictTipsTextParam
    {
        /**
        * 文案： 您当前游戏时间已经过长，为了你的健康请妥善安排时间。
        */
        public string juvenilesClockAddictLimitTip;

        /**
        * 文案： 您当前游戏时间超时，请您下线并妥善安排时间。
        */
        public string juvenilesSecondsAddictLimitTip;

        /**
        * 文案：距离法定健康时间仅剩%d分钟，请注意适时休息。
        */
        public string juvenilesPreAddictTip;

        /**
        * 文案：根据国家新闻出版署相关规定，2021年9月1日起，
        每日 20:00 - 21:00为向未成年玩家提供网络游戏服务时间。
        当前时间无法进行游戏，请合理安排游戏时间。
        */
        public string touristLoginTip;

        /**
        * 文案： 根据国家新闻出版署相关规定，2021年9月1日起，20:00 - 21:00为向未成年玩家提供网络游戏服务时间。当前时间无法进行游戏，请合理安排游戏时间。
        */
        public string touristPreAddictActiveTip;

        /**
        * 文案：根据国家新闻出版署相关规定，2021年9月1日起，20:00 - 21:00为向未成年玩家提供网络游戏服务时间。 当前时间游戏服务将关闭，请合理安排时间。
        */
        public string touristAddictLimitActiveTip;

        /**
        * 文案：根据国家新闻出版署相关规定，2021年9月1日起，20:00 - 21:00为向未成年玩家提供网络游戏服务时间。请注意合理安排时间。
        */
        public string touristPreAddictTip;

        /**
        * 文案：根据国家新闻出版署相关规定，2021年9月1日起，20:00 - 21:00为向未成年玩家提供网络游戏服务时间。当前时间游戏服务将关闭，请合理安排时间。
        */
        public string touristAddictLimitPassiveTip;
    }


}
