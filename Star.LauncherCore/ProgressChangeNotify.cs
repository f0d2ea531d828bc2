/*
 * Progress notification that throttles itself: the static Notify builds and sends an instance only
 * if more than a second has passed since the last send, or if the progress ratio has reached one,
 * so completion is never dropped.
 */
namespace Star.LauncherCore
{
    /// <summary>
    /// 进度变更通知
    /// </summary>
    public class ProgressChangeNotify : BaseNotify
    {
        /// <summary>
        /// Static, so every progress type shares one throttle window.
        /// </summary>
        private static double m_lastNotifProgressTime;

        public long current;
        public long total;
        public double speed;
        public EProgressType type;

        /// <summary>
        /// 进度类型
        /// </summary>
        public enum EProgressType
        {
            /// <summary>
            /// 游戏下载
            /// </summary>
            DowloadGame,

            /// <summary>
            /// 安装游戏
            /// </summary>
            SetupGame,

            /// <summary>
            /// 更新启动器器
            /// </summary>
            DowloadLauncher = 3,

            /// <summary>
            /// 下载补丁
            /// </summary>
            DownloadPatch,

            /// <summary>
            /// 游戏修复检查
            /// </summary>
            RepairCheckGame,

            /// <summary>
            /// 游戏修复下载
            /// </summary>
            RepairDownloadGame,

            /// <summary>
            /// 文件移动
            /// </summary>
            MoveGame,

            /// <summary>
            /// 复制文件
            /// </summary>
            CopyGameFile
        }

        public static void Notify(EProgressType type, long current, long total, double speed = 0)
        {
            // Example: current 50 and total 200 give 0.25; total 0 yields Infinity or NaN instead
            // of throwing because the division is floating point.
            float currProgress = (float)current / total;

            if (System.Environment.TickCount - m_lastNotifProgressTime > 1000 || currProgress >= 1)
            {
                var notify = new ProgressChangeNotify
                {
                    current = current,
                    total = total,
                    speed = speed,
                    type = type
                };
                // Exec is not awaited, so the caller is not blocked and any failure is not
                // observed here.
                notify.Exec();

                m_lastNotifProgressTime = System.Environment.TickCount;
            }
        }
    }
}
