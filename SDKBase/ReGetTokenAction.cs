/*
 * Requests a fresh token on a thread-pool task and returns it to the game as a ReGetTokenReturn
 * message. A null or unsuccessful result shows a closing error and logs the user out without
 * replying; the error text depends on whether the login was a scan login. curTime counts successes
 * on this action instance and is reset after a failure or after passing maxReGetTime.
 */
using System;
using System.Threading.Tasks;
using GameLibLitJson;
using SDKBase;
using SDKBase.DirtyWord;

namespace SDKBase
{
    public class ReGetTokenAction : IMessageActionBase
    {
        private int infoID = 0;
        private int maxReGetTime = 3;
        private int curTime = 0;
        public ReGetTokenAction(int infoId)
        {
            infoID = infoId;
        }
        public void Start()
        {
            var realNameTask = Task.Run(async () =>
            {
                var loginData = (LoginData)await HttpLogic.GetToken("");
                // 请求本身失败时 GetToken 返回 null，按获取失败处理，游戏才不会一直等
                if (loginData == null || !loginData.isSuccess)
                {
                    string errorMsg = "登录异常，请退出游戏重新开始游戏。";
                    if (HttpLogic.isScanLogin)
                    {
                        errorMsg = "请重新使用移动端扫码登录";
                    }
                    CommonUtil.SendError(errorMsg, 1, SDKMsgConfig.E_ErrorType.AddictionError, isClose: true);
                    Singleton<EVLELIX>.Instance().Logout();
                    curTime = 0;
                }
                else
                {
                    curTime++;
                    // With maxReGetTime at 3, the fourth success on the same instance sends the
                    // closing error and resets the count. The token is still sent to the game
                    // afterwards.
                    if (curTime > maxReGetTime)
                    {
                        CommonUtil.SendError("多次获取身份校验异常，请退出游戏重新开始游戏。", 1, SDKMsgConfig.E_ErrorType.AddictionError, isClose: true);
                        curTime = 0;
                    }
                    SDKMsgConfig.MessageInfo showInfo = new SDKMsgConfig.MessageInfo();
                    showInfo.type = SDKMsgConfig.E_MessageType.ReGetTokenReturn;
                    showInfo.str = loginData.token;
                    showInfo.infoID = infoID;
                    string jsonData = JsonMapper.ToJson(showInfo);
                    Singleton<EVLELIX>.Instance().SendMessageToGame(jsonData);
                }
            });
        }
    }
}
