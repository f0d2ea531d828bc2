/*
 * Requests a payment link for a GMPayInfo order through EVLELIX.GMPay on a thread-pool task. A
 * non-empty link is forwarded to the game as a ShowPayUrl message. The JSON is parsed in the
 * constructor; if parsing fails, only a log entry is written and Start later reports the missing
 * pay info as an error. A null or empty link produces no reply.
 */
using System.Threading.Tasks;
using static SDKBase.SDKMsgConfig;
using GameLibLitJson;

namespace SDKBase
{
    public class ShowPNoOrderAction : IMessageActionBase
    {
        private GMPayInfo m_PayInfo;
        private int sendInfoId = 0;
        public ShowPNoOrderAction(string msg, int InfoID = 0)
        {
            try
            {
                Singleton<EVLELIX>.Instance().SDKLog("拉支付 无订单");
                m_PayInfo = JsonMapper.ToObject<GMPayInfo>(msg);
            }
            catch (System.Exception ex)
            {
                Singleton<EVLELIX>.Instance().SDKLog("拉支付失败 参数解析异常:" + ex.Message);
            }
            // sendInfoId stays 0 unless a nonzero InfoID is given, and the reply echoes that
            // value.
            if (InfoID != 0)
            {
                sendInfoId = InfoID;
            }
        }

        public void Start()
        {
            if (m_PayInfo == null)
            {
                Singleton<EVLELIX>.Instance().SDKError("拉起支付失败，支付信息为空");
                return;
            }

            var realNameTask = Task.Run(async () =>
            {
                string url = await Singleton<EVLELIX>.Instance().GMPay(m_PayInfo);

                //补齐发送数据
                if (!string.IsNullOrEmpty(url))
                {
                    SDKMsgConfig.MessageInfo showInfo = new SDKMsgConfig.MessageInfo();
                    showInfo.type = SDKMsgConfig.E_MessageType.ShowPayUrl;
                    showInfo.str = url;
                    showInfo.infoID = sendInfoId;
                    string jsonData = JsonMapper.ToJson(showInfo);
                    Singleton<EVLELIX>.Instance().SendMessageToGame(jsonData);
                }
            });
        }
    }
}
