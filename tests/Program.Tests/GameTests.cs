using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Star.LauncherCore;
using Star.LauncherCore.Config;
using Star.LauncherCore.Game.GalneNoGame;
using Star.LauncherCore.Setting;
using Star.StarDownloader;
using Xunit;

namespace Program.Tests
{
    /// <summary>Exposes the rules the game instances keep to themselves.</summary>
    public class TestGame : GalneNoGameInstance
    {
        public TestGame(LauncherConfig config) : base(config)
        {
        }

        public List<string> VersionPlan()
        {
            GetNewGameVersion();
            return m_listGameVersion;
        }

        public FileList MergeFileList(GameVersionConfig remote, FileList local)
        {
            m_remoteConfig = remote;
            m_localFileList = local;
            SaveRemoveFileList();
            return JsonConvert.DeserializeObject<FileList>(File.ReadAllText(saveFolder + "/files.lst"));
        }

        public GalneNoFileList ResourceFiles(string cdn, string resourceVersion)
        {
            m_resourceVersion = resourceVersion;
            return LoadRemoteResourceFileList(cdn);
        }

        /// <summary>The launcher's config comes from UpgradeManager, which needs WPF: the test's own config stands.</summary>
        public override Task<LauncherConfig> GetConfig()
        {
            return Task.FromResult(m_config);
        }

        /// <summary>The repair a full update runs after its setup.</summary>
        public Task<ERepaireResult> RepairFromTheSavedLists()
        {
            return Repaire(false);
        }
    }

    public class GameTests
    {
        /// <summary>Registers a game the way UpgradeManager.Init does, ending the one before; an installed one has its exe, data and files.lst.</summary>
        private static IGame Game(bool installed, string version = "1.0")
        {
            var folder = Sdk.NewFolder();
            var config = new LauncherConfig { gameId = "g" + Guid.NewGuid().ToString("N"), gameName = "Test", exePath = "zgame.exe", gameVersion = "1.0", defaultInstallPath = folder, cdn = ApplicationConfig.config.cdn };
            if (installed)
            {
                Directory.CreateDirectory(Path.Combine(folder, "data"));
                File.WriteAllText(Path.Combine(folder, "zgame.exe"), "exe");
                File.WriteAllText(Path.Combine(folder, "data", "a.bin"), "aaa");
                File.WriteAllText(Path.Combine(folder, "files.lst"), JsonConvert.SerializeObject(new FileList { version = version }));
                var setting = GameSetting.GetSetting(config.gameId);
                setting.saveFolder = folder;
                setting.version = version;
                setting.gameState = EGameState.Installed;
                setting.Save();
            }
            var game = GameFactory.CreateGame(config);
            (GameDepository.GetDefault() as IDisposable)?.Dispose();
            GameDepository.RegistGame(game);
            return game;
        }

        [Fact]
        public void MoveGameMovesTheFilesWithProgressOrIsRefused()
        {
            var page = new Page();
            var game = Game(true);
            var from = game.saveFolder;
            var dest = Path.Combine(Sdk.NewFolder(), "moved");
            Assert.Equal(0, (int)page.Request("MoveGameReq", new { destFolder = dest })["code"]);
            Assert.Equal("aaa", File.ReadAllText(Path.Combine(dest, "data", "a.bin")));
            Assert.False(Directory.Exists(from));
            Assert.Equal(dest, GameSetting.GetSetting(game.id).saveFolder);
            var last = page.WaitFor(m => (string)m["name"] == "ProgressChangeNotify" && (long)m["data"]["current"] == 3)["data"];
            Assert.Equal((int)ProgressChangeNotify.EProgressType.MoveGame, (int)last["type"]);
            Assert.Equal(3, (long)last["total"]);
            var inner = Path.Combine(dest, "inner");
            Assert.Equal(0, (int)page.Request("MoveGameReq", new { destFolder = inner })["code"]);
            Assert.Equal("aaa", File.ReadAllText(Path.Combine(inner, "data", "a.bin")));
            Assert.False(Directory.Exists(Path.Combine(dest, "data")));

            var busy = Sdk.NewFolder();
            File.WriteAllText(Path.Combine(busy, "other.txt"), "x");
            Assert.Equal((int)EErrorCode.MoveGameFolderNotEmpty, (int)page.Request("MoveGameReq", new { destFolder = busy })["code"]);
            Game(false);
            Assert.Equal((int)EErrorCode.GameNotInstalled, (int)page.Request("MoveGameReq", new { destFolder = Sdk.NewFolder() })["code"]);
        }

        [Fact]
        public void SaveFolderIsChosenOrAnInstallAdopted()
        {
            var page = new Page();
            var game = Game(false);
            var empty = Sdk.NewFolder();
            Assert.Equal(0, (int)page.Request("SetSaveFolderReq", new { folder = empty, isFirst = false })["code"]);
            Assert.Equal(empty, game.saveFolder);
            Assert.Equal((int)EGameState.NotInstalled, (int)page.Notified("GameStateNotify")["state"]);

            game = Game(true);
            var other = Game(true, "0.9").saveFolder;
            GameDepository.RegistGame(game);
            Assert.Equal(0, (int)page.Request("SetSaveFolderReq", new { folder = other, isFirst = false })["code"]);
            Assert.Equal(other, game.saveFolder);
            Assert.Equal("0.9", game.localVersion);
            Assert.Equal(EGameState.NewVersion, game.state);

            Assert.Equal((int)EErrorCode.FolderNotValid, (int)page.Request("SetSaveFolderReq", new { folder = Sdk.NewFolder() })["code"]);
            Assert.Equal((int)EErrorCode.FolderNotFound, (int)page.Request("SetSaveFolderReq", new { folder = empty + "-missing" })["code"]);
        }

        [Fact]
        public void DeleteGameRemovesTheInstall()
        {
            var page = new Page();
            var game = Game(true);
            Assert.Equal(0, (int)page.Request("DeleteGameReq")["code"]);
            Assert.False(Directory.Exists(game.saveFolder));
            Assert.Equal(EGameState.NotInstalled, GameSetting.GetSetting(game.id).gameState);
        }

        [Fact]
        public void CloseGameEndsTheGamesProcesses()
        {
            var page = new Page();
            var game = Game(true);
            var exe = Path.Combine(Sdk.NewFolder(), "zgame");
            File.Copy("/bin/sleep", exe);
            Process.Start("chmod", "+x " + exe).WaitForExit();
            using (var process = Process.Start(exe, "60"))
            {
                Sdk.Until(() => game.isRunning);
                Assert.Equal((int)EErrorCode.GameIsRunning, (int)page.Request("MoveGameReq", new { destFolder = Sdk.NewFolder() + "/x" })["code"]);
                Assert.Equal(0, (int)page.Request("CloseGameReq")["code"]);
                Assert.True(process.WaitForExit(10000));
                Assert.False(game.isRunning);
            }
        }

        [Fact]
        public void DownloaderResumesByRangesFallsBackToTheNextCdnAndReportsProgress()
        {
            var data = new byte[300000];
            new Random(1).NextBytes(data);
            var cdnFile = Path.Combine(Sdk.Server.CdnRoot, "pc", "Game", "1.0", "data.bin");
            Directory.CreateDirectory(Path.GetDirectoryName(cdnFile));
            File.WriteAllBytes(cdnFile, data);
            var dest = Path.Combine(Sdk.NewFolder(), "data.bin");
            File.WriteAllBytes(dest + ".part", data.Take(150000).ToArray());
            Sdk.Server.DownHosts.Add("cdn-down.launcher.example");
            var mark = Sdk.Server.Requests.Count;

            var task = new DownloadTask("Game") { cdn = "https://cdn-down.launcher.example/pc;" + ApplicationConfig.config.cdn };
            task.packages.Add(new DownloadPackage
            {
                address = "Game/1.0/data.bin",
                fileName = dest,
                totalFileSize = data.Length,
                md5 = HashUtils.ComputeMD5(cdnFile),
                chunks = new[] { new Chunk(0, 99999), new Chunk(100000, 199999), new Chunk(200000, 299999) }
            });
            var progress = new List<DownloadProgressChangedEventArgs>();
            EventHandler<DownloadProgressChangedEventArgs> onProgress = (s, e) => progress.Add(new DownloadProgressChangedEventArgs { receivedBytesSize = e.receivedBytesSize, progressPercentage = e.progressPercentage });
            DownloadManager.instance.downloadProgressChanged += onProgress;
            try
            {
                DownloadManager.instance.StartTask(task).Wait();
            }
            finally
            {
                DownloadManager.instance.downloadProgressChanged -= onProgress;
            }

            Assert.Equal(data, File.ReadAllBytes(dest));
            Assert.True(task.packages[0].isSaveComplete);
            var requests = Sdk.Server.Requests.Skip(mark).Where(x => x.Host.StartsWith("cdn")).ToList();
            Assert.Equal("cdn-down.launcher.example", requests[0].Host);
            Assert.Equal(new[] { "bytes=150000-199999", "bytes=200000-299999" }, requests.Where(x => x.Host == "cdn.launcher.example").Select(x => x.Headers["Range"]));
            Assert.True(progress[0].receivedBytesSize > 150000);
            Assert.Equal(data.Length, progress.Last().receivedBytesSize);
            Assert.Equal(1.0, progress.Last().progressPercentage);
        }

        [Fact]
        public void CorruptDownloadIsRefused()
        {
            var cdnFile = Path.Combine(Sdk.Server.CdnRoot, "pc", "Game", "1.0", "small.bin");
            Directory.CreateDirectory(Path.GetDirectoryName(cdnFile));
            File.WriteAllText(cdnFile, "some bytes");
            var dest = Path.Combine(Sdk.NewFolder(), "small.bin");
            var task = new DownloadTask("Game") { cdn = ApplicationConfig.config.cdn };
            task.packages.Add(new DownloadPackage { address = "Game/1.0/small.bin", fileName = dest, totalFileSize = 10, md5 = "00000000000000000000000000000000" });
            var error = Assert.Throws<AggregateException>(() => DownloadManager.instance.StartTask(task).Wait());
            Assert.IsType<FileVerifyException>(error.InnerException);
            Assert.False(File.Exists(dest));
            Assert.False(File.Exists(dest + ".part"));
        }

        [Fact]
        public void ResourceVersionsGiveTheFilesToFetch()
        {
            var root = Path.Combine(Sdk.Server.CdnRoot, "res", "Windows", "Assets", "r7");
            Directory.CreateDirectory(root);
            File.WriteAllText(Path.Combine(root, "updateinfo.json"), "{\"timestamp\":1,\"resVersion\":{\"name\":\"res\",\"hash\":\"abc\",\"size\":12}}");
            File.WriteAllText(Path.Combine(root, "Versions.json"), "{\"builds\":[{\"name\":\"main\",\"version\":1,\"bundles\":[" +
                "{\"name\":\"ui\",\"hash\":\"h1\",\"size\":100,\"zipSize\":60,\"zipHash\":\"z1\",\"assets\":[\"ui/a.prefab\"]}," +
                "{\"name\":\"audio\",\"hash\":\"h2\",\"size\":200}],\"entries\":[],\"packs\":[]}]}");
            var game = new TestGame(new LauncherConfig { gameId = "g" + Guid.NewGuid().ToString("N"), exePath = "zgame.exe", gameVersion = "1.0", defaultInstallPath = Sdk.NewFolder(), gameClass = GalneNoGameInstance.GAME_CLASS });

            var files = game.ResourceFiles("https://cdn.launcher.example/res", "r7");
            Assert.Equal("r7", files.version);
            var ui = files.data.Single(x => x.uncompressName == "Bundles/h1.bundle");
            Assert.Equal("ZipFiles/h1.bundle", ui.name);
            Assert.Equal(ECompressType.LZMA, ui.compressType);
            Assert.Equal("Z1", ui.hash);
            Assert.Equal(60, ui.len);
            Assert.Equal("H1", ui.uncompressHash);
            Assert.Equal(ECompressType.None, files.data.Single(x => x.name == "Bundles/h2.bundle").compressType);
            Assert.Contains(files.data, x => x.name == "versions_vres_abc.bundle");
        }

        [Fact]
        public void RepairFromTheSavedListsFetchesNothingTheyHold()
        {
            var page = new Page();
            var res = Path.Combine(Sdk.Server.CdnRoot, "res", "Windows", "Assets", "r8");
            Directory.CreateDirectory(res);
            File.WriteAllText(Path.Combine(res, "updateinfo.json"), "{\"timestamp\":1,\"resVersion\":{\"name\":\"res\",\"hash\":\"abc\",\"size\":12}}");
            File.WriteAllText(Path.Combine(res, "Versions.json"), "{\"builds\":[{\"name\":\"main\",\"version\":1,\"bundles\":[" +
                "{\"name\":\"ui\",\"hash\":\"h1\",\"size\":100,\"zipSize\":60,\"zipHash\":\"z1\"},{\"name\":\"audio\",\"hash\":\"h2\",\"size\":200}],\"entries\":[],\"packs\":[]}]}");
            var exe = new VersionFile { fileName = "zgame.exe", md5 = "E1", fileSize = 3 };
            var gameVersion = "r" + Guid.NewGuid().ToString("N");
            Directory.CreateDirectory(Path.Combine(Sdk.Server.CdnRoot, "pc", "Game"));
            File.WriteAllText(Path.Combine(Sdk.Server.CdnRoot, "pc", "Game", "filelst_" + gameVersion + ".json"), JsonConvert.SerializeObject(new GameVersionConfig { version = gameVersion, files = new[] { exe } }));
            Sdk.Server.Patches["1_0_repair"] = JObject.FromObject(new { versionId = "r8", content = new { cdn_url = "https://cdn.launcher.example/res", is_auto_update = "0", game_version = gameVersion } });

            var folder = Sdk.NewFolder();
            var config = new LauncherConfig { gameId = "g" + Guid.NewGuid().ToString("N"), exePath = "zgame.exe", gameVersion = gameVersion, defaultInstallPath = folder, cdn = ApplicationConfig.config.cdn, channelSortId = "1_0_repair", gameClass = GalneNoGameInstance.GAME_CLASS };
            File.WriteAllText(Path.Combine(folder, "zgame.exe"), "exe");
            File.WriteAllText(Path.Combine(folder, "files.lst"), JsonConvert.SerializeObject(new FileList { version = gameVersion, files = { exe } }));
            var setting = GameSetting.GetSetting(config.gameId);
            setting.saveFolder = folder;
            setting.version = gameVersion;
            setting.gameState = EGameState.Installed;
            setting.Save();
            var game = new TestGame(config);
            // installed as the last repair left it: its resources unpacked and their list saved
            var resources = game.ResourceFiles("https://cdn.launcher.example/res", "r8");
            foreach (var file in resources.data)
            {
                var path = Path.Combine(folder, "zero_PC_Data", "DataCache", file.uncompressName);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, file.uncompressName);
            }
            File.WriteAllText(Path.Combine(folder, "zero_PC_Data", "DataCache", "flist.json"), JsonConvert.SerializeObject(resources));
            try
            {
                Assert.Equal(ERepaireResult.NotRequireRepair, game.RepairFromTheSavedLists().Result);
            }
            finally
            {
                game.Dispose();
            }
        }

        [Fact]
        public void UninstallEntryLookupWithoutTheUninstallKeyFindsNone()
        {
            Assert.Equal("", AppUtils.GetProductCode("Test"));
        }

        [Fact]
        public void RemovedOrClearedAssetPacksAreNotSavedAgain()
        {
            var file = Path.Combine(Sdk.NewFolder(), "assetpacks.json");
            var packs = new xasset.AssetPacks();
            packs.AddPack(new xasset.AssetPack { name = "p1", hash = "h1" });
            var second = new xasset.AssetPack { name = "p2", hash = "h2" };
            packs.AddPack(second);
            packs.Save(file);
            packs.Remove(second);
            packs.Save(file);
            Assert.Equal(new[] { "p1" }, xasset.AssetPacks.Load(file).data.Select(x => x.name));
            packs.Clear();
            packs.Save(file);
            Assert.Empty(xasset.AssetPacks.Load(file).data);
        }

        [Fact]
        public void DecompressEndsWithNothingToDoOrWithTheFailure()
        {
            var folder = Sdk.NewFolder();
            var none = new xasset.DecompressRequest { inputPath = Path.Combine(folder, "ZipFiles"), outputPath = Path.Combine(folder, "Bundles") };
            none.Start();
            Assert.True(none.isDone);
            Assert.Equal(0, none.count);

            var zip = Path.Combine(folder, "ZipFiles", "h1.bundle");
            Directory.CreateDirectory(Path.GetDirectoryName(zip));
            using (var archive = ZipFile.Open(zip, ZipArchiveMode.Create))
            using (var writer = new StreamWriter(archive.CreateEntry("a.txt").Open()))
            {
                writer.Write("new");
            }
            Directory.CreateDirectory(none.outputPath);
            File.WriteAllText(Path.Combine(none.outputPath, "a.txt"), "old");
            xasset.Assets.LoadVersions("{\"builds\":[{\"name\":\"main\",\"version\":1,\"bundles\":[{\"name\":\"ui\",\"hash\":\"h1\",\"size\":3,\"zipSize\":" + new FileInfo(zip).Length + "}],\"entries\":[],\"packs\":[]}]}");
            var request = new xasset.DecompressRequest { inputPath = Path.GetDirectoryName(zip), outputPath = none.outputPath };
            request.Start();
            Sdk.Until(() =>
            {
                request.Update();
                return request.isDone;
            }, 5000);
            Assert.False(request.success);
            Assert.Equal("old", File.ReadAllText(Path.Combine(none.outputPath, "a.txt")));
        }

        [Fact]
        public void MiddlePlatformPatchIsAnsweredForTheChannel()
        {
            Sdk.Server.Patches["1_0_mp"] = JObject.FromObject(new { versionId = "r9", content = new { cdn_url = "https://a.example/rel_1", is_auto_update = "0", game_version = "2.0" } });
            var resp = MiddlePlatformPostSystem.SendMiddlePlatformPatchPost("1_0_mp").Result;
            Assert.Equal(200, resp.code);
            Assert.Equal("r9", resp.data.versionId);
            Assert.Equal("2.0", resp.data.content["game_version"]);
        }

        [Fact]
        public void VersionPlanAndFileListMerge()
        {
            var game = new TestGame(new LauncherConfig { gameId = "g" + Guid.NewGuid().ToString("N"), exePath = "zgame.exe", gameVersion = "1.2", gameVersionList = new List<string> { "1.0", "1.1", "1.2" }, defaultInstallPath = Sdk.NewFolder() });
            Assert.Equal(new[] { "1.2", "1.1", "1.0" }, game.VersionPlan());
            var setting = GameSetting.GetSetting(game.id);

            var merged = game.MergeFileList(
                new GameVersionConfig { version = "1.2", files = new[] { new VersionFile { fileName = "a", md5 = "NEW" } } },
                new FileList { version = "1.1", files = { new VersionFile { fileName = "a", md5 = "OLD" }, new VersionFile { fileName = "b", md5 = "KEEP" } } });
            Assert.Equal("1.2", merged.version);
            Assert.Equal(new[] { "a:NEW", "b:KEEP" }, merged.files.Select(x => x.fileName + ":" + x.md5));
        }

        [Fact]
        public void UnzipReportsItsProgressUpToTheWhole()
        {
            var folder = Sdk.NewFolder();
            var zip = Path.Combine(folder, "game.zip");
            using (var archive = ZipFile.Open(zip, ZipArchiveMode.Create))
            {
                foreach (var name in new[] { "a.txt", "dir/b.txt" })
                {
                    using (var writer = new StreamWriter(archive.CreateEntry(name).Open()))
                    {
                        writer.Write(name + name);
                    }
                }
            }
            var reports = new List<(long, long)>();
            ZipUtility.UnZipDirectory(zip, Path.Combine(folder, "out"), new SyncProgress(reports));
            Assert.Equal(new[] { (10L, 28L), (28L, 28L) }, reports);
            Assert.Equal("dir/b.txtdir/b.txt", File.ReadAllText(Path.Combine(folder, "out", "dir", "b.txt")));
        }

        private class SyncProgress : IProgress<(long, long)>
        {
            private readonly List<(long, long)> reports;
            public SyncProgress(List<(long, long)> reports) { this.reports = reports; }
            public void Report((long, long) value) { reports.Add(value); }
        }
    }
}
