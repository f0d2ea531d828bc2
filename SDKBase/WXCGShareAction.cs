/*
 * Passes the game's share text unchanged to EVLELIX.SendWXShare. No reply is sent to the game.
 */
using GameLibLitJson;

namespace SDKBase
{
    class WXCGShareAction : IMessageActionBase
    {
        private string msg = "";
        private int infoId;
        public WXCGShareAction(string msg, int infoId)
        {
            this.msg = msg;
            this.infoId = infoId;
        }

        public void Start()
        {
            Singleton<EVLELIX>.Instance().SendWXShare(msg);
        }
    }
}
