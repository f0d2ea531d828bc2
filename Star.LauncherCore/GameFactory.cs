using Star.LauncherCore.Game.GalneNoGame;

namespace Star.LauncherCore
{
    public static class GameFactory
    {
        /// <summary>
        /// 按配置的 gameClass 创建游戏实例
        /// </summary>
        public static IGame CreateGame(LauncherConfig config)
        {
            if (config.gameClass == GalneNoGameInstance.GAME_CLASS)
            {
                return new GalneNoGameInstance(config);
            }
            return new UnityGameInstance(config);
        }
    }
}
