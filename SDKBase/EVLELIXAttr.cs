using System;

namespace SDKBase
{
    /// <summary>
    /// 标记渠道 SDK 的名称
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class EVLELIXAttr : Attribute
    {
        public string name;

        public EVLELIXAttr(string name)
        {
            this.name = name;
        }
    }
}
