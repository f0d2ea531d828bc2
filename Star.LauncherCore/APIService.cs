using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Star.LauncherCore
{
    /// <summary>
    /// H5 可调用的请求表，以及向 H5 推送通知
    /// </summary>
    public static class APIService
    {
        private static CEFMessageBridge s_bridge;
        private static readonly Dictionary<string, Type> s_reqTypes = new Dictionary<string, Type>();

        static APIService()
        {
            RequireExtraAckMessage(typeof(APIService).Assembly.GetTypes());
        }

        public static void InitBrige(CEFMessageBridge bridge)
        {
            s_bridge = bridge;
        }

        /// <summary>
        /// 注册请求类型，按类名应答
        /// </summary>
        public static void RequireExtraAckMessage(IEnumerable<Type> types)
        {
            lock (s_reqTypes)
            {
                foreach (var type in types)
                {
                    if (typeof(BaseReq).IsAssignableFrom(type) && !type.IsAbstract && !type.ContainsGenericParameters)
                    {
                        s_reqTypes[type.Name] = type;
                    }
                }
            }
        }

        internal static Type GetReqType(string name)
        {
            lock (s_reqTypes)
            {
                return name != null && s_reqTypes.TryGetValue(name, out var type) ? type : null;
            }
        }

        public static Task Notify<T>(T notify) where T : BaseNotify
        {
            s_bridge?.Send(notify.GetType().Name, 0, notify);
            return Task.CompletedTask;
        }
    }
}
