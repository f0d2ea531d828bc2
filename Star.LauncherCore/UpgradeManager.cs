/*
 * Drives the launcher's startup and self-update. Init runs first: it swaps in a staged
 * Updater.exe, fills in user settings, stores the config and registers the game. InitAfter then
 * applies the auto-run setting. Upgrade loads version.json from the CDN list. It compares
 * launcherVersion with the saved one, downloads only files whose MD5 differs into the temp Update
 * folder, and records their names. Reboot then hands over to Updater.exe and shuts the application
 * down. Download progress reaches the UI through throttled ProgressChangeNotify messages.
 */
using Star.LauncherCore;
using Star.Reporting.Core;
using Star.StarDownloader;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace Star.LauncherCore {
    public class UpgradeManager {
        private LauncherConfig m_config;
        public event System.Action clientInitedAction;

        /// <summary>
        /// Only raises clientInitedAction for subscribers; it does no work of its own.
        /// </summary>
        public void ClientInit()
        {
            
            clientInitedAction?.Invoke();
        }

        public RuntimeAssetThumbnail m_rthumbnail;
        private UpgradeManager() {
            s_applicationLocation = Application.ResourceAssembly.Location;
        }

        private static UpgradeManager s_instance;
        /// <summary>
        /// Created on first access; the private constructor prevents other instances.
        /// </summary>
        public static UpgradeManager instance
        {
            get
            {
                if(s_instance == null)
                {
                    s_instance = new UpgradeManager();
                }
                return s_instance;
            }
        }

        public LauncherConfig config => m_config;

        private static string s_applicationLocation;

        public async Task<LauncherConfig> LoadConfig() {
            // ConfigureAwait(false) means code after awaiting this may run off the UI thread; a
            // random query argument defeats caching.
            LauncherConfig config = await WebUtil.LoadWebJsonConfigAsync<LauncherConfig>(ApplicationConfig.config.cdn, "version.json", true).ConfigureAwait(false);
            return config;
        }

        private string updateFolder => Path.Combine(LauncherConfig.tempDirectory, "Update");

        /// <summary>
        /// Resolved against the process's current directory, not the application base directory.
        /// </summary>
        private string updaterExe => Path.GetFullPath("Updater.exe");

        private string updateFileList => Path.Combine(LauncherConfig.tempDirectory, "updateFileList.json");

        /// <summary>
        /// Passes this process id to the updater, then shuts down through the dispatcher because
        /// the caller may not be on the UI thread.
        /// </summary>
        public async Task Reboot() {
            var process = new Process();
            process.StartInfo.FileName = updaterExe;
            process.StartInfo.Arguments = Process.GetCurrentProcess().Id.ToString();
            process.StartInfo.UseShellExecute = true;
            process.StartInfo.CreateNoWindow = true;
            process.Start();

            await Application.Current.Dispatcher.InvokeAsync(() => {
                Application.Current.Shutdown();
            });
        }

        private string localFileListPath => Path.GetFullPath("filelist.bin");
        private List<VersionFile> m_localFiles;

        /// <summary>
        /// Sums fileSize of each listed file that is missing or whose MD5 differs. Files 100
        /// (matching) and 200 (changed) give 200. Returns 0 when the remote and saved versions are
        /// equal.
        /// </summary>
        public async Task<long> GetPatchSize() {
            var config = await LoadConfig();
            if(config.launcherVersion != UserSetting.defaultSetting.launcherVersion) {
                var filelist = await WebUtil.LoadWebJsonConfigAsync<GameVersionConfig>(config.cdn, "Launcher/filelst_" + config.launcherVersion + ".json", true);
                long size = filelist.files.Select(
                    (file) => {
                        string fileName = Path.GetFullPath(file.fileName);
                        string md5 = "";
                        try {
                            // A failed hash, such as for a missing file, leaves md5 empty, so the
                            // file counts as needing download.
                            md5 = HashUtils.ComputeMD5(fileName);
                        }
                        catch {
                        }

                        if(File.Exists(fileName) && md5 == file.md5) {
                            return 0L;
                        }
                        return file.fileSize;
                    }).Sum();
                return size;
            }
            return 0L;
        }

        private double m_lastNotifProgressTime = 0d;
        bool m_inited = false;

        public bool inited => m_inited;

        public async Task<bool> Upgrade() {
            var config = await LoadConfig();
            // Any difference triggers an update, not only a higher remote version.
            if(config.launcherVersion != UserSetting.defaultSetting.launcherVersion) {
                var filelist = await WebUtil.LoadWebJsonConfigAsync<GameVersionConfig>(config.cdn, "Launcher/filelst_" + config.launcherVersion + ".json", true);
                DownloadTask downloadTask = new DownloadTask("Launcher");
                downloadTask.cdn = config.cdn;
                List<VersionFile> needUpdateFiles = new List<VersionFile>();
                // The MD5 scan runs on the thread pool; ToList forces the Select to run here,
                // filling needUpdateFiles as a side effect.
                await Task.Run(() => {
                    downloadTask.packages = filelist.files.Select(
                        (file) => {
                            string fileName = Path.GetFullPath(file.fileName);
                            string md5 = "";
                            try {
                                md5 = HashUtils.ComputeMD5(fileName);
                            }
                            catch {
                            }

                            if(File.Exists(fileName) && md5 == file.md5) {
                                return null;
                            }

                            Logger.Info("更新:" + file.fileName);
                            needUpdateFiles.Add(file);

                            DownloadPackage package = new DownloadPackage();
                            package.address = "Launcher/" + config.launcherVersion + "/" + file.fileName;
                            package.fileName = Path.Combine(updateFolder, file.fileName);
                            package.totalFileSize = file.fileSize;
                            package.md5 = file.md5;
                            // Chunk ends are inclusive: start 0 and size 100 become Chunk(0, 99).
                            if(file.chunks.Length > 0) {
                                package.chunks = file.chunks.Select(
                                    (x) => new Chunk(x.start, x.start + x.size - 1) { crc = x.crc })
                                    .ToArray();
                            }
                            return package;
                        }).Where((x)=>x!=null).ToList();
                }).ConfigureAwait(false);

                // Removing before adding keeps a single subscription even if a previous run left
                // one behind.
                DownloadManager.instance.downloadProgressChanged -= DownloandProgressChange;
                DownloadManager.instance.downloadProgressChanged += DownloandProgressChange;
                await DownloadManager.instance.StartTask(downloadTask);
                DownloadManager.instance.downloadProgressChanged -= DownloandProgressChange;

                // 校验一遍
                bool isAllSuccess = downloadTask.packages.All((x) => x.isSaveComplete);

                // The new version is saved only when every package completed, so a failed run
                // retries the same version next time. An empty package list also counts as
                // complete.
                if(isAllSuccess) {
                    UserSetting.defaultSetting.launcherVersion = config.launcherVersion;
                    UserSetting.defaultSetting.Save();

                    string[] fileList = needUpdateFiles.Select((x) => x.fileName).ToArray();
                    // Names are written relative, one per line, to a file in the temp directory
                    // beside the Update folder.
                    File.WriteAllLines(updateFileList, fileList);
                    return true;
                }
                else {
                    Logger.Info("更新失败 --- ");
                    return false;
                }
            }
            else {
                // Reaching here means the saved version already equals the remote one.
                throw new ErrorCodeException(EErrorCode.LauncherIsNewest);
            }
        }

        private void DownloandProgressChange(object sender,DownloadProgressChangedEventArgs e) {
            // Adds one so a zero total is reported as 1.
            long totalBytes = e.totalBytesToReceive + 1;
            // Notifies at most about once per second by tick count, except that an event whose
            // progressPercentage has reached 1 is always sent.
            if(Environment.TickCount - m_lastNotifProgressTime > 1000 || e.progressPercentage >= 1) {
                ProgressChangeNotify notify = new ProgressChangeNotify() {
                    current = e.receivedBytesSize, 
                    total = totalBytes,
                    speed = e.averageBytesPerSecondSpeed,
                    type = ProgressChangeNotify.EProgressType.DowloadLauncher
                };
                notify.Exec();
                m_lastNotifProgressTime = Environment.TickCount;
            }
        }

        public void Init(LauncherConfig config) {
            // A staged Updater.exe from a previous download replaces the current one; the old file
            // is deleted first because File.Move does not overwrite.
            var updateFile = Path.Combine(updateFolder, "Updater.exe");
            if(File.Exists(updateFile)) {
                string fullUpdateExe = Path.GetFullPath("Updater.exe");
                if(File.Exists(fullUpdateExe)) {
                    File.Delete(fullUpdateExe);
                }
                File.Move(updateFile, fullUpdateExe);
                Logger.Info("Updater.exe 发生更新");
            }
            var appConfig = ApplicationConfig.config;
            bool needSaveSetting = false;
            // clientId is refreshed from the registry uid on every start; the GUID fallback below
            // covers an empty result.
            UserSetting.defaultSetting.clientId = AppUtils.GetLauncherUid();
            if (string.IsNullOrEmpty(UserSetting.defaultSetting.clientId))
            {
                UserSetting.defaultSetting.clientId = Guid.NewGuid().ToString();
                needSaveSetting = true;
            }
            if(string.IsNullOrEmpty(UserSetting.defaultSetting.channelSortId)) {
                UserSetting.defaultSetting.channelSortId = config.channelSortId;
                needSaveSetting = true;
            }
            // When the running build differs from the stored version, both version settings are
            // reset to the build's version. Example: stored 1.1.0 and running 1.2.0 set both to
            // 1.2.0.
            if(appConfig.version != UserSetting.defaultSetting.localLauncherVersion) {
                UserSetting.defaultSetting.localLauncherVersion = appConfig.version;
                UserSetting.defaultSetting.launcherVersion = appConfig.version;
                needSaveSetting = true;
            }

            // Runs on every start, so the uninstall entry shows the current launcher version; its
            // result is ignored.
            AppUtils.SetDisplayVersion(UserSetting.defaultSetting.launcherVersion);
            if(needSaveSetting) {
                UserSetting.defaultSetting.Save();
            }
            m_config = config;
            GameDepository.RegistGame(GameFactory.CreateGame(config));
            // Set last, after the config is stored and the game registered.
            m_inited = true;
        }

        public void InitAfter() {
            // Registry writes run on the thread pool; failures are only logged by AppUtils.
            Task.Run(() => {
                if(UserSetting.defaultSetting.autoRun) {
                    AppUtils.SetAutoRun();
                }
                else {
                    AppUtils.CancleAutoRun();
                }
            });
        }
    }
}
