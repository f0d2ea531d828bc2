namespace Star.LauncherCore
{
    /// <summary>
    /// 游戏仓库：启动器当前管理的游戏
    /// </summary>
    public static class GameDepository
    {
        private static IGame s_default;

        /// <summary>
        /// 默认游戏，未注册时为 null
        /// </summary>
        public static IGame GetDefault()
        {
            return s_default;
        }

        /// <summary>
        /// 注册游戏
        /// </summary>
        public static void RegistGame(IGame game)
        {
            s_default = game;
        }

        public static void SaveSetting()
        {
            s_default?.SaveSetting();
        }
    }
}
