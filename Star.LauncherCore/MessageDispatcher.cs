using System;
using System.Collections.Generic;
using System.Threading;

namespace Star.LauncherCore
{
    /// <summary>
    /// 消息派发：一个消息名可注册多个处理函数，处理函数在注册时的同步上下文中执行
    /// </summary>
    public class MessageDispatcher : Singleton<MessageDispatcher>
    {
        private class Handler
        {
            public Action<string> action;
            public SynchronizationContext context;
        }

        private readonly Dictionary<string, List<Handler>> m_handlers = new Dictionary<string, List<Handler>>();

        public void RegisterMessageHandler(string name, Action<string> handler)
        {
            lock (m_handlers)
            {
                if (!m_handlers.TryGetValue(name, out var list))
                {
                    m_handlers[name] = list = new List<Handler>();
                }
                list.Add(new Handler { action = handler, context = SynchronizationContext.Current });
            }
        }

        public void UnRegisterMessageHandler(string name, Action<string> handler)
        {
            lock (m_handlers)
            {
                if (m_handlers.TryGetValue(name, out var list))
                {
                    list.RemoveAll(x => x.action == handler);
                }
            }
        }

        public void SendMessage(string name, string data = "")
        {
            Handler[] handlers;
            lock (m_handlers)
            {
                if (!m_handlers.TryGetValue(name, out var list))
                {
                    return;
                }
                handlers = list.ToArray();
            }
            foreach (var handler in handlers)
            {
                if (handler.context == null || handler.context == SynchronizationContext.Current)
                {
                    Invoke(handler, name, data);
                }
                else
                {
                    handler.context.Post(_ => Invoke(handler, name, data), null);
                }
            }
        }

        private static void Invoke(Handler handler, string name, string data)
        {
            try
            {
                handler.action(data);
            }
            catch (Exception e)
            {
                Logger.Exception(e, "MessageDispatcher " + name);
            }
        }
    }
}
