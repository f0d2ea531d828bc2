namespace Star.LauncherCore
{
    /// <summary>
    /// 启动器管理的游戏
    /// </summary>
    public interface IGame
    {
        bool isRunning { get; }

        void SaveSetting();
    }
}
