/*
 * Callback result holder that reads as a failure with code 0 until its fields are set.
 */
namespace SDKBase
{
    public class CustomResult
    {
        public bool isSuccess = false;               //回调是否成功
        public int errorCode = 0;                      //错误码
        public string errorMsg = null;                 //出错原因的描述
        public string extra = null;                    //返回的数据,断线重连等需要返回数据的协议需要用到
    }
}
