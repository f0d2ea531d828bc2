using System;

namespace SDKBase
{
    public class SDKMsgConfig
    {
        public enum E_MessageType
        {
            /// <summary>
            /// * Json数据示例：
            ///{
            ///    "type"：1,
            ///    "payInfo": {
            ///         "productID": "产品ID",
            ///         "money": "订单价格",     注意分
            ///         "roleId": "玩家角色ID", 不可为空"",订单验证需要
            ///         "roleName": "玩家角色名称",不可为 SDKConst.DefaultRoleName
            ///         "productName": "产品名称",
            ///         "productDesc": "产品描述",
            ///         "extra": "cp自定义参数",
            ///         "gameSDKExtra": "gameSDK扩展参数",
            ///         "notifyUrl", "cp充值回调地址用于下发《发货》物品",
            ///         "gameOrderID":"cp自有的订单ID"
            ///       }
            /// }
            /// </summary>

            ShowPayWin = 1,

            /// <summary>
            /// * Json数据示例：
            ///{
            ///    "type"：2,
            ///     当前项目 暂时时 提供url流程说明文档
            /// }
            /// </summary>
            SetPayCallBackUrl = 2,

            /// <summary> 检测脏字 </summary>
            CheckDirtyWords = 3,

            /// <summary>
            /// * Json数据示例：
            ///{
            ///    "type"：4,
            ///     当前项目 暂时时 提供url流程说明文档
            /// }
            /// </summary>
            ShowPayNoGameOrderId = 4,

            /// <summary>
            /// 上报事件
            /// </summary>
            ReportEvent = 5,

            /// <summary> 心跳包 </summary>
            HeartBeatPack = 6,

            /// <summary> 接收web数据 </summary>
            WebViewReceive = 7,

            /// <summary> 设置角色信息 </summary>
            SetRoleData = 8,

            /// <summary> 重新获取token </summary>
            ReGetToken = 9,

            /// <summary> 获取平台 绑定状态 </summary>
            GetBindInfo = 10,

            /// <summary> 平台无支付接口 </summary>
            ShowPayNoRole = 11,

            /// <summary>调用SDK登录接口 </summary>
            Login = 12,

            /// <summary>微信小游戏上报事件</summary>
            WeixinCGGameEvent = 13,

            /// <summary>微信小游戏分享</summary>
            WeixinCGShare = 14,

            #region js与androidwebview之间通信
            /// <summary>游戏拉支付，js的返回结果</summary>
            ShowPayUrl = 101,

            /// <summary>错误信息</summary>
            ShowErrorMsg = 102,

            /// <summary>检测脏字，游戏客户端的返回结果</summary>
            CheckDirtyWordsResult = 103,

            /// <summary>支付失败，游戏客户端的回调结果</summary>
            PayFail = 104,

            /// <summary>向web发送数据</summary>
            WebViewSend = 105,

            /// <summary>web请求成功</summary>
            PaySuccess = 106,

            /// <summary>重新获取token返回</summary>
            ReGetTokenReturn = 107,
            #endregion
            /// <summary> 获取平台绑定状态返回 </summary>
            ReturnBindInfo=108,

            /// <summary>调用SDK登录返回 </summary>
            LoginReturn = 109,

            /// <summary>微信小游戏上传事件返回 </summary>
            WeixinCGGameEventReturn = 110,

            /// <summary>微信小游戏Login结果 </summary>
            WeixinCGLoginInfo = 111


        }

        //每条消息接受和发送的结构
        [Serializable]
        public class MessageInfo
        {
            public int infoID;
            public E_MessageType type;
            public PayInfo payInfo;
            public string str;
        }

        public class PayInfo
        {
            public int money = 0;           //参数均为必传，没有参数请传默认值
            public string productID = "";
            public string roleID = "";
            public int roleLevel = 0;
            public string serverName = "";
            public string serverID = "";
            public string productName = "";
            public string productDesc = "";
            public string roleName = "";
            public string gameOrderID = "";
            public string extra = "";
            public string gameSDKExtra = "";
            public string notifyUrl = "";
            public string extension = "";  //cp额外传输参数
            public string propIcon = "";//充值镑型图片url
            public int feePointID = 0;
        }

        public class GMPayInfo
        {
            public int money = 0;
            public int feepointId;
            public string propId;
            public string propName;
            public string roleId;
            public string roleName;
            public string sdkAccountId;
            public string serverId;
            public string serverName;
            public string region;
            public int roleLevel;
            public string propDesc;
            public string cpExtendParam = "";
            public string extra;
            public string notifyUrl;
            public string propIcon = "";//充值镑型图片url
        }

        public class NoRolePayInfo
        {
            public string channelZoneId;
            public string sdkAccountId;
            public string propId;
            public string propName;
            public string propDesc;
            public string cpExtendParam;
            public string notifyUrl;
            public int feepointId;
            public int money;
            public string region;
        }

        /// <summary>
        /// 登录方式，作为错误码发给游戏
        /// </summary>
        public enum E_LoginType
        {
            /// <summary>剑灵账号</summary>
            jtID = 1,
        }

        public class ErrorMsg
        {
            /// <summary>错误类型</summary>
            public E_ErrorType errorType;


            /// <summary>错误码</summary>
            public int errorCode;

            /// <summary>错误翻译</summary>
            public string errorMsg;

            /// <summary>是否需要关闭app</summary>
            public bool needCloseApp = false;

            /// <summary>倒计时时间</summary> 
            public int countDownTime = 0;
        }

        public enum E_ErrorType
        {
            /// <summary>
            /// 会话异常
            /// </summary>
            SessionError = 0,
            /// <summary>
            /// 防沉迷异常(防沉迷心跳 & 登录必现 
            /// </summary>
            AddictionError = 1,
            SocketError = 2,
            /// <summary>
            /// 子进程（下载器）异常
            /// </summary>
            JSON_CHILD_ERROR = 3,
            /// <summary>
            /// 普通提示
            /// </summary>
            normal = 4,
            /// <summary>
            /// 弹窗提示
            /// </summary>
            eErrorType_Popup = 5,
            /// <summary>
            /// 服务端返回错误
            /// </summary>
            ERROR = 6,
            /// <summary>
            /// 登录异常
            /// </summary>
            Login = 7,

        }
    }
}
