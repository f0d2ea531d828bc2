using GameLibLitJson;
using Star.LauncherCore;
using RestSharp;
using SDKBase;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using static SDKBase.SDKMsgConfig;


namespace SDK4399
{
    public class SDK4399 : EVLELIXDownLoadBase
    {
        public override void Init()
        {
            base.Init();
            MessageDispatcher.Instance().RegisterMessageHandler("LoginSuccess", LoginSuccess);
        }
        Random _random = new Random();
        private void LoginSuccess(string obj)
        {
            try
            {
                
                curToken = "";
                string[] args = obj.Split('&');
                loginJson.Clear();
                for (int i = 0; i < args.Length; ++i)
                {
                    var kv = args[i].Split(new[] { '=' }, 2);
                    if (kv.Length == 2)
                    {
                        loginJson[kv[0]] = kv[1];
                    }
                }

                Task.Run(async () =>
                {
                    LoginResultNotify resultNotify = await DownloadHelp.SDKGetToken(loginJson.ToJson());
                    await APIService.Notify(resultNotify);
                    MessageDispatcher.Instance().SendMessage("CloseLoginWin", "");
                    EVLELIX.Instance().StartCheckAdult(loginJson.ToJson());
                }).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                LogError("LoginSuccess fail:" + e.Message);
            }
        }

        System.Timers.Timer timer = new System.Timers.Timer(); //计数器实例


        public override async Task<string> Pay(PayInfo info)
        {
            JsonData reportData = await ReportLogic.GetPublicArgs();
            reportData["charging_money"] = info.money / 100f;
            reportData["charging_money_type"] = "CNY";
            reportData["game_order_id"] = info.gameOrderID;
            reportData["channel_order_id"] = "unknow";
            reportData["pay_order_id"] = "unknow";
            reportData["product_id"] = info.productID;
            HttpUtil.ReportThink("", ReportLogic.GetReportData("sdk_initiated_checkout", reportData, false));

            OrderData orderData = await HttpLogic.GetOrderID(info);
            if(orderData!=null && orderData.isSuccess)
            {
                int u = 88022;
                string userID = MyUser.Instance().GetLoginData()?.sdkUserName ?? "";
                double money = info.money / 100d;//单位 元
                int server = 1;
                string role = info.roleName;

                string is_wpay = "2";

                string isLock = "1";

                string param = $"pay_union={u}&username={userID}&pay_money={money}&server={server}&role={role}" +
                     $"&is_wpay={is_wpay}&isLock={isLock}&mark={orderData?.orderID}" +
                     $"&random_num={_random.Next(1, 100000)}";

                return $"https://cz.4399.com/wpay.html?{param}";
            }
            return "";
        }

        string heartBeatUrl = " http://apps.4399.com/online/heartbeat";
        int gid = 800374;
        JsonData loginJson = new JsonData();
        public override void StartCheckAdult(string msg)
        {
            loginJson = JsonMapper.ToObject(msg);

            if (timer != null)
            {
                timer.Close();
                timer = null;
            }

            if (timer == null)
                timer = new System.Timers.Timer();
            timer.Elapsed += (object sender, ElapsedEventArgs args) =>
            {
                CheckAdult();
            };

            timer.Interval = 1000;   //间隔执行，时间单位为毫秒
            timer.AutoReset = true;
            timer.Start();
        }

        string curToken = "";
        private async void CheckAdult()
        {
            timer.Interval = 75000;
            if (loginJson != null)
            {
                string username = "";
                if (loginJson.ContainsKey("username"))
                {
                    username = loginJson["username"].ToString();
                }

                int isAdult = 3;
                if (loginJson.ContainsKey("cm"))
                {
                    switch (loginJson["cm"].ToString())
                    {
                        case "0":
                            isAdult = 2;
                            break;
                        case "1":
                            isAdult = 1;
                            break;
                        case "2":
                            isAdult = 3;
                            break;
                        default:
                            isAdult = 3;
                            break;
                    }
                }

                IRestResponse result = await HttpUtil.GetAsync(string.Format("{0}?ptid={1}&gid={2}&uid={3}&is_adult={4}&token={5}", 
                    heartBeatUrl, 1, gid, username, isAdult, curToken));
                if (result != null && string.IsNullOrEmpty(result.ErrorMessage))
                {
                    try
                    {
                        G4399AdultJson json = JsonMapper.ToObject<G4399AdultJson>(result.Content);
                        curToken = json.result.token;
                        if (json.result.interval!=0)
                        {
                            timer.Interval = json.result.interval * 1000;
                        }
                        if (json.code == 100)
                        {
                            timer.Stop();
                        }
                        else if (json.code == 203)
                        {
                            if (json.result.pop_config != null && json.result.pop_config.Length != 0
                                && json.result.pop_config[0].tips != null && json.result.pop_config[0].tips.Length != 0)
                            {
                                string errorStr = string.Join("\n", json.result.pop_config[0].tips);
                                Log(errorStr, false);
                                CommonUtil.SendError(errorStr, 203, E_ErrorType.eErrorType_Popup, true, 10);
                            }
                        }
                        else if (json.code == 402)
                        {
                            curToken = "";
                        }
                    }
                    catch (Exception e)
                    {
                        LogError(e.Message);
                    }
                }
            }
        }

        public override IEnumerable<Type> GetExtraAckMsg()
        {
            return typeof(SDK4399).Assembly.GetTypes().Where(x => typeof(BaseReq).IsAssignableFrom(x)).ToList();
        }

        public override void Destroy()
        {
            base.Destroy();
            MessageDispatcher.Instance().UnRegisterMessageHandler("LoginSuccess", LoginSuccess);
            if (timer != null)
            {
                timer.Close();
            }
        }
    }
}
