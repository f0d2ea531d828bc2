namespace Star.LauncherCore
{
    /// <summary>
    /// 游戏状态变更通知
    /// </summary>
    public class GameStateNotify : BaseNotify
    {
        public string id;
        public string name;
        public string version;
        public float progress;
        public EGameState state;
        public string cdnVersion;
    }
}
