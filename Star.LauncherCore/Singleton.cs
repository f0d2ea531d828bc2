namespace Star.LauncherCore
{
    /// <summary>
    /// 单例存储，SDKBase.Singleton 与它共用同一份实例
    /// </summary>
    public class Singleton<T> where T : new()
    {
        private static T instance;
        private static readonly object locker = new object();

        public static T Instance()
        {
            if (instance == null)
            {
                lock (locker)
                {
                    if (instance == null)
                    {
                        instance = new T();
                    }
                }
            }
            return instance;
        }
    }
}
