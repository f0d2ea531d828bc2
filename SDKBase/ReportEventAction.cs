/*
 * Parses a JSON event description from the game and forwards it to EVLELIX.ReportEvent. Parsing
 * happens in the constructor. On failure mJsonData stays null, the raw text is logged, and Start
 * then does nothing.
 */
using GameLibLitJson;

namespace SDKBase
{
    public class ReportEventAction : IMessageActionBase
    {
        private JsonData mJsonData;
        public int nInfoId;

        public ReportEventAction(string jsonData, int infoId)
        {
            try
            {
                mJsonData = JsonMapper.ToObject(jsonData);
                nInfoId = infoId;
            }
            catch (System.Exception ex)
            {
                Singleton<EVLELIX>.Instance().SDKError("解析异常" + ex.Message + "，检查GameLib 上报数据:" + jsonData);
                return;
            }
        }

        public void Start()
        {
            if (mJsonData == null)
            {
                return;
            }
            var strEvent = "";
            var isSendThink = false;
            var isSendFirstEvent = false;
            JsonData jParam = null;
            if (mJsonData.ContainsKey("eventName"))
            {
                strEvent = mJsonData["eventName"].ToString();
            }
            if (mJsonData.ContainsKey("isSendThink"))
            {
                // The cast throws if isSendThink is present but does not hold a JSON boolean.
                isSendThink = (bool)mJsonData["isSendThink"];
            }
            // eventJson is forwarded only when it is present and its string form is non-empty.
            // Otherwise ReportEvent receives null parameters.
            if (mJsonData.ContainsKey("eventJson") && !string.IsNullOrEmpty(mJsonData["eventJson"].ToString()))
            {
                jParam = mJsonData["eventJson"];
                Singleton<EVLELIX>.Instance().SDKLog("eventJson : " + jParam.ToJson());
            }
            if (mJsonData.ContainsKey("firstCheckId"))
            {
                // Only the presence of a non-empty firstCheckId matters. Its value is not passed
                // on; only the resulting flag is.
                isSendFirstEvent = !string.IsNullOrEmpty(mJsonData["firstCheckId"].ToString());
            }
            Singleton<EVLELIX>.Instance().ReportEvent(strEvent, jParam, isSendThink, isSendFirstEvent);
        }
    }
}
