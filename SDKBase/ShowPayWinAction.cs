/*
 * Takes an already parsed PayInfo and asks EVLELIX.Pay for a payment link on a thread-pool task.
 * It always sends a ShowPayUrl reply, even when the link is null or empty. A null pay info makes
 * Start log an error and stop without replying.
 */
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using static SDKBase.SDKMsgConfig;
using GameLibLitJson;

namespace SDKBase
{
    public class ShowPayWinAction : IMessageActionBase
    {
        private PayInfo m_PayInfo;
        private int sendInfoId = 0;
        public ShowPayWinAction(PayInfo payInfo, int InfoID = 0)
        {
            m_PayInfo = payInfo;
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
                string url = await Singleton<EVLELIX>.Instance().Pay(m_PayInfo);
                url = url ?? "";
                url = Regex.Replace(url, @"\\u200B", "");
                SDKMsgConfig.MessageInfo showInfo = new SDKMsgConfig.MessageInfo();
                showInfo.type = SDKMsgConfig.E_MessageType.ShowPayUrl;
                showInfo.str = url;
                showInfo.infoID = sendInfoId;
                string jsonData = JsonMapper.ToJson(showInfo);
                Singleton<EVLELIX>.Instance().SendMessageToGame(jsonData);
            });
        }
    }
}
