/*
 * Connects a channel login and payment flow to the launcher. Init registers a "LoginSuccess"
 * message handler and Destroy removes it. The handler pulls the token out of a key=value payload
 * and exchanges it in the background through HttpLogic.GetToken. It then reports success or
 * failure, sets whether play is allowed and sends a LoginResultNotify. Pay reports a checkout
 * event, attaches extraSDKInfo, requests an order and returns its URL.
 */
using SDKBase;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Star.LauncherCore;
using GameLibLitJson;

namespace SDKYFY
{
    public class SDKYFY : EVLELIXDownLoadBase
    {
        public override void Init()
        {
            base.Init();
            // Registration happens after base.Init, and Destroy must pass the same LoginSuccess
            // method to remove it.
            Star.LauncherCore.Singleton<MessageDispatcher>.Instance().RegisterMessageHandler("LoginSuccess", LoginSuccess);
        }

        /// <summary>
        /// The payload is split on '&amp;' and then on the first '=', so "a=1&amp;token=ab=c"
        /// yields a fuse_token of "ab=c". Keys other than "token", and items without '=', are
        /// ignored.
        /// </summary>
        private void LoginSuccess(string obj)
        {
            var items = obj.Split('&');
            var callBackData = new JsonData();
            foreach (var item in items)
            {
                var keyPair = item.Split(new[] { '=' }, 2);
                if (keyPair.Length == 2)
                {
                    if (keyPair[0] == "token")
                        callBackData["fuse_token"] = keyPair[1];

                }
            }

            // The exchange runs on a pool thread, and the handler returns without waiting for it.
            Task.Run(async () =>
            {
                LoginResultNotify notify = new LoginResultNotify();
                notify.code = EErrorCode.Error_Login_Fail;
                if (callBackData != null)
                {
                    // The whole JSON object, for example {"fuse_token":"xyz"}, is sent as the
                    // token argument rather than the raw token string.
                    var httpData = await HttpLogic.GetToken(callBackData.ToJson());
                    // Cooling sets a distinct error code but does not return, so the failure
                    // report and the notification below still run for it.
                    if (httpData != null && httpData.isCooling)
                    {
                        notify.code = EErrorCode.Error_IdCard_Too_Many;
                    }
                    LoginData loginData = httpData as LoginData;
                    if (loginData != null && loginData.isSuccess)
                    {
                        Logger.Info("GetToken success");
                        notify.code = EErrorCode.Success;
                        notify.token = loginData.token;
                        notify.userID = loginData.userID;
                        notify.sdkUserID = loginData.sdkUserID;
                        // Passes the same JSON that was sent to GetToken on to listeners as extra
                        // data.
                        notify.extra = callBackData.ToJson();

                        // The success report takes the shared public arguments and adds the
                        // account ids returned by the token call.
                        var mReportData = await ReportLogic.GetPublicArgs();
                        mReportData["account_id"] = loginData.userID;
                        mReportData["account_num"] = "";
                        mReportData["channel_account_id"] = loginData.sdkUserID;
                        mReportData["phone"] = "unknow";
                        mReportData["generic_enum"] = "unknow";
                        mReportData["status"] = "unknow";
                        HttpUtil.ReportThink("", ReportLogic.GetReportData("sdk_login", mReportData));
                    }
                    else
                    {
                        Logger.Error("GetToken Error");
                    }
                }

                // Any final code other than Success, including the cooling code, produces one
                // "sdk_login_fail" report.
                if (notify.code != EErrorCode.Success)
                {
                    var mReportData = await ReportLogic.GetPublicArgs();
                    mReportData["generic_enum"] = "unknow";
                    mReportData["status"] = -1;
                    mReportData["error_code"] = "unknow";
                    mReportData["error_message"] = "unknow";
                    mReportData["log_info"] = "unknow";
                    HttpUtil.ReportThink("", ReportLogic.GetReportData("sdk_login_fail", mReportData));
                }

                // The play gate is updated before listeners receive the notification, so it
                // already matches the result they see.
                SDKBase.Singleton<EVLELIX>.Instance().SetCanGame(notify.code == EErrorCode.Success);
                await APIService.Notify(notify);
            }).ConfigureAwait(false);

        }

        /// <summary>
        /// Returns the order URL, or an empty string when payInfo is null or no order data comes
        /// back.
        /// </summary>
        public override async Task<string> Pay(SDKMsgConfig.PayInfo payInfo)
        {
            if (payInfo == null)
            {
                Logger.Info("拉起支付失败，支付信息为空");
                return "";
            }

            var args = await ReportLogic.GetPublicArgs();
            // The amount is divided by 100 as a float for the report, so 1999 becomes 19.99.
            args["charging_money"] = payInfo.money / 100.0f;
            args["charging_money_type"] = "CNY";
            args["game_order_id"] = payInfo.gameOrderID;
            args["channel_order_id"] = "unknow";
            args["pay_order_id"] = "unknow";
            args["product_id"] = payInfo.productID;

            HttpUtil.ReportThink("", ReportLogic.GetReportData("sdk_initiated_checkout", args));

            // This only logs. The amount passed to GetOrderID is not changed here.
            if (payInfo.money != 0)
            {
                Logger.Info("示例渠道支付金额单位元；小数点后的直接舍去");
            }

            if (!string.IsNullOrEmpty(extraSDKInfo))
            {
                // The raw string is assigned first and then replaced by its parsed and
                // re-serialized JSON form. If parsing throws, the exception leaves Pay.
                payInfo.extra = extraSDKInfo;
                var sdkInfo = JsonMapper.ToObject(extraSDKInfo);
                payInfo.extra = sdkInfo.ToJson();
            }

            SDKBase.Singleton<EVLELIX>.Instance().SDKLog("userID = " + SDKBase.Singleton<MyUser>.Instance().GetLoginData().userID);
            OrderData orderData = await HttpLogic.GetOrderID(payInfo);

            string orderUrl = "";
            if (orderData != null)
            {
                orderUrl = orderData.url;
            }
            return orderUrl;
        }



        public override IEnumerable<Type> GetExtraAckMsg()
        {
            Logger.Info("TELLETRO GetExtraAckMsg");
            // Lists every type in this assembly that can be assigned to BaseReq, so new request
            // classes added here are picked up without registration.
            return (from x in typeof(SDKYFY).Assembly.GetTypes()
                    where typeof(BaseReq).IsAssignableFrom(x)
                    select x).ToList();
        }

        public override void Destroy()
        {
            base.Destroy();
            // Removes the handler so a destroyed instance no longer receives login messages.
            Star.LauncherCore.Singleton<MessageDispatcher>.Instance().UnRegisterMessageHandler("LoginSuccess", LoginSuccess);
        }
    }
}
