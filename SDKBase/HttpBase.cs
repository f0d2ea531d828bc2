/*
 * Turns JSON replies from the login and order servers into result objects, and holds the
 * anti-addiction and real-name records those replies carry. Both parsing constructors read a
 * top-level "state" value: 1 means success, and fields are then copied from the "data" object. Any
 * other value means failure, and the message is taken from the reply. Any exception during parsing
 * is caught, isSuccess is set to false and the exception text is stored. On a successful login
 * carrying a timestamp, LoginData also updates MyUser's tokenLastTime and saves it as a player
 * preference.
 */
using System;
using GameLibLitJson;

namespace SDKBase
{
    
    /// <summary>
    /// Shared result flags. errorCode stays "-1" unless a parser sets a more specific value.
    /// </summary>
    public class HttpBaseData
    {
        
        public bool isCooling = false;     
        
        
        public bool isSuccess = false;     
        

        public bool isAntiAddict = false;  
        public string errorCode = "-1";    
        public string errorMsg = "";       
        
        /// <summary>
        /// Produces a result that is not successful and only records the cooling flag; isSuccess
        /// ends up false whichever value is passed.
        /// </summary>
        public HttpBaseData(bool isCooling)
        {
            if (isCooling)
            {
                isSuccess = false;
            }
            this.isCooling = isCooling;
        }
        
        public HttpBaseData(bool isSuccess, bool isCooling)
        {
            this.isSuccess = isSuccess;
            this.isCooling = isCooling;
        }
    }

    
    public class LoginData : HttpBaseData
    {
        
        public string userID;
        
        public string sdkUserID;
        
        public string token;
        
        public string sdkToken;
        
        public string message;
        
        public string extension;

        public string sdkUserName = ""; 
      
        public AntiAddictInfo antiAddictInfo; 
        
        public RealNameInfo realNameInfo;

        
        /// <summary>
        /// Empty result with every flag false and every string left null, apart from the
        /// initialised defaults.
        /// </summary>
        public LoginData() : base(false)
        {
        }
        
        /// <summary>
        /// Parses a login reply; a reply without a "state" key, or with a non-numeric one, throws
        /// and ends up in the catch block.
        /// </summary>
        public LoginData(string msg) : base(false)
        {
            try
            {
                JsonData json = JsonMapper.ToObject(msg);
                int state = (int)json["state"];
                if (state == 1)
                {
                    isSuccess = true;
                    if (json.ContainsKey("data"))
                    {
                        JsonData dataJson = json["data"];
                        // Each field is copied only if its key is present, so any field the server
                        // leaves out stays null, and sdkUserName stays "".
                        if (dataJson.ContainsKey("userID"))
                        {
                            userID = dataJson["userID"].ToString();
                        }
                        if (dataJson.ContainsKey("sdkUserID"))
                        {
                            sdkUserID = dataJson["sdkUserID"].ToString();
                        }
                        if (dataJson.ContainsKey("token"))
                        {
                            token = dataJson["token"].ToString();
                        }
                        
                        if (dataJson.ContainsKey("sdkUserName"))
                        {
                            sdkUserName = dataJson["sdkUserName"].ToString();
                        }
                        if (dataJson.ContainsKey("extension"))
                        {
                            extension = dataJson["extension"].ToString();
                            // Only a string-valued extension is parsed again as nested JSON to
                            // find accessToken; a malformed string throws here and turns an
                            // otherwise successful login into a failure through the catch block.
                            if (dataJson["extension"].IsString)
                            {
                                JsonData extData = JsonMapper.ToObject(extension);
                                if (extData.ContainsKey("accessToken"))
                                {
                                    sdkToken = extData["accessToken"].ToString();
                                }
                            }
                        }
                        if (dataJson.ContainsKey("antiAddictInfo")) {
                            // The nested object is written back to JSON text and mapped onto the
                            // typed class.
                            antiAddictInfo = JsonMapper.ToObject<AntiAddictInfo>(dataJson["antiAddictInfo"].ToJson());

                            if (antiAddictInfo != null) {
                                // Any nonzero antiAddictType marks the login as anti-addicted.
                                isAntiAddict = (antiAddictInfo.antiAddictType != 0);
                            }
                        }
                        // This block must come after the anti-addiction block because it reads
                        // isAntiAddict. errorCode changes only when both flags apply. For example,
                        // realNameType 0 gives "1002", realNameType 3 gives "1001", and
                        // realNameType 5 or more leaves "-1".
                        if (dataJson.ContainsKey("realNameInfo")) {
                            realNameInfo = JsonMapper.ToObject<RealNameInfo>(dataJson["realNameInfo"].ToJson());

                            if (isAntiAddict) {
                                if (realNameInfo == null) {
                                    errorCode = "10001";
                                } else if (realNameInfo.realNameType == 0) {
                                    errorCode = "1002";
                                } else if (realNameInfo.realNameType < 5) {
                                    errorCode = "1001";
                                }
                            }
                        }
                        
                        if (dataJson.ContainsKey("timestamp"))
                        {
                            // The server timestamp is cached on MyUser and saved as text under
                            // "TokenLastTime".
                            Singleton<MyUser>.Instance().tokenLastTime = (long)dataJson["timestamp"];
                            Singleton<EVLELIX>.Instance().SavePlayerPref("TokenLastTime", Singleton<MyUser>.Instance().tokenLastTime.ToString());
                        }
                    }
                }
                else
                {
                    isSuccess = false;
                    // A failed reply keeps its state number as the error code; for example, state
                    // 0 gives errorCode "0".
                    errorCode = state.ToString();
                    if (json.ContainsKey("data"))
                    {
                        // The failure detail is kept as plain text, or as serialised JSON if data
                        // is an object; any other type leaves message null.
                        if (json["data"].IsString)
                        {
                            message = json["data"].ToString();
                        }
                        else if (json["data"].IsObject)
                        {
                            message = json["data"].ToJson();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                isSuccess = false;
                message = ex.Message;
                // The parse failure is also reported through SDKError.
                Singleton<EVLELIX>.Instance().SDKError("GetToken fail:" + ex.Message, true);
            }
        }
    }

    
    /// <summary>
    /// Result of an order request, parsed by the constructor with the same state rule as the login
    /// reply.
    /// </summary>
    public class OrderData
    {
        
        public bool isSuccess;
        
        public string orderID;
        
        public string channelOrderID;
        
        public string msg;
        
        public int state; 
        
        public string qrCode;
        
        public string url;
        
        public string payCallbackUrl;
        
        public string extension;
        
        public string sign;
        
        public OrderData(string jsonMsg)
        {
            try
            {
                JsonData json = JsonMapper.ToObject(jsonMsg);
                // state is kept on the object even when it is not 1, so callers can inspect the
                // raw value.
                state = (int)json["state"];
                if (state == 1)
                {
                    isSuccess = true;
                    if (json.ContainsKey("data"))
                    {
                        JsonData dataJson = json["data"];
                        if (dataJson.ContainsKey("extension"))
                        {
                            // Unlike LoginData, extension is stored as JSON text, and its fields
                            // are read directly from the object with no second parse.
                            extension = dataJson["extension"].ToJson();
                            // Each sub-field is read only when extension is a JSON object; a
                            // string-valued extension leaves all of them null.
                            if (dataJson["extension"].IsObject && dataJson["extension"].ContainsKey("channelOrderId"))
                            {
                                channelOrderID = dataJson["extension"]["channelOrderId"].ToString();
                            }
                            if (dataJson["extension"].IsObject && dataJson["extension"].ContainsKey("qrcode"))
                            {
                                qrCode = dataJson["extension"]["qrcode"].ToString();
                            }
                            if (dataJson["extension"].IsObject && dataJson["extension"].ContainsKey("url"))
                            {
                                url = dataJson["extension"]["url"].ToString();
                            }
                            if (dataJson["extension"].IsObject && dataJson["extension"].ContainsKey("payCallbackUrl"))
                            {
                                payCallbackUrl = dataJson["extension"]["payCallbackUrl"].ToString();
                            }
                            if (dataJson["extension"].IsObject && dataJson["extension"].ContainsKey("sign"))
                            {
                                sign = dataJson["extension"]["sign"].ToString();
                            }
                        }
                        if (dataJson.ContainsKey("orderID"))
                        {
                            orderID = dataJson["orderID"].ToString();
                        }
                    }
                }
                else
                {
                    isSuccess = false;
                    // A "message" that is neither a string nor an object leaves msg null; a
                    // missing key uses the fixed fallback text instead.
                    if (json.ContainsKey("message"))
                    {
                        if (json["message"].IsString)
                        {
                            msg = json["message"].ToString();
                        }
                        else if (json["message"].IsObject)
                        {
                            msg = json["message"].ToJson();
                        }
                    }
                    else
                    {
                        msg = "拉起订单失败";
                    }

                }
            }
            catch (Exception ex)
            {
                // If parsing fails before "state" is read, state stays 0.
                isSuccess = false;
                msg = ex.Message;
            }
        }

       
    }

    /// <summary>
    /// Plain record with a code, a message and an optional nested orderId; data stays null unless
    /// it is filled in.
    /// </summary>
    public class GMOrderData
    {
        public int code = 0;
        public string msg = "";
        public Data data = null;

        public class Data
        {
            public string orderId = "";
        }
    }
    
    
    public class RealNameData
    {
        public string antiAddictState;
        public bool needRealName;
        public string realNameStatus;
        public string minorAntiAddictionTime;
        /// <summary>
        /// -1 is the default when no birthday has been set.
        /// </summary>
        public long birthday = -1;

    }


    public class AntiAddictInfo{
        public string antiAddictDesc = "";
        /// <summary>
        /// 0 is treated by LoginData as not anti-addicted.
        /// </summary>
        public int antiAddictType = 0;
        public long juvenilesLimitLoginTime = 0;
    }
    public class RealNameInfo{
        public int age = 0;
        /// <summary>
        /// LoginData maps this value to error codes when anti-addiction applies; the default 0 maps
        /// to "1002".
        /// </summary>
        public int realNameType = 0;
    }

}
