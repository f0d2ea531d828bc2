/*
 * Checks a piece of text against the dirty-word manager and sends the result back to the game as a
 * CheckDirtyWordsResult message tagged with the caller's infoId. Null or empty text skips the
 * check, and the reply then carries a default DirtyResult.
 */
using GameLibLitJson;
using SDKBase;
using SDKBase.DirtyWord;

namespace SDKBase
{
    public class CheckDirtyWordsAction : IMessageActionBase
    {
        private string words;
        private int infoId;
        public CheckDirtyWordsAction(string words,int infoId)
        {
            this.words = words;
            this.infoId = infoId;
        }
        public void Start()
        {
            DirtyResult obj = new DirtyResult();
            if (!string.IsNullOrEmpty(words))
            {
                obj = Singleton<DirtyWordManager>.Instance().CheckDirtyWord(words);
            }
            SDKMsgConfig.MessageInfo mesInfo = new SDKMsgConfig.MessageInfo();
            mesInfo.str = JsonMapper.ToJson(obj);
            mesInfo.type = SDKMsgConfig.E_MessageType.CheckDirtyWordsResult;
            mesInfo.infoID = infoId;
            Singleton<EVLELIX>.Instance().SendMessageToGame(JsonMapper.ToJson(mesInfo));
        }
    }
}
