/*
 * Forwards the game's event text to EVLELIX.SendWXCGGameEvent with an empty callback. The result
 * is not used, and the game gets no reply.
 */
using GameLibLitJson;
using SDKBase;
using SDKBase.DirtyWord;

namespace SDKBase
{
    class WXGameEvent : IMessageActionBase
    {
        private string msg = "";
        private int infoId;
        public WXGameEvent(string msg, int infoId)
        {
            this.msg = msg;
            this.infoId = infoId;
        }

        public void Start()
        {
            Singleton<EVLELIX>.Instance().SendWXCGGameEvent(msg, result =>
            {
            });
        }
    }
}
