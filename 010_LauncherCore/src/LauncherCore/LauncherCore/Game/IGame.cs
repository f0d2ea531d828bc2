namespace Star.LauncherCore
{
    /// <summary>
    /// 启动器管理的游戏
    /// </summary>
    public interface IGame
    {
        /// <summary>
        /// 本地游戏版本
        /// </summary>
        string localVersion { get; }

        bool isRunning { get; }

        void SaveSetting();

        /// <summary>
        /// 游戏启动附加额外参数（json）
        /// </summary>
        void AddRunGameArgs(string args);
    }
}
