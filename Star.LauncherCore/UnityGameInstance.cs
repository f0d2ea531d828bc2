/*
 * Manages one game installed by the launcher. It keeps the game's saved setting in step with the
 * disk and the remote config. It downloads the game as one archive, as separate files, or as a
 * chain of versions, then unpacks or patches it, repairs it, starts it and watches its process.
 * The constructor corrects the saved state, starts a polling task and registers two window
 * messages. Setup, Repaire and GetPatchSize each reload the launcher config and the remote version
 * configs first; these fill either m_remoteConfig (one version) or m_listRemoteConfig (several,
 * newest first). Each finished install, patch or repair rewrites files.lst in the install folder,
 * and the next patch or repair compares against that file.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Authentication;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Web;
using Star.LauncherCore.Config;
using Star.LauncherCore.Setting;
using Star.StarDownloader;
using Application = System.Windows.Application;

namespace Star.LauncherCore
{
    /// <summary>
    /// Dispose only clears the poll flag, so an instance keeps checking the game's process every
    /// 500 ms from construction until it is disposed.
    /// </summary>
    public class UnityGameInstance : IGame, IDisposable
    {
        // 压缩包名称
        private string m_compressFile;

        // 服务端文件列表
        protected GameVersionConfig m_remoteConfig;
        /// <summary>
        /// Holds one config per version newer than the local one, in the newest-first order built
        /// by GetNewGameVersion. Because of that order, each GroupBy on fileName followed by First
        /// keeps the newest copy of a file. Example: versions [1.0,1.1,1.2] with local 1.0 give
        /// configs for 1.2, then 1.1. m_remoteConfig above is set only when the launcher config has
        /// no gameVersionList, and wherever it is non-null it is checked before this list.
        /// </summary>
        protected List<GameVersionConfig> m_listRemoteConfig = new List<GameVersionConfig>();
        /// <summary>
        /// Versions still to fetch, filled by GetNewGameVersion and read by GetNewGameVersionCfg.
        /// </summary>
        protected List<string> m_listGameVersion = new List<string>();
        
        // 本地文件列表
        protected LauncherConfig m_config;
        /// <summary>
        /// Saved per-game state: folder, exe path, version, state and progress. Changes made here
        /// reach disk only through SaveSetting or a direct Save call.
        /// </summary>
        internal GameSetting m_setting;
        /// <summary>
        /// Contents of files.lst in the install folder, or null when that file is missing or
        /// unreadable. A null value sends Setup down the full download path instead of the patch
        /// path.
        /// </summary>
        protected FileList m_localFileList;

        /// <summary>
        /// Progress denominator, set before each download to the package byte sum times 1.01.
        /// Example: packages totalling 100000 bytes give 101000, so the bar shows about 99% once
        /// every byte has arrived.
        /// </summary>
        protected double m_totalSize;

        // 执行文件名称
        private string m_exeName;

        /// <summary>
        /// Label for the progress events raised by DownloandProgressChange. Each download sets it
        /// before attaching the handler, because one handler serves patch, full and repair
        /// downloads.
        /// </summary>
        protected ProgressChangeNotify.EProgressType m_progressType;

        /// <summary>
        /// files.lst sits inside the install folder, so changing saveFolder also changes which list
        /// is read and written.
        /// </summary>
        private string localFileListPath => saveFolder + "/files.lst";

        private string cacheFileListPath => LauncherConfig.tempDirectory + "/" + m_config.gameId + "/patch.lst";

        /// <summary>
        /// Loop flag for CheckGameIsRunning. Dispose clears it, and the loop ends after its current
        /// 500 ms sleep.
        /// </summary>
        private bool m_checkGameIsRunning = true;

        /// <summary>
        /// Top-level properties merged in by AddRunGameArgs. Run copies each one into the "data"
        /// object of the launch arguments and overwrites keys already there.
        /// </summary>
        public JObject extraArgs = new JObject();

        /// <summary>
        /// Runs once per instance. It corrects the state left by an earlier launcher session, saves
        /// it, then starts process polling and registers the two window messages.
        /// </summary>
        public UnityGameInstance(LauncherConfig config)
        {
            m_config = config;
            id = config.gameId;
            m_setting = GameSetting.GetSetting(id);
            // isInstalled, used by the checks below, combines saveFolder with this value, so it
            // must be assigned before them. The rules that follow run in order, and each one sees
            // the state left by the ones before it.
            m_setting.exePath = config.exePath;
            name = config.gameName;

            // 如果游戏未安装 状态强制为 NotInstalled
            if (!isInstalled && m_setting.gameState != EGameState.PauseDownloading)
            {
                // A game whose executable is missing is treated as not installed, unless a paused
                // download is kept for resuming. A stored Downloading state with no exe therefore
                // ends here, not at PauseDownloading.
                m_setting.gameState = EGameState.NotInstalled;
                m_setting.progress = 0f;
            }

            // 如果正在 安装 但是客户端启动了 强制为 NotInstalled  表示要重新安装
            if (m_setting.gameState == EGameState.Setuping)
            {
                // A setup cut off by the launcher closing cannot be resumed, so the game is marked
                // for a fresh install and its progress is reset.
                m_setting.gameState = EGameState.NotInstalled;
                m_setting.progress = 0f;
            }

            // 如果该游戏已经安装 并且版本不一致 显示 需要更新
            if (m_setting.gameState == EGameState.Installed && m_setting.version != m_config.gameVersion)
            {
                // Example: a saved Installed state at version 1.0, while the config says 1.1,
                // becomes NewVersion.
                m_setting.gameState = EGameState.NewVersion;
                m_setting.progress = 0f;
            }

            // 如果该游戏是 更新版本状态 并且版本强制一致后更改为已安装状态
            if (m_setting.gameState == EGameState.NewVersion && m_setting.version == m_config.gameVersion)
            {
                // The reverse of the rule above: NewVersion with a version that now matches the
                // config goes back to Installed.
                m_setting.gameState = EGameState.Installed;
                m_setting.progress = 0f;
            }

            // 如果正在 下载状态 强制为 Downloading
            if (m_setting.gameState == EGameState.Downloading)
            {
                // Reached only when the exe exists, because the first rule catches the other case.
                // It turns a download cut off by the launcher closing into a resumable pause.
                m_setting.gameState = EGameState.PauseDownloading;
            }

            // 强制修复状态已安装变为已安装
            if (m_setting.gameState == EGameState.Repairing && isInstalled)
            {
                // Repairing is reset only when the executable exists; without it, the first rule
                // has already set NotInstalled.
                m_setting.gameState = EGameState.Installed;
            }
            // The corrected state is saved at once, so the next session starts from it even if
            // nothing else changes.
            SaveSetting();
            // Process name used by GameIsRunning and CloseGame: the file name without folder or
            // extension, so Bin/Game.exe gives Game.
            m_exeName = Path.GetFileNameWithoutExtension(m_setting.exePath);

            // The poll runs on a pool thread for the life of the instance. It raises the Running
            // and exit notifications itself, whether or not Run started the game.
            Task.Run(CheckGameIsRunning);
            
            // 注册客户端界面最大最小化通知
            Singleton<MessageDispatcher>.Instance().RegisterMessageHandler("SetMinimizedWin",SetMinimizedWin);
            // These two messages let other parts of the launcher minimise or restore the main
            // window through this instance.
            Singleton<MessageDispatcher>.Instance().RegisterMessageHandler("SetNormalWin",SetNormalWin);
        }

        /// <summary>
        /// 恢复最大化
        /// </summary>
        /// <param name="obj"></param>
        private void SetNormalWin(string obj)
        {
            // Restores the default size from UserSetting, shows the window in the taskbar again
            // and brings it to the front. The poll repeats these steps when the game exits while
            // the window is still minimised.
            Application.Current.MainWindow.Width = UserSetting.defaultSetting.appWidth;
            Application.Current.MainWindow.Height = UserSetting.defaultSetting.appHeight;
            Application.Current.MainWindow.WindowState = WindowState.Normal;
            Application.Current.MainWindow.ShowInTaskbar = true;

            Application.Current.MainWindow.Show();
            Application.Current.MainWindow.Activate();
        }

        /// <summary>
        /// 最小化客户端
        /// </summary>
        /// <param name="obj"></param>
        private async void SetMinimizedWin(string obj)
        {
            // The window is changed through the dispatcher so the handler can be called from any
            // thread. Hiding it from the taskbar matches what Run does after launching the game.
            await Application.Current.Dispatcher.InvokeAsync(() =>
            {
                Application.Current.MainWindow.WindowState = WindowState.Minimized;
                Application.Current.MainWindow.ShowInTaskbar = false;
            });
        }
        
        protected bool GameIsRunning()
        {
            // Matches by process name only, so any process that shares the executable's name
            // counts as the game.
            var processes = Process.GetProcessesByName(m_exeName).ToList();
            return processes.Count > 0;
        }

        /// <summary>
        /// 关闭游戏
        /// </summary>
        public void CloseGame()
        {
            // Kills every process with that name. If Kill throws, for example because a process
            // has already exited or access is denied, the loop stops at that process.
            var processes = Process.GetProcessesByName(m_exeName).ToList();
                        
            foreach (var process in processes)
            {
                process.Kill();
            }
        }

        private void CheckGameIsRunning()
        {
            // b holds the running state seen on the previous poll, so notifications fire only on a
            // change: once when the game appears and once when it disappears.
            bool b = false;
            while(m_checkGameIsRunning)
            {
                if (GameIsRunning())
                {
                    if (!b)
                    {
                        // Running is set only on the notification object; the saved setting keeps
                        // its earlier state.
                        var notify = CreateStageNoti();
                        notify.state = EGameState.Running;
                        notify.Exec();
                        b = true;
                    }
                }
                else
                {
                    if (b)
                    {
                        // Sends the saved state again so listeners leave the Running display; the
                        // stored state did not change when the game started.
                        NotifyState();
                        b = false;
                        // BeginInvoke queues the restore on the UI thread without blocking the
                        // poll. The window is restored only if it is still minimised, the way Run
                        // leaves it.
                        Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            if (Application.Current.MainWindow.WindowState == WindowState.Minimized)
                            {
                                Application.Current.MainWindow.Width = UserSetting.defaultSetting.appWidth;
                                Application.Current.MainWindow.Height = UserSetting.defaultSetting.appHeight;
                                Application.Current.MainWindow.WindowState = WindowState.Normal;
                                Application.Current.MainWindow.ShowInTaskbar = true;

                                Application.Current.MainWindow.Show();
                                Application.Current.MainWindow.Activate();
                            }
                        }));
                        //给web发送退出游戏了
                        Singleton<MessageDispatcher>.Instance().SendMessage("GameExit", "");
                    }
                }
                // Poll interval: a start or exit is noticed up to about half a second late.
                Thread.Sleep(500);
            }
        }

        /// <summary>
        /// 游戏id
        /// </summary>
        public string id { get; private set; }
        /// <summary>
        /// 游戏名称
        /// </summary>
        public string name { get; private set; }

        /// <summary>
        /// Path.Combine returns m_setting.exePath unchanged when that value is a rooted path;
        /// otherwise it joins the value to the install folder.
        /// </summary>
        private string exePath
        {
            get
            {
                return Path.Combine(saveFolder,m_setting.exePath);
            }
        }

        /// <summary>
        /// 是否安装(游戏执行文件是否存在 存在才表示即将安装完毕)
        /// </summary>
        /// <returns></returns>
        public bool isInstalled
        {
            // Only the executable's existence is checked, so a folder with the exe but missing
            // other files still counts as installed.
            get { if (File.Exists(exePath)) { return true; } else return false; }
        }

        /// <summary>
        /// 本地游戏版本
        /// </summary>
        /// <returns></returns>
        public string localVersion => m_setting.version;
        /// <summary>
        /// 游戏状态
        /// </summary>

        public EGameState state => m_setting.gameState;

        /// <summary>
        /// 安装路径
        /// </summary>
        /// <returns></returns>
        public virtual string saveFolder
        {
            get
            {
                // An empty saved folder means the default install path from the launcher config,
                // turned into a full path.
                if (string.IsNullOrEmpty(m_setting.saveFolder))
                {
                    return AppUtils.GetFullPath(m_config.defaultInstallPath);
                }
                else
                {
                    return m_setting.saveFolder;
                }
            }
            set 
            {
                // Assigning saves the setting immediately, unlike most state changes here, which
                // wait for SaveSetting.
                m_setting.saveFolder = value;
                m_setting.Save();
            }
        }

        /// <summary>
        /// Checks the live process list on every read, while state reflects only the saved setting.
        /// </summary>
        public bool isRunning => GameIsRunning();

        /// <summary>
        /// Resets all per-install state before filling it, so nothing from an earlier run carries
        /// over. Afterwards m_config is fresh, m_localFileList holds files.lst or null,
        /// m_compressFile is empty, and the remote configs are refilled.
        /// </summary>
        protected async Task LoadRemoteFileList()
        {
            m_remoteConfig= null;
            m_listRemoteConfig.Clear();
            // The config is awaited first, so the cdn and version list used by the steps below are
            // current.
            m_config = await GetConfig();
            m_localFileList = null;
            m_compressFile = string.Empty;
            string nextVersion = "";
            try
            {
                // A missing or malformed files.lst is swallowed and leaves m_localFileList null,
                // which the next step treats as no local install.
                m_localFileList = JsonConvert.DeserializeObject<FileList>(File.ReadAllText(localFileListPath));
            }
            catch
            {

            }
            
            try
            {
                // With the local version set to "0", GetNewGameVersion finds no match unless "0"
                // is in gameVersionList. It then queues every listed version, so the full chain is
                // fetched.
                if (m_localFileList == null)
                {
                    // 如果本地没有游戏清单文件 设置本地版本为0 表示从大版本开始下载
                    m_setting.version = "0";
                    Logger.Info("安装游戏直接从大版本开始 localVersion = " + localVersion);
                }
                //设置游戏的大体 增量版本更新
                await GetNewGameVersionCfg();
            }
            catch (Exception e)
            {
                // Debugger.Break stops execution only when a debugger is attached; otherwise the
                // error goes straight to the log.
                if (Debugger.IsAttached) Debugger.Break();
                Logger.Exception(e, "LoadRemoteFileList");
                // Any failure while reading the version list or fetching remote configs surfaces
                // as DowloandFail; the original exception is only logged.
                throw new ErrorCodeException(EErrorCode.DowloandFail);
            }
        }

        /// <summary>
        /// Entry point for both install and update. It reloads configs and takes the patch path
        /// when files.lst was read, or the full download path otherwise. It then marks the game
        /// Installed at the newest fetched version, rewrites files.lst, and calls CheckUpgrade,
        /// which calls Setup again if a newer version still remains.
        /// </summary>
        public async Task Setup()
        {
            // Checks the real process list, not the saved state, so a game started outside the
            // launcher also blocks setup.
            if (isRunning)
            {
                throw new ErrorCodeException(EErrorCode.GameIsRunning);
            }
            
            // Fills m_config, m_localFileList and the remote configs, which the branch below and
            // the version update at the end depend on.
            await LoadRemoteFileList();

            // needLoadPatch stays true, and m_listRemoteConfig is created with the object and only
            // ever cleared, so the test below comes down to whether files.lst was read.
            bool needLoadPatch = true;
           
            if (m_localFileList != null && (m_remoteConfig !=null || m_listRemoteConfig!=null) && needLoadPatch)
            {
                // 补丁安装
                try
                {
                    // Patch path: only files whose name and MD5 differ from files.lst are fetched.
                    await LoadPatch();
                }
                catch (UserCancelException)
                {
                    Logger.Info("User Canle Download");
                    // A cancelled download is saved as PauseDownloading and Setup returns
                    // normally. The constructor keeps that state on the next launch even when the
                    // exe is missing.
                    m_setting.gameState = EGameState.PauseDownloading;
                    SaveSetting();
                    NotifyState();
                    return;
                }
                catch (WebException webExp)
                {
                    // Each failure type maps to its own error code. The original exception is
                    // logged, and only the code reaches the caller.
                    Logger.Exception(webExp, "");
                    throw new ErrorCodeException(EErrorCode.DownloadWebError);
                }
                catch (IOException e)
                {
                    // The two HResult values tested here are the ones logged under the disk-full
                    // tag and reported as GameHotterError; any other IO error becomes
                    // DownLoaderIOError.
                    if (e.HResult == -2147024857 || e.HResult == -2147024784)
                    {
                        if (Debugger.IsAttached) Debugger.Break();
                        Logger.Exception(e, "Setup diskFUll:");
                        throw new ErrorCodeException(EErrorCode.GameHotterError);
                    }
                    if (Debugger.IsAttached) Debugger.Break();
                    Logger.Exception(e, "Setup");
                    throw new ErrorCodeException(EErrorCode.DownLoaderIOError);
                }
                catch (FileVerifyException e)
                {
                    if (Debugger.IsAttached) Debugger.Break();
                    Logger.Exception(e, "Setup FileVerifyException");
                    throw new ErrorCodeException(EErrorCode.GameDownLoaderMD5Error);
                }
                catch (ErrorCodeException errorCodeExp)
                {
                    if (Debugger.IsAttached) Debugger.Break();
                    Logger.Exception(errorCodeExp, "Setup ErrorCodeException");
                    // An ErrorCodeException already carries a code, such as GameIsRunning from
                    // LoadPatch, so it is passed on instead of being replaced by the generic
                    // DowloandFail below.
                    throw errorCodeExp;
                }
                catch (Exception e)
                {
                    if (Debugger.IsAttached) Debugger.Break();
                    Logger.Exception(e, "Setup Exception");
                    throw new ErrorCodeException(EErrorCode.DowloandFail);
                }
            }
            else
            {
                // Full path: download either the archive or every file, then unpack. A cancel here
                // also ends Setup as a paused download.
                try
                {
                    // 游戏下载
                    await DownloadGame();
                }
                catch (UserCancelException)
                {
                    Logger.Info("User Canle Download");
                    m_setting.gameState = EGameState.PauseDownloading;
                    SaveSetting();
                    NotifyState();
                    return;
                }
                catch (WebException webExp)
                {
                    Logger.Exception(webExp, "setup WebException");
                    throw new ErrorCodeException(EErrorCode.DownloadWebError);
                }
                catch (IOException e)
                {
                    if (e.HResult == -2147024857 || e.HResult == -2147024784)
                    {
                        if (Debugger.IsAttached) Debugger.Break();
                        Logger.Exception(e, "Setup diskFull");
                        throw new ErrorCodeException(EErrorCode.GameHotterError);
                    }
                    if (Debugger.IsAttached) Debugger.Break();
                    Logger.Exception(e, "Setup");
                    throw new ErrorCodeException(EErrorCode.DownLoaderIOError);
                }
                catch (FileVerifyException e)
                {
                    if (Debugger.IsAttached) Debugger.Break();
                    Logger.Exception(e, "FileVerifyException");
                    throw new ErrorCodeException(EErrorCode.GameDownLoaderMD5Error);
                }
                catch (ErrorCodeException errorCodeExp)
                {
                    if (Debugger.IsAttached) Debugger.Break();
                    Logger.Exception(errorCodeExp, "Setup ErrorCodeException");
                    throw errorCodeExp;
                }
                catch (Exception e)
                {
                    if (Debugger.IsAttached) Debugger.Break();
                    Logger.Exception(e, "Setup Exception");
                    throw new ErrorCodeException(EErrorCode.DowloandFail);
                }

                // Runs only after a successful download. It does work only when DownloadGame set
                // m_compressFile.
                try
                {
                    // 游戏安装
                    await InnerSetupGame();
                }
                catch (ErrorCodeException errorCodeExp)
                {
                    if (Debugger.IsAttached) Debugger.Break();
                    Logger.Exception(errorCodeExp, "");
                    throw errorCodeExp;
                }
                catch (IOException e)
                {
                    if (e.HResult == -2147024857 || e.HResult == -2147024784)
                    {
                        if (Debugger.IsAttached) Debugger.Break();
                        Logger.Exception(e, "");
                        // During unpacking, the same two HResult values map to GameSetupOutOfSpace
                        // instead of the download-time code.
                        throw new ErrorCodeException(EErrorCode.GameSetupOutOfSpace);
                    }
                    if (Debugger.IsAttached) Debugger.Break();
                    Logger.Exception(e, "");
                    throw new ErrorCodeException(EErrorCode.DownLoaderIOError);
                }
                catch (InvalidCredentialException e)
                {
                    // InvalidCredentialException derives from AuthenticationException, so it has
                    // to be caught before it; both become GameSetupInsufficientPermissions.
                    if (Debugger.IsAttached) Debugger.Break();
                    Logger.Exception(e, "");
                    throw new ErrorCodeException(EErrorCode.GameSetupInsufficientPermissions);
                }
                catch (AuthenticationException e)
                {
                    if (Debugger.IsAttached) Debugger.Break();
                    Logger.Exception(e, "");
                    throw new ErrorCodeException(EErrorCode.GameSetupInsufficientPermissions);
                }
                catch (Exception e)
                {
                    // Any other setup failure puts the saved state back to Downloading. On the
                    // next launch the constructor turns that into PauseDownloading if the exe
                    // exists, or NotInstalled if it does not.
                    m_setting.gameState = EGameState.Downloading;
                    SaveSetting();
                    NotifyState();
                    if (Debugger.IsAttached) Debugger.Break();
                    Logger.Exception(e, "");

                    throw new ErrorCodeException(EErrorCode.SetupGameFail);
                }
            }

            // Success path for both branches. The version saved is the single config's, or else
            // the first list entry's, which is the newest because the list is built newest first.
            // Example: local 1.0 with the list [1.0,1.1,1.2] saves 1.2.
            m_setting.gameState = EGameState.Installed;
            if (m_remoteConfig != null)
            {
                m_setting.version = m_remoteConfig.version;
            }
            else if (m_listRemoteConfig != null && m_listRemoteConfig.Count > 0)
            {
                m_setting.version = m_listRemoteConfig[0].version;
            }
            // The exe path and process name are refreshed from the config, which may name a
            // different executable for the new version.
            m_setting.exePath = m_config.exePath;
            m_exeName = Path.GetFileNameWithoutExtension(m_setting.exePath);

            SaveSetting();
            NotifyState();
            // files.lst is rewritten after the setting is saved, so the next patch compares
            // against the files just installed.
            SaveRemoveFileList();

            // Cleared so that a later pass does not unpack the same archive again. CheckUpgrade
            // then compares the saved version with GetNextVersion. Example: saved 1.2 with the
            // list [1.0,1.1,1.2] gives 1.2, so it returns without another Setup.
            m_compressFile = null;

            // 检查游戏更新
            await CheckUpgrade();
        }
        /// <summary>
        /// 安装补丁
        /// </summary>
        /// <returns></returns>
        private async Task LoadPatch()
        {
            // Downloads changed files into a temp patch folder. Only after the whole task finishes
            // does it copy them into the install folder, delete the temp folder and rewrite
            // files.lst. The Running test reads the saved state; the live process check is done in
            // Setup.
            if (state == EGameState.Running)
            {
                throw new ErrorCodeException(EErrorCode.GameIsRunning);
            }
            List<VersionFile> needDownloadFiles = new List<VersionFile>();

            if(m_remoteConfig != null)
            {
                foreach (var remoteFile in m_remoteConfig.files)
                {
                    // A file is skipped only when files.lst has the same name with the same MD5.
                    // Example: a.dll listed with a different MD5 is fetched, while b.dll with an
                    // equal MD5 is not.
                    var localFile = m_localFileList.files.FirstOrDefault(x => x.fileName == remoteFile.fileName && x.md5 == remoteFile.md5);
                    if (localFile == null)
                    {
                        // The version is stored on the file object because the download address
                        // below is built from file.version.
                        remoteFile.version = m_remoteConfig.version;
                        needDownloadFiles.Add(remoteFile);
                    }
                }
            }
            else if (m_listRemoteConfig != null && m_listRemoteConfig.Count > 0)
            {
                // Flattens all fetched versions and stamps each file with its version, then keeps
                // one entry per file name. Since the configs are newest first, the newest copy
                // wins. Example: a.dll present in both 1.2 and 1.1 is fetched from Game/1.2/a.dll.
                List<VersionFile> listDownFiles = new List<VersionFile>();

                foreach (var remoteConfig in m_listRemoteConfig)
                {
                    Logger.Info("remoteConfig = " + remoteConfig.version);
                    foreach (var remoteFile in remoteConfig.files)
                    {
                        remoteFile.version = remoteConfig.version;
                        listDownFiles.Add(remoteFile);
                    }
                }
                listDownFiles = listDownFiles.GroupBy(x => x.fileName).Select(y => y.FirstOrDefault()).ToList();

                foreach (var remoteFile in listDownFiles)
                {
                    var localFile = m_localFileList.files.FirstOrDefault(x => x.fileName == remoteFile.fileName && x.md5 == remoteFile.md5);
                    if (localFile == null)
                    {
                        needDownloadFiles.Add(remoteFile);
                    }
                }
            }
            
            if (needDownloadFiles.Count > 0)
            {
                // Second pass by file name, so each temp path appears only once in the task.
                needDownloadFiles = needDownloadFiles.GroupBy(x => x.fileName).Select(y => y.FirstOrDefault()).ToList();

                DownloadTask downloadTask = new DownloadTask("Game_Patch");
                downloadTask.packages = needDownloadFiles.Select(file =>
                {
                    // The address is relative to the task's cdn, in the form
                    // Game/<version>/<fileName>. The target is in the temp patch folder, so the
                    // installed game is not touched if the download fails.
                    var p = new DownloadPackage
                    {
                        address = "Game/" + file.version + "/" + file.fileName,
                        fileName = LauncherConfig.tempDirectory + "/" + m_config.gameId + "/patch/" + file.fileName,
                        totalFileSize = file.fileSize,
                        md5 = file.md5,
                    };

                    if (file.chunks.Length > 0)
                    {
                        // Chunk ranges are inclusive: a chunk at start 0 with size 1024 becomes
                        // 0..1023, and the next, at start 1024, becomes 1024..2047.
                        p.chunks = file.chunks.Select(x => new Chunk(x.start, x.start + x.size - 1) { crc = x.crc }).ToArray();
                    }
                    return p;
                }).ToList();
                
                // Downloading is saved before the task starts. If the launcher closes
                // mid-download, the constructor turns this into PauseDownloading.
                m_setting.gameState = EGameState.Downloading;
                Logger.Info("EGameState.Downloading  !!!");
                SaveSetting();
                NotifyState();
               
                // 资源下载
                downloadTask.cdn = m_config.cdn;
                m_progressType = ProgressChangeNotify.EProgressType.DownloadPatch;
                // Detaching first prevents the handler from being attached twice. If StartTask
                // throws, the handler stays attached until the next download detaches it.
                DownloadManager.instance.downloadProgressChanged -= DownloandProgressChange;
                DownloadManager.instance.downloadProgressChanged += DownloandProgressChange;
                m_totalSize = downloadTask.packages.Sum(x => x.totalFileSize) * 1.01f;
                await DownloadManager.instance.StartTask(downloadTask);
                DownloadManager.instance.downloadProgressChanged -= DownloandProgressChange;


                // Copies into the install folder with overwrite, creating subfolders as needed;
                // files.lst is updated only after every copy succeeds.
                foreach (var file in needDownloadFiles)
                {
                    var sourceFile = LauncherConfig.tempDirectory + "/" + m_config.gameId + "/patch/" + file.fileName;
                    var destFile = saveFolder + "/" + file.fileName;
                    var dir = Path.GetDirectoryName(destFile);
                    if (Directory.Exists(dir) == false)
                    {
                        Directory.CreateDirectory(dir);
                    }
                    File.Copy(sourceFile, destFile, true);
                }

                try
                {
                    // A failure to delete the temp folder is only logged, because the files are
                    // already in place.
                    Directory.Delete(LauncherConfig.tempDirectory + "/" + m_config.gameId + "/patch", true);
                }
                catch (Exception e)
                {
                    Logger.Exception(e, "");
                }
            }
            
            
            // Also reached when nothing needed downloading, so files.lst is still brought up to
            // the remote version.
            SaveRemoveFileList();
        }
        /// <summary>
        /// 下载游戏
        /// </summary>
        /// <returns></returns>
        private async Task DownloadGame()
        {
            // Chooses between one archive (a single config that names a compressFile) and direct
            // per-file downloads into the install folder. It then sets the state to Downloading
            // and runs the task with progress attached. The config is reloaded here, so exePath
            // and cdn come from the latest load.
            if (state == EGameState.Running)
            {
                throw new ErrorCodeException(EErrorCode.GameIsRunning);
            }

            // 启动游戏之前重新加载配置
            m_config = await GetConfig();
            //需要保持launcheConfig和首页获取来的id一致
            m_exeName = Path.GetFileNameWithoutExtension(m_config.exePath);

            DownloadTask downloadTask;
            // Archive case: the zip is placed in this game's temp folder. m_compressFile keeps
            // that path so InnerSetupGame can find it.
            if (m_remoteConfig != null && m_remoteConfig.compressFile != null)
            {
                m_compressFile = LauncherConfig.tempDirectory + "/" + m_config.gameId + "/" + m_remoteConfig.compressFile.fileName;
                if (File.Exists(m_compressFile))
                {
                    Logger.Info("filelist.compressFile != null  已经下载成功");
                    // Returns before the state changes to Downloading. An archive already on disk
                    // from an earlier run is reused and unpacked without raising any progress.
                    return;
                }
                downloadTask = new DownloadTask("Game_ZIP");
                //压缩包
                downloadTask.packages = new List<DownloadPackage>();
                var pack = new DownloadPackage
                {
                    address = "Game/" + m_remoteConfig.compressFile.fileName,
                    fileName = m_compressFile,
                    totalFileSize = m_remoteConfig.compressFile.fileSize,
                    md5 = m_remoteConfig.compressFile.md5,
                };
                if (m_remoteConfig.compressFile.chunks.Length > 0)
                {
                    pack.chunks = m_remoteConfig.compressFile.chunks.Select(x => new Chunk(x.start, x.start + x.size - 1) { crc = x.crc }).ToArray();
                }
                m_compressFile = pack.fileName;
                downloadTask.packages.Add(pack);
            }
            else
            {
                // Per-file case: files go straight to their final place in the install folder, so
                // m_compressFile stays empty and InnerSetupGame has nothing to do.
                downloadTask = new DownloadTask("Game");
                if (m_remoteConfig != null)
                {
                    downloadTask.packages = m_remoteConfig.files.Select(file =>
                    {
                        // In single-config mode the address uses the launcher config's
                        // gameVersion, not the remote config's own version field.
                        var p = new DownloadPackage
                        {
                            address = "Game/" + m_config.gameVersion + "/" + file.fileName,
                            fileName = Path.Combine(saveFolder, file.fileName),
                            totalFileSize = file.fileSize,
                            md5 = file.md5,
                        };
                        if (file.chunks.Length > 0)
                        {
                            p.chunks = file.chunks.Select(x => new Chunk(x.start, x.start + x.size - 1) { crc = x.crc }).ToArray();
                        }
                        return p;

                    }).ToList();
                }
                else if (m_listRemoteConfig != null && m_listRemoteConfig.Count > 0)
                {
                    // Packages from every version are appended and deduplicated by target path
                    // after each config. Because configs run newest first, the package kept for
                    // each path comes from the newest version that lists it.
                    foreach (var remoteCfg in m_listRemoteConfig)
                    {
                        var packages = remoteCfg.files.Select(file =>
                        {
                            var p = new DownloadPackage
                            {
                                address = "Game/" + remoteCfg.version + "/" + file.fileName,
                                fileName = Path.Combine(saveFolder, file.fileName),
                                totalFileSize = file.fileSize,
                                md5 = file.md5,
                            };
                            if (file.chunks.Length > 0)
                            {
                                p.chunks = file.chunks.Select(x => new Chunk(x.start, x.start + x.size - 1) { crc = x.crc }).ToArray();
                            }
                            return p;

                        }).ToList();

                        downloadTask.packages.AddRange(packages);

                        downloadTask.packages = downloadTask.packages.GroupBy(x => x.fileName).Select(y => y.FirstOrDefault()).ToList();
                    }
                }

            }

            m_setting.gameState = EGameState.Downloading;
            Logger.Info("EGameState.Downloading  !!!");
            SaveSetting();
            NotifyState();
            
            // 资源下载
            downloadTask.cdn = m_config.cdn;
            // Tagged DowloadGame for both the archive and the per-file case.
            m_progressType = ProgressChangeNotify.EProgressType.DowloadGame;
            DownloadManager.instance.downloadProgressChanged -= DownloandProgressChange;
            DownloadManager.instance.downloadProgressChanged += DownloandProgressChange;
            m_totalSize = downloadTask.packages.Sum(x => x.totalFileSize) * 1.01f;
            await DownloadManager.instance.StartTask(downloadTask);
            DownloadManager.instance.downloadProgressChanged -= DownloandProgressChange;
        }

        /// <summary>
        /// Shared handler for all three download kinds. Received bytes are reported against
        /// m_totalSize, so the fraction stays just under 1 because of the 1.01 margin.
        /// </summary>
        protected void DownloandProgressChange(object sender, Star.StarDownloader.DownloadProgressChangedEventArgs e)
        {
            DispatchProgressNoti(m_progressType, e.receivedBytesSize, (long)m_totalSize, e.averageBytesPerSecondSpeed);
        }
        protected void DispatchProgressNoti(ProgressChangeNotify.EProgressType type, long current, long total, double speed = 0)
        {
            // The fraction is kept in the setting and sent with later state notifications, but is
            // not written to disk here. With a total of 0, the float division gives NaN or
            // infinity instead of throwing.
            var progress = (float)current / total;
            m_setting.progress = progress;
            ProgressChangeNotify.Notify(type, current, total, speed);
        }

        private async Task InnerSetupGame()
        {
            // Only the archive path does work. The state becomes Setuping, which the constructor
            // resets to NotInstalled if the launcher closes. The zip is unpacked into the install
            // folder on a pool thread and deleted, then the install script runs and files.lst is
            // rewritten.
            if (state == EGameState.Running)
            {
                throw new ErrorCodeException(EErrorCode.GameIsRunning);
            }

            if (!string.IsNullOrEmpty(m_compressFile))
            {
                m_setting.gameState = EGameState.Setuping;
                Logger.Info("安装游戏 ！！！！");
                SaveSetting();
                NotifyState();

                // Progress reports are throttled to one per second, plus the final one where
                // current equals total. The timestamp lives in the closure, so it persists between
                // calls.
                long m_lastProgressTime = Environment.TickCount;
                var progress = new Progress<(long,long)>(x =>
                {
                    if (Environment.TickCount - m_lastProgressTime > 1000 || x.Item1 == x.Item2)
                    {
                        m_lastProgressTime = Environment.TickCount;
                        new ProgressChangeNotify()
                        {
                            type = ProgressChangeNotify.EProgressType.SetupGame,
                            total = x.Item2,
                            current = x.Item1
                        }.Exec();
                    }
                });

                await Task.Run(() =>
                {
                    // A missing archive or any unpack error becomes SetupGameFail. The zip is
                    // deleted only after a successful unpack, so after a failure it stays for
                    // DownloadGame to reuse.
                    string zipFile = m_compressFile;
                    if (File.Exists(zipFile))
                    {
                        Logger.Info("UnZip:" + zipFile);
                        try
                        {
                            ZipUtility.UnZipDirectory(zipFile, saveFolder, progress);
                            File.Delete(zipFile);
                        }
                        catch (Exception e)
                        {
                            Logger.Exception(e, "");
                            throw new ErrorCodeException(EErrorCode.SetupGameFail);
                        }
                    }
                    else
                    {
                        throw new ErrorCodeException(EErrorCode.SetupGameFail);
                    }
                });
                // RunInstallScript reads m_remoteConfig, which is non-null here because
                // m_compressFile is only set on the single-config path.
                await RunInstallScript();

                SaveRemoveFileList();
            }
        }

        private async Task RunInstallScript()
        {
            // Feeds the script text line by line to a hidden cmd.exe whose working folder is the
            // install folder. The final exit line closes the shell so WaitForExit can return.
            if (!string.IsNullOrEmpty(m_remoteConfig.installScript))
            {
                await Task.Run(() =>
                {
                    var scriptLines = m_remoteConfig.installScript.Split('\n');
                    Process process = new Process();
                    process.StartInfo.RedirectStandardInput = true;
                    process.StartInfo.RedirectStandardOutput = true;
                    process.StartInfo.RedirectStandardError = true;
                    process.StartInfo.CreateNoWindow = true;
                    process.StartInfo.UseShellExecute = false;
                    process.StartInfo.WorkingDirectory = saveFolder;
                    process.StartInfo.FileName = "cmd.exe";
                    process.Start();

                    // Handlers are attached after Start but before asynchronous reading begins, so
                    // no output line is missed.
                    process.OutputDataReceived += (object sender, DataReceivedEventArgs e) =>
                    {
                        Logger.Info(e.Data);
                    };
                    process.ErrorDataReceived += (object sender, DataReceivedEventArgs e) =>
                    {
                        // 流结束时 Data 为 null，不是错误输出
                        if (e.Data == null) return;
                        // Any line on standard error is logged and ends the script by killing the
                        // shell. The exit code is not checked, so Setup still continues.
                        Logger.Error(e.Data);
                        try
                        {
                            process.Kill();
                        }
                        catch (Exception exp)
                        {
                            // 脚本可能已经自己退出
                            Logger.Exception(exp, "RunInstallScript");
                        }
                    };
                    // 读出输出与错误，否则管道写满后脚本会一直阻塞
                    process.BeginOutputReadLine();
                    process.BeginErrorReadLine();

                    foreach (var line in scriptLines)
                    {
                        process.StandardInput.WriteLine(line);
                    }
                    // Ends cmd.exe with the last command's exit code once all script lines have
                    // been written.
                    process.StandardInput.WriteLine("exit /B %ERRORLEVEL%");

                    process.WaitForExit();
                });
            }
        }

        /// <summary>
        /// Remote entries are added before local ones, and the GroupBy keeps the first entry per
        /// name. Remote records therefore replace local ones, while files known only locally stay
        /// listed. Example: local a.dll (md5 X) and c.dll, plus remote a.dll (md5 Y), give a.dll
        /// (Y) and c.dll.
        /// </summary>
        protected void SaveRemoveFileList()
        {
            FileList mergeFileList = new FileList();

            if (m_remoteConfig != null)
            {
                mergeFileList.files.AddRange(m_remoteConfig.files);
                mergeFileList.version = m_remoteConfig.version;
            }
            else if (m_listRemoteConfig != null && m_listRemoteConfig.Count > 0)
            {
                foreach (var remoteCfg in m_listRemoteConfig)
                {
                    mergeFileList.files.AddRange(remoteCfg.files);
                }
                // In list mode the merged version is the newest config's version.
                mergeFileList.version = m_listRemoteConfig[0].version;
            }

            if (m_localFileList != null)
            {
                mergeFileList.files.AddRange(m_localFileList.files);
            }
            
            mergeFileList.files = mergeFileList.files.GroupBy(x => x.fileName).Select(y => y.FirstOrDefault()).ToList();
            File.WriteAllText(localFileListPath, JsonConvert.SerializeObject(mergeFileList));
            // The in-memory list is replaced too, so later comparisons in this session use the
            // merged list without reading the file again.
            m_localFileList = mergeFileList;
        }

        /// <summary>
        /// 保存当前信息到设置
        /// </summary>
        public void SaveSetting()
        {
            m_setting.Save();
        }

        /// <summary>
        /// 游戏启动
        /// </summary>
        /// <param name="args">json 格式启动参数</param>
        /// <returns></returns>
        public async Task Run(string args)
        {
            // Refuses to start when the executable is missing or the game is already running. It
            // then merges extraArgs into the JSON arguments, launches the game, and hides the
            // launcher; the poll restores the launcher when the game exits.
            if (!File.Exists(exePath))
            {
                Logger.Error("游戏执行文件未找到  exePath = " + exePath);
                throw new ErrorCodeException(EErrorCode.GameNotInstalled);
            }
            // The process name is taken from the setting again, because Setup may have changed
            // exePath.
            m_exeName = Path.GetFileNameWithoutExtension(m_setting.exePath);
            if (isRunning)
            {
                throw new ErrorCodeException(EErrorCode.GameIsRunning);
            }
            try
            {
                // 给解析好的json添加客户端凭证参数
                var json = JObject.Parse(args);
                // Each extra argument goes into the "data" object and replaces a key of the same
                // name. If args is not JSON or has no "data" object, the exception is swallowed
                // and args are passed on unchanged.
                foreach (var item in extraArgs.Properties())
                {
                    if (((JObject)json["data"]).ContainsKey(item.Name))
                    {
                        Logger.Info("argsjson 已存在key ：" + item.Name);
                        ((JObject)json["data"])[item.Name] = item.Value;
                    }
                    else
                    {
                        ((JObject)json["data"]).Add(item.Name, item.Value);
                    }
                }
                args = JsonConvert.SerializeObject(json);
            }
            catch (Exception e)
            {
            }

            try
            {
                //启动游戏初始化进度条

                var notify = CreateStageNoti();
                // Running is announced before the process starts; the poll sends its own Running
                // notice when it first sees the process.
                notify.state = EGameState.Running;
                notify.Exec();

                Process process = new Process();
                Logger.Info("启动游戏:" + exePath);
                process.StartInfo.FileName = exePath;
                // The whole argument string is URL-encoded as UTF-8 and wrapped in quotes, so the
                // game receives it as one argument. Example: {"a":1} becomes "%7b%22a%22%3a1%7d".
                process.StartInfo.Arguments = "\"" + HttpUtility.UrlEncode(args, Encoding.UTF8) + "\"";
                process.StartInfo.UseShellExecute = true;
                process.StartInfo.CreateNoWindow = true;

                process.Start();
                Logger.Error("open_game");
                // Blocks until the game's main window is ready for input. It throws for a process
                // without a graphical interface, and the catch turns that into RunGameFail.
                process.WaitForInputIdle();
            }
            catch (Exception e)
            {
                Logger.Exception(e, "");
                throw new ErrorCodeException(EErrorCode.RunGameFail);
            }

            // Minimises the launcher and hides it from the taskbar on the UI thread;
            // CheckGameIsRunning restores it when the game exits.
            await Application.Current.Dispatcher.InvokeAsync(() =>
            {
                Application.Current.MainWindow.WindowState = WindowState.Minimized;
                Application.Current.MainWindow.ShowInTaskbar = false;
            });
        }

        /// <summary>
        /// 游戏升级
        /// </summary>
        /// <returns></returns>
        public async Task Upgrade()
        {
            // Uses the config from the last load, not a fresh one. GameIsNewest is thrown when
            // GetNextVersion yields the local version or nothing.
            string nextVersion = GetNextVersion();
            if (nextVersion == localVersion || string.IsNullOrEmpty(nextVersion))
            {
                throw new ErrorCodeException(EErrorCode.GameIsNewest);
            }

            // Other parts of the launcher are told the upgrade is starting before Setup runs.
            Singleton<MessageDispatcher>.Instance().SendMessage("UpgradeGame", "");

            await Setup();
        }

        // 检测安装路径 本地版本是否正确 判断游戏是否需要更新
        public async Task CheckUpgrade()
        {
            // Same test as Upgrade, but being up to date is a normal return rather than an error,
            // which lets Setup call it at its end.
            string nextVersion = GetNextVersion();
            if (nextVersion == localVersion || string.IsNullOrEmpty(nextVersion))
            {
                Logger.Info("已经是最新了 nextVersion = " + nextVersion + " & localVersion = " + localVersion);
                return;
            }
            else
            {
                Logger.Info("需要更新 nextVersion = " + nextVersion + " & localVersion = " + localVersion);
                await Setup();
            }
        }


        /// <summary>
        /// Snapshot of the saved setting plus the remote version: the single config's, else the
        /// newest list entry's, else an empty string.
        /// </summary>
        private GameStateNotify CreateStageNoti()
        {
            return new GameStateNotify
            {
                id = m_setting.id,
                name = name,
                version = m_setting.version,
                progress = m_setting.progress,
                state = m_setting.gameState,
                cdnVersion = m_remoteConfig != null ? m_remoteConfig.version : ((m_listRemoteConfig!=null && m_listRemoteConfig.Count>0)? m_listRemoteConfig[0].version :"")
            };
        }

        /// <summary>
        /// Most callers here do not await it, so the notification runs alongside the steps that
        /// follow.
        /// </summary>
        public async Task NotifyState()
        {
            await CreateStageNoti().Exec();
        }

        public void Dispose()
        {
            // The poll stops after its current sleep; nothing else is released here.
            m_checkGameIsRunning = false;
        }

        /// <summary>
        /// Estimates the bytes still to fetch without downloading anything. It reloads the config
        /// and files.lst, fetches the remote configs, and sums either the full size (no files.lst)
        /// or the unsaved part of each changed file. Errors while reading files.lst or fetching
        /// configs are swallowed. m_remoteConfig is not cleared first, so a value from an earlier
        /// load is still checked before the list.
        /// </summary>
        public async Task<long> GetPatchSize()
        {
            m_config = await GetConfig();
            try
            {
                // Unlike LoadRemoteFileList, the earlier m_localFileList is not reset first, so a
                // failed read keeps the list from a previous load.
                m_localFileList = JsonConvert.DeserializeObject<FileList>(File.ReadAllText(localFileListPath));
            }
            catch
            {
            }

            long fileSize = 0;
            try
            {
                await GetNewGameVersionCfg();
            }
            catch
            {
            }
            if (m_remoteConfig != null)
            {
                if (m_localFileList == null)
                {
                    // With no files.lst, the archive size is used if the config names an archive;
                    // otherwise the sum of all file sizes is used.
                    fileSize += m_remoteConfig.compressFile?.fileSize ?? m_remoteConfig.files.Sum(x => x.fileSize);
                    return fileSize;
                }

                List<VersionFile> needDownloadFiles = new List<VersionFile>();
                foreach (var remoteFile in m_remoteConfig.files)
                {
                    var localFile = m_localFileList.files.FirstOrDefault(x => x.fileName == remoteFile.fileName && x.md5 == remoteFile.md5);
                    if (localFile == null)
                    {
                        needDownloadFiles.Add(remoteFile);
                    }
                }

                // Packages are built exactly as in LoadPatch, so their temp paths match any partly
                // downloaded patch files.
                DownloadTask downloadTask = new DownloadTask("Game_Patch");
                downloadTask.packages = needDownloadFiles.Select(file =>
                {
                    var p = new DownloadPackage
                    {
                        address = "Game/" + m_remoteConfig.version + "/" + file.fileName,
                        fileName = LauncherConfig.tempDirectory + "/" + m_config.gameId + "/patch/" + file.fileName,
                        totalFileSize = file.fileSize,
                        md5 = file.md5,
                    };

                    if (file.chunks.Length > 0)
                    {
                        p.chunks = file.chunks.Select(x => new Chunk(x.start, x.start + x.size - 1) { crc = x.crc }).ToArray();
                    }
                    return p;
                }).ToList();
                // After MergeCache, each package not marked complete adds its unsaved bytes.
                // Example: a 1000-byte file with saveProgress 0.25 adds 1000 - 250 = 750.
                downloadTask.MergeCache();
                foreach (var pack in downloadTask.packages)
                {
                    if (pack.isSaveComplete == false)
                    {
                        fileSize += pack.totalFileSize - (long)(pack.totalFileSize * pack.saveProgress);
                    }
                }
            }
            else if (m_listRemoteConfig != null && m_listRemoteConfig.Count > 0)
            {
                List<VersionFile> listDownFiles = new List<VersionFile>();

                foreach (var remoteConfig in m_listRemoteConfig)
                {
                    foreach (var remoteFile in remoteConfig.files)
                    {
                        remoteFile.version = remoteConfig.version;
                        listDownFiles.Add(remoteFile);
                    }
                }
                listDownFiles = listDownFiles.GroupBy(x => x.fileName).Select(y => y.FirstOrDefault()).ToList();


                // With no files.lst, every deduplicated file counts at full size; list mode does
                // not consider an archive.
                if (m_localFileList == null)
                {
                    foreach (var remoteCfg in listDownFiles)
                    {
                        fileSize += remoteCfg.fileSize;
                    }
                    return fileSize;
                }

                List<VersionFile> needDownloadFiles = new List<VersionFile>();
                foreach (var remoteFile in listDownFiles)
                {
                    var localFile = m_localFileList.files.FirstOrDefault(x => x.fileName == remoteFile.fileName && x.md5 == remoteFile.md5);
                    if (localFile == null)
                    {
                        needDownloadFiles.Add(remoteFile);
                    }
                }
                
                needDownloadFiles = needDownloadFiles.GroupBy(x => x.fileName).Select(y => y.FirstOrDefault()).ToList();

                DownloadTask downloadTask = new DownloadTask("Game_Patch");
                downloadTask.packages = needDownloadFiles.Select(file =>
                {
                    var pack = new DownloadPackage
                    {
                        address = "Game/" + file.version + "/" + file.fileName,
                        fileName = LauncherConfig.tempDirectory + "/" + m_config.gameId + "/patch/" + file.fileName,
                        totalFileSize = file.fileSize,
                        md5 = file.md5,
                    };

                    if (file.chunks.Length > 0)
                    {
                        pack.chunks = file.chunks.Select(x => new Chunk(x.start, x.start + x.size - 1) { crc = x.crc }).ToArray();
                    }
                    return pack;
                }).ToList();
                downloadTask.MergeCache();
                foreach (var pack in downloadTask.packages)
                {
                    if (pack.isSaveComplete == false)
                    {
                        fileSize += pack.totalFileSize - (long)(pack.totalFileSize * pack.saveProgress);
                    }
                }
            }
            

            return fileSize;
        }

        /// <summary>
        /// Public entry: checks the live process list, then always asks for a full size and MD5
        /// check.
        /// </summary>
        public virtual async Task<ERepaireResult> Repaire()
        {
            if (isRunning)
            {
                throw new ErrorCodeException(EErrorCode.GameIsRunning);
            }
            return await Repaire(true);
        }

        /// <summary>
        /// Works out which files are missing or wrong and downloads them to a temp repaire folder.
        /// It then copies them over the install and marks the game Installed at the newest fetched
        /// version.
        /// </summary>
        protected virtual async Task<ERepaireResult> Repaire(bool checkFile = true)
        {
            if (state == EGameState.Running)
            {
                throw new ErrorCodeException(EErrorCode.GameIsRunning);
            }
            if (state == EGameState.NotInstalled)
            {
                throw new ErrorCodeException(EErrorCode.GameNotInstalled);
            }
            //先设置成本地版本为0 相当于 重装
            m_setting.version = "0";
            // With the version at "0", GetNewGameVersion queues every listed version unless "0" is
            // in the list, so the check covers the whole chain. On failure the in-memory version
            // stays "0" and is written to disk by the next save.
            try
            {
                await LoadRemoteFileList();

                // One lock guards both the progress counter and needDownloadFiles, because the
                // file checks run in parallel.
                object lockedObj = new object();
                List<VersionFile> needDownloadFiles = new List<VersionFile>();
                if (m_remoteConfig != null)
                {
                    // Files are checked in parallel with PLINQ, so the order in which they are
                    // added to needDownloadFiles can differ between runs.
                    long total = m_remoteConfig.files.Length;
                    long current = 0;
                    m_remoteConfig.files.AsParallel().ForAll(versionFile =>
                    {
                        lock (lockedObj)
                        {
                            // The counter counts files whose check has started, not finished, so
                            // progress can reach total while the last checks are still running.
                            DispatchProgressNoti(ProgressChangeNotify.EProgressType.RepairCheckGame, ++current, total);
                        }

                        bool needDownLoad = false;
                        var localFilename = Path.Combine(saveFolder, versionFile.fileName);
                        if (File.Exists(localFilename) == false)
                        {
                            needDownLoad = true;
                        }
                        else
                        {
                            // With checkFile true, size is compared first, and MD5 is computed
                            // only if the sizes match. With checkFile false, files.lst is trusted
                            // and only its recorded MD5 is compared, which needs m_localFileList
                            // to be non-null.
                            if (checkFile)
                            {
                                FileInfo fileInfo = new FileInfo(localFilename);
                                if (fileInfo.Length != versionFile.fileSize || (HashUtils.ComputeMD5(localFilename) != versionFile.md5))
                                {
                                    needDownLoad = true;
                                }
                            }
                            else
                            {
                                var localFile = m_localFileList.files.FirstOrDefault(x => x.fileName == versionFile.fileName);
                                if (localFile == null || (localFile.md5 != versionFile.md5))
                                {
                                    needDownLoad = true;
                                }
                            }

                        }
                        if (needDownLoad)
                        {
                            lock (lockedObj)
                            {
                                // Stamped with the version so that the address below points at
                                // that version's folder.
                                versionFile.version = m_remoteConfig.version;
                                needDownloadFiles.Add(versionFile);
                            }
                        }
                    });
                }
                else if (m_listRemoteConfig != null && m_listRemoteConfig.Count > 0)
                {
                    List<VersionFile> remoteCfgFile = new List<VersionFile>();

                    foreach (var remoteCfg in m_listRemoteConfig)
                    {
                        foreach (var file in remoteCfg.files)
                        {
                            file.version = remoteCfg.version;
                            remoteCfgFile.Add(file);
                        }
                    }
                    // The newest copy per file name is kept, as in LoadPatch.
                    remoteCfgFile = remoteCfgFile.GroupBy(x => x.fileName).Select(y => y.FirstOrDefault()).ToList();

                    long total = remoteCfgFile.Count;
                    long current = 0;
                    remoteCfgFile.AsParallel().ForAll(versionFile =>
                    {
                        lock (lockedObj)
                        {
                            DispatchProgressNoti(ProgressChangeNotify.EProgressType.RepairCheckGame, ++current, total);
                        }

                        bool needDownLoad = false;
                        var localFilename = Path.Combine(saveFolder, versionFile.fileName);
                        if (File.Exists(localFilename) == false)
                        {
                            needDownLoad = true;
                        }
                        else
                        {
                            if (checkFile)
                            {
                                FileInfo fileInfo = new FileInfo(localFilename);
                                if (fileInfo.Length != versionFile.fileSize || (HashUtils.ComputeMD5(localFilename) != versionFile.md5))
                                {
                                    needDownLoad = true;
                                }
                            }
                            else
                            {
                                var localFile = m_localFileList.files.FirstOrDefault(x => x.fileName == versionFile.fileName);
                                if (localFile == null || (localFile.md5 != versionFile.md5))
                                {
                                    needDownLoad = true;
                                }
                            }

                        }
                        if (needDownLoad)
                        {
                            lock (lockedObj)
                            {
                                needDownloadFiles.Add(versionFile);
                            }
                        }
                    });
                }




                // Nothing is downloaded when every file checks out, but state, version and
                // files.lst are still updated below.
                if (needDownloadFiles.Count > 0)
                {
                    DownloadTask downloadTask = new DownloadTask("Game_Repaire");
                    downloadTask.packages = needDownloadFiles.Select(file =>
                    {
                        // Files go to a temp repaire folder and replace the installed copies only
                        // after the whole task finishes.
                        var p = new DownloadPackage
                        {
                            address = "Game/" + file.version + "/" + file.fileName,
                            fileName = LauncherConfig.tempDirectory + "/" + m_config.gameId + "/repaire/" + file.fileName,
                            totalFileSize = file.fileSize,
                            md5 = file.md5,
                        };

                        if (file.chunks.Length > 0)
                        {
                            p.chunks = file.chunks.Select(x => new Chunk(x.start, x.start + x.size - 1) { crc = x.crc }).ToArray();
                        }
                        return p;
                    }).ToList();

                    m_setting.gameState = EGameState.Repairing;

                    Logger.Info("EGameState.Repairing  !!!");
                    
                    SaveSetting();
                    NotifyState();
                    downloadTask.cdn = m_config.cdn;

                    m_progressType = ProgressChangeNotify.EProgressType.RepairDownloadGame;
                    DownloadManager.instance.downloadProgressChanged -= DownloandProgressChange;
                    DownloadManager.instance.downloadProgressChanged += DownloandProgressChange;
                    m_totalSize = downloadTask.packages.Sum(x => x.totalFileSize) * 1.01f;
                    await DownloadManager.instance.StartTask(downloadTask);
                    DownloadManager.instance.downloadProgressChanged -= DownloandProgressChange;

                    // Copies overwrite the installed files, creating folders as needed.
                    foreach (var file in needDownloadFiles)
                    {
                        var sourceFile = LauncherConfig.tempDirectory + "/" + m_config.gameId + "/repaire/" + file.fileName;
                        var destFile = saveFolder + "/" + file.fileName;
                        var dir = Path.GetDirectoryName(destFile);
                        if (Directory.Exists(dir) == false)
                        {
                            Directory.CreateDirectory(dir);
                        }
                        File.Copy(sourceFile, destFile, true);
                    }

                    try
                    {
                        // A failure to clean up the temp folder is only logged.
                        Directory.Delete(LauncherConfig.tempDirectory + "/" + m_config.gameId + "/repaire", true);
                    }
                    catch (Exception e)
                    {
                        Logger.Exception(e, "");
                    }
                }

                // Installed is set only in memory here; SaveSetting below writes it together with
                // the new version.
                m_setting.gameState = EGameState.Installed;

                // files.lst is rebuilt from the remote configs, so it matches the files just
                // verified or replaced.
                SaveRemoveFileList();

                //设置大版本或者增量版本
                if (m_remoteConfig != null)
                {
                    m_setting.version = m_remoteConfig.version;
                }
                else if (m_listRemoteConfig != null && m_listRemoteConfig.Count > 0)
                {
                    m_setting.version = m_listRemoteConfig[0].version;
                }
                
                SaveSetting();
                NotifyState();

                return ERepaireResult.Completed;
            }
            catch (WebException webExp)
            {
                // WebException becomes DownloadWebError. Every other failure, including a user
                // cancel and error codes thrown by LoadRemoteFileList, becomes UndefinedError.
                Logger.Exception(webExp, "");
                throw new ErrorCodeException(EErrorCode.DownloadWebError);
            }
            catch (Exception e)
            {
                Logger.Exception(e, "");
                throw new ErrorCodeException(EErrorCode.UndefinedError);
            }
        }

        /// <summary>
        /// Points the game at a folder the user chose. For a first download, or when isFirst is
        /// set, the folder is only recorded and the game is marked NotInstalled. Otherwise the
        /// folder must already hold an install, and its version is read from its files.lst.
        /// </summary>
        public virtual void SetSaveFolder(string folder, bool isFirst)
        {
            if (!Directory.Exists(folder))
            {
                Logger.Error(folder + " not found");
                throw new ErrorCodeException(EErrorCode.FolderNotFound);
            }

            // IsFirstDownload tests the previously saved folder, not the folder passed in.
            if (IsFirstDownload() || isFirst)
            {
                m_setting.saveFolder = folder;
                m_setting.gameState = EGameState.NotInstalled;
                m_setting.Save();
                NotifyState();
                return ;
            }
            else
            {
                // Both files.lst and the executable must exist before the folder is accepted as an
                // existing install.
                var flist = folder + "/files.lst";
                if (!File.Exists(flist))
                {
                    Logger.Error(flist + " not found");
                    throw new ErrorCodeException(EErrorCode.FolderNotValid);
                }
                var exeFile = Path.Combine(folder,m_setting.exePath);
                if (!File.Exists(exeFile))
                {
                    Logger.Error(exeFile + " not found");
                    throw new ErrorCodeException(EErrorCode.FolderNotValid);
                }
                try
                {
                    FileList flistContent = JsonConvert.DeserializeObject<FileList>(File.ReadAllText(folder + "/files.lst"));
                    m_setting.version = flistContent.version;
                    m_setting.saveFolder = folder;
                    // A version that differs from the config's gameVersion gives NewVersion.
                    // Example: files.lst at 1.1 with a config at 1.2.
                    if (m_config.gameVersion != m_setting.version)
                    {
                        m_setting.gameState = EGameState.NewVersion;
                    }
                    else
                    {
                        m_setting.gameState = EGameState.Installed;
                    }
                    m_setting.Save();
                    NotifyState();
                    return;
                }
                catch (Exception e)
                {
                    // An unreadable or malformed files.lst is also reported as FolderNotValid.
                    Logger.Exception(e, "");
                    throw new ErrorCodeException(EErrorCode.FolderNotValid);
                }
            }
        }

        /// <summary>
        /// Overridable entry point; here a full update is the same as Setup, which picks the patch
        /// or the full download path itself.
        /// </summary>
        public virtual async Task FullUpdate()
        {
            await Setup();
        }

        public bool IsFirstDownload()
        {
            // True when there is no setting, when the saved folder does not exist (an empty or
            // null path counts as not existing), or when it holds no files and no subfolders.
            if (m_setting == null)
                return true;
            if (Directory.Exists(m_setting.saveFolder) == false)
                return true;
            return Directory.GetDirectories(m_setting.saveFolder).Length == 0 && Directory.GetFiles(m_setting.saveFolder).Length == 0;
        }

        /// <summary>
        /// Overridable source of the launcher config; each call loads it again through
        /// UpgradeManager.
        /// </summary>
        public virtual async Task<LauncherConfig> GetConfig()
        {
            LauncherConfig config = await UpgradeManager.instance.LoadConfig();
            return config;
        }
        /// <summary>
        /// Returns the version that comes right after the local one in gameVersionList. Walking
        /// from the end, each non-matching entry overwrites the result until the local version is
        /// met. Example: [1.0,1.1,1.2] with local 1.0 sets 1.2, then 1.1, then matches, giving 1.1.
        /// Local 1.2 matches at once and returns 1.2, which callers read as up to date. A local
        /// version missing from the list, or having no list, gives gameVersion.
        /// </summary>
        private string GetNextVersion()
        {
            string nextVersion = "";
            if (m_config.gameVersionList != null && m_config.gameVersionList.Count > 0)
            {
                //大版本
                nextVersion = m_config.gameVersionList[m_config.gameVersionList.Count - 1];
                //增量包
                //倒叙增量
                var b = false;
                for (int i = m_config.gameVersionList.Count - 1; i >= 0; i--)
                {
                    if (m_config.gameVersionList[i].Equals(localVersion) == false)
                    {
                        nextVersion = m_config.gameVersionList[i];
                    }
                    else
                    {
                        b = true;
                        break;
                    }
                }
                if (!b)
                {
                    //如果没找到说明本地版本还是有问题 应该让他重新安装
                    nextVersion = m_config.gameVersion;
                }
            }
            else
            {
                nextVersion = m_config.gameVersion;
            }


            return nextVersion;
        }

        /// <summary>
        /// Collects, newest first, every listed version after the local one. Example: [1.0,1.1,1.2]
        /// with local 1.0 gives [1.2,1.1]. Local 1.2 collects nothing, so 1.2 is added back to
        /// fetch it again, and a local version not in the list gives all three. With no list,
        /// m_listGameVersion stays empty.
        /// </summary>
        public void GetNewGameVersion()
        {
            m_listGameVersion.Clear();
            if (m_config.gameVersionList != null && m_config.gameVersionList.Count > 0)
            {
                //增量包 倒叙
                for (int i = m_config.gameVersionList.Count - 1; i >= 0; i--)
                {
                    if (m_config.gameVersionList[i].Equals(localVersion) == false)
                    {
                        m_listGameVersion.Add(m_config.gameVersionList[i]);
                    }
                    else
                    {
                        break;
                    }
                }
                if (m_listGameVersion.Count == 0)
                {
                    //如果没找到说明本地版本还是有问题 应该让他重新安装
                    m_listGameVersion.Add(m_config.gameVersionList[m_config.gameVersionList.Count - 1]);
                }
            }
        }

        /// <summary>
        /// 获取拉取远端配置文件
        /// </summary>
        /// <returns></returns>
        public async Task GetNewGameVersionCfg()
        {
            // Each remote config is fetched from Game/filelst_<version>.json under the cdn, in the
            // same newest-first order. A failing fetch ends the loop and keeps the configs already
            // added.
            GetNewGameVersion();
            m_listRemoteConfig.Clear();

            if (m_listGameVersion != null && m_listGameVersion.Count > 0)
            {
                foreach (var gameVersion in m_listGameVersion)
                {
                    var filelist = await WebUtil.LoadWebJsonConfigAsync<GameVersionConfig>(m_config.cdn, "Game/filelst_" + gameVersion + ".json", true);
                    m_listRemoteConfig.Add(filelist);
                }
            }
            else
            {
                var filelist = await WebUtil.LoadWebJsonConfigAsync<GameVersionConfig>(m_config.cdn, "Game/filelst_" + m_config.gameVersion + ".json", true);
                // Used only when there is no version list. The other branch does not clear
                // m_remoteConfig, so callers that need a clean state clear it first, as
                // LoadRemoteFileList does.
                m_remoteConfig = filelist;
            }
        }

        public async Task DeleteGame()
        {
            if (isRunning)
            {
                throw new ErrorCodeException(EErrorCode.GameIsRunning);
            }

            // saveFolder falls back to the default path, so the default install folder can be
            // removed here. A folder is deleted recursively, and a plain file at that path is
            // deleted as a file. The state becomes NotInstalled only when something was deleted.
            if (!string.IsNullOrEmpty(saveFolder) && (File.Exists(saveFolder) || Directory.Exists(saveFolder)))
            {
                FileAttributes attr = File.GetAttributes(saveFolder);
                if ((attr & FileAttributes.Directory) == FileAttributes.Directory)
                {
                    Directory.Delete(saveFolder, true);
                }
                else
                {
                    File.Delete(saveFolder);
                }

                m_setting.gameState = EGameState.NotInstalled;
                m_setting.progress = 0f;
                m_setting.Save();
                NotifyState();
            }

            // Keeps the method asynchronous; the deletion above runs synchronously before this
            // point.
            await Task.Yield();
        }

        /// <summary>
        /// 游戏启动附加额外参数 一般第三方sdk用
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public void AddRunGameArgs(String args)
        {
            // Merges every top-level property of args into extraArgs, with a later value replacing
            // an earlier one of the same key. Input that is not a JSON object is logged and
            // ignored. The merged values are applied on the next Run.
            try
            {
                // 给解析好的json添加客户端凭证参数
                var json = JObject.Parse(args);
                if (json != null)
                {
                    foreach (var item in json.Properties())
                    {
                        Logger.Info("add args key ：" + item.Name);
                        if (extraArgs.ContainsKey(item.Name))
                        {
                            Logger.Info("extraArgs 已存在key ：" + item.Name);
                            extraArgs[item.Name] = item.Value;
                        }
                        else
                        {
                            extraArgs.Add(item.Name, item.Value);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error("AddRunGameArgs fail:" + e.Message);
            }
        }
    }
}
