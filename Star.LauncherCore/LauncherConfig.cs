using System.Collections.Generic;

namespace Star.LauncherCore
{
    /// <summary>
    /// cdn 上的 version.json
    /// </summary>
    public class LauncherConfig
    {
        /// <summary>
        /// 下载与补丁的临时目录
        /// </summary>
        public static string tempDirectory = AppUtils.GetFullPath("Temp");

        public string gameId;
        public string gameName;
        /// <summary>
        /// 游戏类型，GalneNoGame 为带资源版本的游戏
        /// </summary>
        public string gameClass;
        public string exePath;
        public string gameVersion;
        /// <summary>
        /// 增量版本列表，最后一个为大版本
        /// </summary>
        public List<string> gameVersionList;
        public string defaultInstallPath;
        public string cdn;
        public string channelSortId;
        public string launcherVersion;
        /// <summary>
        /// H5 页面地址，以 ; 分隔
        /// </summary>
        public string h5Host;
    }

    /// <summary>
    /// cdn 上某个版本的文件清单 filelst_{version}.json
    /// </summary>
    public class GameVersionConfig
    {
        public string version;
        public VersionFile[] files = new VersionFile[0];
        /// <summary>
        /// 整包压缩文件，为空时逐个文件下载
        /// </summary>
        public VersionFile compressFile;
        /// <summary>
        /// 解压后执行的 cmd 脚本
        /// </summary>
        public string installScript;
    }

    public class VersionFile
    {
        public string fileName;
        /// <summary>
        /// 大写 md5
        /// </summary>
        public string md5;
        public long fileSize;
        public string version;
        public FileChunk[] chunks = new FileChunk[0];
    }

    public class FileChunk
    {
        public long start;
        public long size;
        public uint crc;
    }
}
