/*
 * Executing LoginCodeSWJoyReq broadcasts its shunwangPay value as a SetSWPayUrl message, which
 * SDKSWJoy handles by replacing its payUrl.
 */
using System.Threading.Tasks;
using Star.LauncherCore;
using SDKBase;
using GameLibLitJson;

namespace Star.LauncherCore
{
    public class LoginCodeSWJoyReq : BaseReq<BaseResp>
    {
        public string shunwangPay;

        protected override async Task<BaseResp> ExecInner()
        {
            Singleton<MessageDispatcher>.Instance().SendMessage(MessageType_SW.SetSWPayUrl,shunwangPay);
            return new BaseResp();
        }
    }

    public class MessageType_SW
    {
       public const string SetSWPayUrl = "SetSWPayUrl";

    }
}
