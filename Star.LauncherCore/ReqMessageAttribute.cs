/*
 * Attribute that tags a request class with its message id.
 */
using System;

namespace Star.LauncherCore
{
    /// <summary>
    /// 用于标记请求的协议编号
    /// </summary>
    public class ReqMessageAttribute : Attribute
    {
        public EMessageId msgId;
    }
}
