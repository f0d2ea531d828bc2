/*
 * Declares a message action whose Start returns immediately and sends no reply to the game.
 */
using GameLibLitJson;
using SDKBase;
using SDKBase.DirtyWord;

namespace SDKBase
{
    public class GetBindInfo : IMessageActionBase
    {
        private string words;
        private int infoId;
        public void Start()
        {
        }
    }
}
