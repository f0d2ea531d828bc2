/*
 * Game instance that adds a second asset set, versioned by a remote platform service, on top of
 * the game files handled by the base class. Repaire loads the base file list. LoadResouceVersion
 * then asks the platform for the asset version and CDN list, and LoadRemoteResourceFileList turns
 * the xasset manifest into GalneNoFile entries. Both lists are checked in parallel. Mismatches are
 * downloaded into a temporary repair folder, then copied or decompressed into the save folder, and
 * the asset list is written to flist.json as the new local baseline. GetConfig applies the same
 * platform response to the CDN and game version.
 */
using Newtonsoft.Json;
using Star.StarDownloader;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace Star.LauncherCore.Game.GalneNoGame
{
    public class GalneNoGameInstance : UnityGameInstance
    {
        public const string GAME_CLASS = "GalneNoGame";

        /// <summary>
        /// Asset manifest from the CDN for the current resource version. LoadResouceVersion fills
        /// it, and it is saved to flist.json after a repair that installed assets.
        /// </summary>
        protected GalneNoFileList m_remoteResouceFileList;

        /// <summary>
        /// Asset manifest read from flist.json. It is null when that file is missing or unreadable,
        /// and a repair without file checks then treats every asset as outdated.
        /// </summary>
        protected GalneNoFileList m_localResouceFileList;

        /// <summary>
        /// CDN bases from the platform's cdn_url, split on '|'. Only the first is used to fetch
        /// manifests; the whole list is handed to asset downloads.
        /// </summary>
        protected string[] m_resouceCDNList;

        protected string resounceFileListPath => saveFolder + "/zero_PC_Data/DataCache/" + "flist.json";

        protected string m_resourceVersion;
        public GalneNoGameInstance(LauncherConfig config) : base(config)
        {

        }
        /// <summary>
        /// Runs the delegate on the thread pool and blocks until it ends, returning 0 on success
        /// and 1 after logging the failure. Wait wraps task faults in AggregateException, so the
        /// inner exception is the one logged.
        /// </summary>
        static int Run(Func<Task> fun)
        {
            try
            {
                Task.Run(fun).Wait();
                return 0;
            }
            catch (AggregateException e)
            {
                Logger.Exception(e.InnerException);
                return 1;
            }
            catch (Exception e)
            {
                Logger.Exception(e);
                return 1;
            }
        }

        /// <summary>
        /// Builds the asset manifest for m_resourceVersion from the given CDN base. The update-info
        /// file is downloaded into DataCache before xasset.Assets.Initialize reads the data folder.
        /// The versions file is then fetched as text and loaded, and GetVersionFiles reads what
        /// LoadVersions set, so the call order matters. WebClient calls block, and any failure
        /// propagates to the caller.
        /// </summary>
        protected GalneNoFileList LoadRemoteResourceFileList(string cdn)
        {
            var dataFolder = Path.Combine(saveFolder, "zero_PC_Data");
            var dataCacheFolder = dataFolder + "/DataCache";
            var assetsRemoteFolder = cdn + "/Windows/Assets/" + m_resourceVersion;
            var fileListUrl = assetsRemoteFolder + "/" + xasset.UpdateInfo.Filename;

            var webClient = new WebClient();

            // The target folder must exist first, because WebClient.DownloadFile does not create
            // directories.
            if (!Directory.Exists(dataCacheFolder))
            {
                Directory.CreateDirectory(dataCacheFolder);
            }
            //下载FileList
            Logger.Info("downloadFile:" + fileListUrl);
            webClient.DownloadFile(fileListUrl, dataCacheFolder + "/" + xasset.UpdateInfo.Filename);
            xasset.Assets.Initialize(dataFolder);


            var versionsJson = webClient.DownloadString(assetsRemoteFolder + "/" + xasset.Versions.Filename);

            xasset.Assets.LoadVersions(versionsJson);

            var versionFiles = xasset.Assets.GetVersionFiles(out var _);
            var result = new GalneNoFileList();
            var files = new List<GalneNoFile>();
            var inSet = new HashSet<string>();
            foreach (var versionFile in versionFiles)
            {
                // Duplicate names are skipped, so the first entry for a name wins.
                if (inSet.Contains(versionFile.name))
                {
                    continue;
                }
                inSet.Add(versionFile.name);
                // Compressed entries are downloaded as archives (zip hash and length) and verified
                // after extraction against the plain hash and length. The extracted name is
                // rebased under Bundles, e.g. "x/y/a.bundle" becomes "Bundles/a.bundle".
                if (versionFile.compressed)
                {

                    var xfile = new GalneNoFile
                    {
                        hash = versionFile.zipHash.ToUpper(),
                        len = (int)versionFile.zipLen,
                        name = versionFile.name,
                        uncompressName = "Bundles/" + Path.GetFileName(versionFile.name),
                        uncompressLen = (int)versionFile.len,
                        uncompressHash = versionFile.hash.ToUpper(),
                        compressType = ECompressType.LZMA
                    };
                    files.Add(xfile);
                }
                else
                {
                    // Plain entries use one upper-cased hash for both the download and the
                    // installed file, and keep their own name.
                    var hash = versionFile.hash.ToUpper();
                    var xfile = new GalneNoFile
                    {
                        hash = hash,
                        len = (int)versionFile.len,
                        name = versionFile.name,
                        uncompressName = versionFile.name,
                        uncompressLen = (int)versionFile.len,
                        uncompressHash = hash,
                        compressType = ECompressType.None
                    };
                    files.Add(xfile);
                }
            }
            result.data = files.ToArray();
            result.version = m_resourceVersion;
            return result;
        }

        /// <summary>
        /// Refreshes both asset manifests and the resource version. The local flist.json is
        /// optional: a read or parse failure is only logged and leaves the local list null. The
        /// platform response decides the version and CDN list. A code other than 200, or a failed
        /// manifest fetch, becomes RepairGameConfigDataError.
        /// </summary>
        protected virtual async Task LoadResouceVersion()
        {
            m_remoteResouceFileList = null;
            m_localResouceFileList = null;
            try
            {
                m_localResouceFileList = JsonConvert.DeserializeObject<GalneNoFileList>(File.ReadAllText(resounceFileListPath));
            }
            catch (Exception e)
            {
                Logger.Warning(e.Message);
            }
            var resp = await MiddlePlatformPostSystem.SendMiddlePlatformPatchPost(m_config.channelSortId);
            if (resp.code != 200)
            {
                Logger.Error(string.Format("中台获取数据错误,code:{0}", resp.code));
                throw new ErrorCodeException(EErrorCode.RepairGameConfigDataError);
            }
            var cdnListStr = resp.data.content["cdn_url"].ToString();

            // When is_auto_update is "0" or "false", the platform's versionId pins the asset
            // version. Any other value uses the launcher config's gameVersion.
            if (resp.data.content["is_auto_update"] == "0" || resp.data.content["is_auto_update"] == "false")
            {
                m_resourceVersion = resp.data.versionId;
            }
            else
            {
                //最新
                m_resourceVersion = m_config.gameVersion;
            }

            // The manifest is fetched only from the first CDN in the list; the others are not
            // tried here.
            m_resouceCDNList = cdnListStr.Split('|');
            cdnListStr = string.Join(";", m_resouceCDNList);
            var cdnFirst = m_resouceCDNList[0];
            try
            {
                m_remoteResouceFileList = LoadRemoteResourceFileList(cdnFirst);
            }
            catch (Exception e)
            {
                Logger.Error("获取远程资源列表失败:" + e.Message);
                throw new ErrorCodeException(EErrorCode.RepairGameConfigDataError);
            }
        }

        /// <summary>
        /// Verifies and restores game files and assets. With checkFile true, each existing file is
        /// checked by size and MD5. With false, files are compared against the recorded local lists
        /// instead, which avoids hashing. Missing or mismatched files are downloaded to a temp
        /// repair folder and installed, and the state is set back to Installed. Web failures map to
        /// DownloadWebError, ErrorCodeException passes through unchanged, and anything else becomes
        /// UndefinedError.
        /// </summary>
        protected override async Task<ERepaireResult> Repaire(bool checkFile = true)
        {
            if (state == EGameState.Running)
            {
                throw new ErrorCodeException(EErrorCode.GameIsRunning);
            }
            if (state == EGameState.NotInstalled)
            {
                throw new ErrorCodeException(EErrorCode.GameNotInstalled);
            }
            try
            {
                var sw = new Stopwatch();
                sw.Start();
                await LoadRemoteFileList();

                List<VersionFile> needDownloadFiles = new List<VersionFile>();
                // m_remoteConfig is expected to be filled by LoadRemoteFileList; without it there
                // is nothing to compare against.
                if (m_remoteConfig == null)
                {
                    Logger.Error("filelist配置文件下载错误");
                    throw new ErrorCodeException(EErrorCode.RepairGameConfigDataError);
                }
                //游戏资源需要修复
                await LoadResouceVersion();
                // The progress total spans both lists. For example, 300 game files and 1200 assets
                // give 1500 checks, with current shared across the two parallel loops.
                long total = m_remoteConfig.files.Length + m_remoteResouceFileList.data.Length;
                long current = 0;
                //比较文件完整性
                m_remoteConfig.files.AsParallel().ForAll((versionFile) =>
                {
                    var needDownload = false;
                    // Interlocked is needed because ForAll runs this lambda on several threads at
                    // once.
                    Interlocked.Increment(ref current);
                    Logger.Info(string.Format("检测中..{0}  {1}/{2}", versionFile.fileName, current, total));
                    DispatchProgressNoti(ProgressChangeNotify.EProgressType.RepairCheckGame, current, total, 0);
                    // Any file name that resolves outside the save folder or the repair temp
                    // folder is rejected before it is read or used as a download target.
                    EnsureInsideFolder(saveFolder, saveFolder + "/" + versionFile.fileName);
                    EnsureInsideFolder(LauncherConfig.tempDirectory + "/" + m_config.gameId + "/repaire",
                        LauncherConfig.tempDirectory + "/" + m_config.gameId + "/repaire/" + versionFile.fileName);
                    var serverFilePath = Path.Combine(saveFolder, versionFile.fileName);
                    string reason = "";
                    if (!File.Exists(serverFilePath))
                    {
                        reason = "文件不存在";
                        needDownload = true;
                    }
                    else
                    {
                        if (checkFile)
                        {
                            var serverFileInfo = new FileInfo(serverFilePath);
                            if (serverFileInfo.Length != versionFile.fileSize || HashUtils.ComputeMD5(serverFilePath) != versionFile.md5)
                            {
                                reason = "文件错误或者需要更新";
                                needDownload = true;
                            }
                        }
                        else
                        {
                            // Without hashing, the remote MD5 is compared with the MD5 recorded in
                            // the local file list. A file missing from that list counts as
                            // outdated.
                            var localfile = m_localFileList.files.FirstOrDefault(x => x.fileName == versionFile.fileName);
                            if (localfile == null || localfile.md5 != versionFile.md5)
                            {
                                reason = "文件错误或者需要更新";
                                needDownload = true;
                            }
                        }
                    }

                    if (needDownload)
                    {
                        Logger.Info("文件需要更新:" + serverFilePath + " reason: " + reason);
                        // List<T> is not thread-safe, so additions from the parallel loop are
                        // serialized with a lock.
                        lock (needDownloadFiles)
                        {
                            needDownloadFiles.Add(versionFile);
                        }
                    }
                });

                List<GalneNoFile> needLoadAssetFiles = new List<GalneNoFile>();

                m_remoteResouceFileList.data.AsParallel().ForAll((resourceFile) =>
                {
                    Interlocked.Increment(ref current);
                    Logger.Info(string.Format("检测中..{0}  {1}/{2}", resourceFile.uncompressName, current, total));
                    DispatchProgressNoti(ProgressChangeNotify.EProgressType.RepairCheckGame, current, total, 0);
                    var needDownload = false;
                    // Normalizes the remote hash in place on the shared manifest object. Hashes
                    // are compared with != later, so case matters.
                    resourceFile.hash = resourceFile.hash.ToUpper();

                    EnsureInsideFolder(saveFolder + "/zero_PC_Data/DataCache", saveFolder + "/zero_PC_Data/DataCache/" + resourceFile.uncompressName);
                    EnsureInsideFolder(LauncherConfig.tempDirectory + "/" + m_config.gameId + "/repaire/assets",
                        LauncherConfig.tempDirectory + "/" + m_config.gameId + "/repaire/assets/" + resourceFile.name);
                    // Assets are stored under zero_PC_Data/DataCache by their uncompressed name
                    // and are checked against the uncompressed length and hash.
                    var serverFilePath = Path.Combine(saveFolder, "zero_PC_Data/DataCache", resourceFile.uncompressName);
                    string reason = "";
                    if (!File.Exists(serverFilePath))
                    {
                        reason = "文件不存在";
                        needDownload = true;
                    }
                    else
                    {
                        if (checkFile)
                        {
                            var serverFileInfo = new FileInfo(serverFilePath);
                            if (serverFileInfo.Length != resourceFile.uncompressLen ||
                                HashUtils.ComputeMD5(serverFilePath) != resourceFile.uncompressHash)
                            {
                                reason = "文件错误或者需要更新";
                                needDownload = true;
                            }
                        }
                        else
                        {
                            if (m_localResouceFileList != null)
                            {
                                var localfile = m_localResouceFileList.data.FirstOrDefault(x => x.uncompressName == resourceFile.uncompressName);
                                if (localfile == null || localfile.uncompressHash != resourceFile.uncompressHash)
                                {
                                    reason = "文件错误或者需要更新";
                                    needDownload = true;
                                }

                            }
                            else
                            {
                                reason = "文件错误或者需要更新";
                                needDownload = true;
                            }

                        }
                    }
                    if (needDownload)
                    {
                        Logger.Info("文件需要更新:" + serverFilePath + " reason: " + reason);

                        lock (needLoadAssetFiles)
                        {
                            needLoadAssetFiles.Add(resourceFile);
                        }
                    }
                });
                sw.Stop();
                Logger.Info(string.Format("检查花费:{0}s", sw.Elapsed.TotalSeconds));
                sw.Reset();
                sw.Restart();
                // Download and install run only if either check found something; otherwise the
                // state is simply reset to Installed.
                if ((needDownloadFiles.Count > 0) || (needLoadAssetFiles.Count > 0))
                {

                    // Game files are fetched from Game/<gameVersion>/<name>. Chunk ends are
                    // inclusive, so a chunk at start 0 with size 100 becomes 0..99. A file with no
                    // chunks gets null chunks.
                    var allGameAppFiles = needDownloadFiles.Select(file => new DownloadPackage
                    {
                        address = "Game/" + m_config.gameVersion + "/" + file.fileName,
                        fileName = LauncherConfig.tempDirectory + "/" + m_config.gameId + "/repaire/" + file.fileName,
                        totalFileSize = file.fileSize,
                        md5 = file.md5,
                        chunks = file.chunks.Length == 0 ? null : file.chunks.Select(x => new Chunk(x.start, x.start + x.size - 1) { crc = x.crc }).ToArray()
                    });

                    // Assets carry the resource CDN list and are fetched by their compressed name
                    // as one chunk spanning the whole file, e.g. len 500 gives 0..499.
                    var allGameAssetFiles = needLoadAssetFiles.Select(file => new DownloadPackage
                    {
                        cdnList = m_resouceCDNList,
                        address = "Windows/Assets/" + file.name,
                        fileName = LauncherConfig.tempDirectory + "/" + m_config.gameId + "/repaire/assets/" + file.name,
                        totalFileSize = file.len,
                        md5 = file.hash,
                        chunks = new[] { new Chunk(0, file.len - 1) }
                    });

                    var downloadTask = new DownloadTask("Game_Repaire");

                    downloadTask.packages = allGameAppFiles.Concat(allGameAssetFiles).ToList();

                    // The state is saved and broadcast as Repairing before the download starts.
                    m_setting.gameState = EGameState.Repairing;
                    Logger.Info("EGameState.Repairing  !!!");
                    SaveSetting();
                    NotifyState();
                    downloadTask.cdn = m_config.cdn;
                    m_progressType = ProgressChangeNotify.EProgressType.RepairDownloadGame;
                    // Removing the handler before adding it keeps at most one subscription, even
                    // if an earlier repair left it attached.
                    DownloadManager.instance.downloadProgressChanged -= DownloandProgressChange;
                    DownloadManager.instance.downloadProgressChanged += DownloandProgressChange;
                    // The planned byte total is scaled by 1.01, e.g. 1,000,000 bytes becomes
                    // 1,010,000.
                    m_totalSize = downloadTask.packages.Sum(x => x.totalFileSize) * 1.01f;
                    await DownloadManager.instance.StartTask(downloadTask);
                    DownloadManager.instance.downloadProgressChanged -= DownloandProgressChange;
                    sw.Stop();
                    Logger.Info(string.Format("下载花费:{0}s", sw.Elapsed.TotalSeconds));
                    Logger.Info("正在安装游戏");
                    sw.Reset();
                    sw.Restart();
                    m_progressType =ProgressChangeNotify.EProgressType.CopyGameFile;
                    // Install progress counts files, not bytes, over both lists, continuing from
                    // the sequential copies into the parallel extraction.
                    var totalSetupCount = needDownloadFiles.Count + needLoadAssetFiles.Count;
                    var currentSetupCount = 0;
                    // Game files are copied one at a time with overwrite, and target directories
                    // are created as needed.
                    foreach (var file in needDownloadFiles)
                    {
                        Interlocked.Increment(ref currentSetupCount);
                        DispatchProgressNoti(m_progressType, currentSetupCount, totalSetupCount, 0);
                        
                        var sourceFile = LauncherConfig.tempDirectory + "/" + m_config.gameId + "/repaire/" + file.fileName;
                        var destFile = saveFolder + "/" + file.fileName;
                        var dir = Path.GetDirectoryName(destFile);
                        if (!Directory.Exists(dir))
                        {
                            Directory.CreateDirectory(dir);
                        }
                        File.Copy(sourceFile, destFile, true);
                    }
                    //资源部分
                    needLoadAssetFiles.AsParallel().ForAll((file) =>
                   {
                       // The counter is shared by parallel workers, hence Interlocked.
                       Interlocked.Increment(ref currentSetupCount);
                       DispatchProgressNoti(m_progressType, currentSetupCount, totalSetupCount, 0);
                       var sourceFile = LauncherConfig.tempDirectory + "/" + m_config.gameId + "/repaire/assets/" + file.name;
                       var destFile = saveFolder + "/zero_PC_Data/DataCache/" + file.uncompressName;
                       var dir = Path.GetDirectoryName(destFile);
                       if (!Directory.Exists(dir))
                       {
                           Directory.CreateDirectory(dir);
                       }
                       // Each asset is extracted into DataCache and the result is re-hashed. An
                       // MD5 that differs from uncompressHash, or any extraction error, is logged
                       // and turned into RepairGameConfigDataError.
                       try
                       {
                           UnCompressResource(sourceFile, destFile, file.compressType);
                           var hash = HashUtils.ComputeMD5(destFile);
                           if (hash != file.uncompressHash)
                           {
                               throw new Exception("解压md5 不匹配: file:" + file.name + ", " + hash + ", " + file.uncompressHash);
                           }
                       }
                       catch (Exception e)
                       {
                           Logger.Error("解压错误:" + sourceFile + " -> " + destFile);
                           Logger.Exception(e);
                           throw new ErrorCodeException(EErrorCode.RepairGameConfigDataError);
                       }
                   });
                    // The temp repair data is deleted afterward. A failure here is only logged and
                    // does not fail the repair.
                    try
                    {
                        Directory.Delete(LauncherConfig.tempDirectory + "/" + m_config.gameId + "/repaire", true);
                    }
                    catch (Exception e)
                    {
                        Logger.Exception(e);
                    }
                    // flist.json is rewritten only when assets were installed, so it becomes the
                    // local baseline for the next repair without file checks.
                    if (needLoadAssetFiles.Count > 0)
                    {
                        var fileListPath = resounceFileListPath;
                        File.WriteAllText(fileListPath, JsonConvert.SerializeObject(m_remoteResouceFileList));
                        m_localResouceFileList = m_remoteResouceFileList;
                        Logger.Info("写入:" + fileListPath);
                    }
                    // The state returns to Installed and is saved only after all files are in
                    // place.
                    m_setting.gameState = EGameState.Installed;
                    SaveRemoveFileList();
                    SaveSetting();
                    NotifyState();
                    Logger.Info(string.Format("安装花费:{0}s", sw.Elapsed.TotalSeconds));
                    return ERepaireResult.Completed;
                }
                else
                {
                    m_setting.gameState = EGameState.Installed;
                    SaveSetting();
                    NotifyState();
                    return ERepaireResult.NotRequireRepair;
                }
            }
            catch (WebException webExp)
            {
                Logger.Exception(webExp);
                throw new ErrorCodeException(EErrorCode.DownloadWebError);
            }
            catch (ErrorCodeException)
            {
                throw;
            }
            catch (Exception e)
            {
                Logger.Exception(e);
                throw new ErrorCodeException(EErrorCode.UndefinedError);
            }

        }

        /// <summary>
        /// Throws RepairGameConfigDataError unless path resolves to a location inside baseFolder,
        /// comparing case-insensitively. The base gets a trailing separator so that a sibling such
        /// as "game2" does not pass as inside "game".
        /// </summary>
        private static void EnsureInsideFolder(string baseFolder, string path)
        {
            var basePath = Path.GetFullPath(baseFolder + "/");
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                basePath += Path.DirectorySeparatorChar;
            }
            if (!Path.GetFullPath(path).StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
            {
                Logger.Error("文件路径超出目录:" + path);
                throw new ErrorCodeException(EErrorCode.RepairGameConfigDataError);
            }
        }

        private async void LoadMiddlePlatformPostSystem()
        {
            var resp = await MiddlePlatformPostSystem.SendMiddlePlatformPatchPost(m_config.channelSortId);
            Logger.Info(resp.data.content.ToString());
        }

        /// <summary>
        /// Installs one downloaded asset to `to`. None copies with overwrite. Zip and LZMA extract
        /// into the directory of `to`, so the archive's entry must land at that exact path for the
        /// MD5 check that follows to pass. Other types throw.
        /// </summary>
        private void UnCompressResource(string from, string to, ECompressType compressType)
        {
            switch (compressType)
            {
                case ECompressType.None:
                    //copy
                    Logger.Info("copy " + from + " => " + to);
                    File.Copy(from, to, true);
                    break;
                case ECompressType.Zip:
                    //解压到对应目录
                    Logger.Info("zip extract " + from + " => " + to);
                    var dir = Path.GetDirectoryName(to);
                    ZipUtility.UnZipFile(from, dir);
                    break;
                case ECompressType.LZMA:
                    //lzma解压
                    Logger.Info("lzma extract " + from + " => " + to);
                    var extractor = new SevenZipNET.SevenZipExtractor(from);
                    extractor.ExtractAll(Path.GetDirectoryName(to), false, true);
                    break;
                default:
                    throw new Exception(string.Format("不支持得解压类型:{0}", compressType));
            }
        }

        /// <summary>
        /// Runs Setup, then Repaire without hashing, so files are judged against the recorded local
        /// lists.
        /// </summary>
        public override async Task FullUpdate()
        {
            //完整更新
            await Setup();
            await Repaire(false);
        }

        /// <summary>
        /// Starts from the base config and overrides the CDN and game version from the platform
        /// response, each only when non-empty. Any code other than 200 throws
        /// RepairGameConfigDataError.
        /// </summary>
        public override async Task<LauncherConfig> GetConfig()
        {
            var config = await base.GetConfig();

            var resp = await MiddlePlatformPostSystem.SendMiddlePlatformPatchPost(config.channelSortId);
            if (resp.code != 200)
            {
                Logger.Error(string.Format("中台获取数据错误,code:{0}", resp.code));
                throw new ErrorCodeException(EErrorCode.RepairGameConfigDataError);
            }

            var cdnListStr = resp.data.content["cdn_url"].ToString();
            // '|' separators become ';' and "/rel_" segments are rewritten, e.g. "a/rel_1|b/rel_1"
            // becomes "a/xjsj_rel_1;b/xjsj_rel_1".
            cdnListStr = cdnListStr.Replace("|", ";").Replace("/rel_","/xjsj_rel_");
            var gameVersion = resp.data.content["game_version"].ToString();
            if (!string.IsNullOrEmpty(gameVersion))
            {
                config.gameVersion = gameVersion;
            }
            if (!string.IsNullOrEmpty(cdnListStr))
            {
                config.cdn = cdnListStr;
            }
            Logger.Info("cdnListStr = " + cdnListStr);
            return config;
        }

    }
}
