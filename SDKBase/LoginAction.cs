/*
 * Runs the platform login through EVLELIX, exchanges the returned code for an SDK token over HTTP,
 * and reports the outcome to the game as a LoginReturn message carrying the constructor's infoId.
 * All of this happens inside the login callback, so Start returns before any reply is sent. A
 * missing code, a failed token request and an exception each fill the same WxCGLoginResult, which
 * is then sent like a success.
 */
using System;
using GameLibLitJson;
using SDKBase;
using SDKBase.DirtyWord;

namespace SDKBase
{
    public class LoginAction : IMessageActionBase
    {
        private int m_info = 0;
        public LoginAction(int info)
        {
            m_info = info;
        }
        public void Start()
        {
            WxCGLoginResult loginResult = new WxCGLoginResult();
            Singleton<EVLELIX>.Instance().Login("Login", async result =>
            { 
                try { 
                    JsonData json = JsonMapper.ToObject(result);
                    if (json.ContainsKey("code"))
                    {
                        // Copies the platform's code value under js_code as well, so the JSON
                        // passed to GetToken carries it under both keys.
                        json["js_code"] = json["code"];
                        var loginData = (LoginData)await HttpLogic.GetToken(json.ToJson());
                        if (!loginData.isSuccess)
                        {
                            loginResult.isSuccess = false;
                            loginResult.errorMsg = loginData.message;
                        }
                        else
                        {
                            loginResult.isSuccess = true;
                            // A null userID or token becomes an empty string, so the serialized
                            // result never holds null for these fields.
                            loginResult.userID = loginData.userID?? "";
                            loginResult.token = loginData.token?? "";
                        }
                    }
                    else
                    {
                        Singleton<EVLELIX>.Instance().SDKError("登录失败：" + result);
                        loginResult.isSuccess = false;
                        loginResult.errorMsg = "渠道信息错误：" + result;
                    }
                }
                catch (Exception ex)
                {
                    Singleton<EVLELIX>.Instance().SDKError("LoginException:" + ex.Message);
                    // 游戏在等登录结果，失败也要回复
                    loginResult.isSuccess = false;
                    loginResult.errorMsg = ex.Message;
                }

                SDKMsgConfig.MessageInfo showInfo = new SDKMsgConfig.MessageInfo();
                showInfo.type = SDKMsgConfig.E_MessageType.LoginReturn;
                showInfo.str = JsonMapper.ToJson(loginResult);
                showInfo.infoID = m_info;
                string jsonData = JsonMapper.ToJson(showInfo);
                Singleton<EVLELIX>.Instance().SendMessageToGame(jsonData);
            });
        }
    }
    /// <summary>
    /// Payload serialized into the LoginReturn message. The string fields default to empty, so a
    /// failure reply still serializes them as empty strings.
    /// </summary>
    public class WxCGLoginResult
    {
        public bool isSuccess;
        public string errorMsg = "";
        public string userID = "";
        public string token = "";
    }
}
