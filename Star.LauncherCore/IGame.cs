using System.Threading.Tasks;

namespace Star.LauncherCore
{
    /// <summary>
    /// 启动器管理的游戏
    /// </summary>
    public interface IGame
    {
        /// <summary>
        /// 游戏id
        /// </summary>
        string id { get; }

        /// <summary>
        /// 游戏名称
        /// </summary>
        string name { get; }

        /// <summary>
        /// 本地游戏版本
        /// </summary>
        string localVersion { get; }

        EGameState state { get; }

        /// <summary>
        /// 安装路径
        /// </summary>
        string saveFolder { get; set; }

        bool isRunning { get; }

        void SaveSetting();

        /// <summary>
        /// 游戏启动附加额外参数（json）
        /// </summary>
        void AddRunGameArgs(string args);

        void CloseGame();

        Task Setup();

        Task Run(string args);

        Task Upgrade();

        Task FullUpdate();

        Task<long> GetPatchSize();

        Task<ERepaireResult> Repaire();

        void SetSaveFolder(string folder, bool isFirst);

        Task DeleteGame();

        Task NotifyState();

        Task<LauncherConfig> GetConfig();
    }
}
