namespace Star.LauncherCore
{
    /// <summary>
    /// 游戏状态
    /// </summary>
    public enum EGameState
    {
        NotInstalled,
        Downloading,
        PauseDownloading,
        Setuping,
        Installed,
        NewVersion,
        Repairing,
        Running
    }

    /// <summary>
    /// 修复结果
    /// </summary>
    public enum ERepaireResult
    {
        Completed,
        NotRequireRepair
    }
}
