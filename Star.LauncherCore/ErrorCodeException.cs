using System;

namespace Star.LauncherCore
{
    /// <summary>
    /// 带错误码的异常，由消息桥转成响应的 code
    /// </summary>
    public class ErrorCodeException : Exception
    {
        public EErrorCode code;

        public ErrorCodeException(EErrorCode code) : base(code.ToString())
        {
            this.code = code;
        }
    }
}
