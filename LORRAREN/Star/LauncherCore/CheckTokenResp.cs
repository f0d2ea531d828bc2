/*
 * Holds CheckTokenReq's result: the login IDs, the customer-service URL, the anti-addiction state,
 * source and tip, an error message, and a flag that is set once the check finishes.
 */
using Star.LauncherCore;

namespace Star.LauncherCore
{
    public class CheckTokenResp : BaseResp
    {
        public string token;
        public string userID;
        public string sdkUserID;
        public bool fcm;
        public int cardState = 0;
        public string kf_url;
        public string antiAddictState;
        public string antiAddictSource;
        public string antiAddictTip;
        public string errorMsg;
        public bool isCheck = false;
    }
}
