using System;
using System.Collections.Generic;
using System.IO;
using Star.LauncherCore;

namespace Star.StarDownloader
{
    /// <summary>
    /// 文件的一个下载区间 [start, end]
    /// </summary>
    public class Chunk
    {
        public long start;
        public long end;
        public uint crc;

        public Chunk(long start, long end)
        {
            this.start = start;
            this.end = end;
        }
    }

    public class DownloadPackage
    {
        /// <summary>
        /// cdn 下的相对地址
        /// </summary>
        public string address;
        /// <summary>
        /// 本地保存路径，下载中的数据保存在 fileName.part
        /// </summary>
        public string fileName;
        public long totalFileSize;
        public string md5;
        /// <summary>
        /// 按区间下载，为空时整个文件为一个区间
        /// </summary>
        public Chunk[] chunks;
        /// <summary>
        /// 本包使用的 cdn，为空时使用任务的 cdn
        /// </summary>
        public string[] cdnList;
        public bool isSaveComplete;
        /// <summary>
        /// 已保存的比例 0~1
        /// </summary>
        public double saveProgress;

        internal string partFileName => fileName + ".part";
    }

    public class DownloadTask
    {
        public readonly string name;
        /// <summary>
        /// cdn 列表，以 ; 分隔，失败时换下一个
        /// </summary>
        public string cdn;
        public List<DownloadPackage> packages = new List<DownloadPackage>();

        public DownloadTask(string name)
        {
            this.name = name;
        }

        /// <summary>
        /// 按本地已有的文件与未完成的 .part 文件计算各包的保存进度
        /// </summary>
        public void MergeCache()
        {
            foreach (var package in packages)
            {
                package.isSaveComplete = File.Exists(package.fileName) && string.Equals(HashUtils.ComputeMD5(package.fileName), package.md5, StringComparison.OrdinalIgnoreCase);
                if (package.isSaveComplete)
                {
                    package.saveProgress = 1;
                }
                else if (File.Exists(package.partFileName) && package.totalFileSize > 0)
                {
                    package.saveProgress = (double)new FileInfo(package.partFileName).Length / package.totalFileSize;
                }
                else
                {
                    package.saveProgress = 0;
                }
            }
        }
    }

    public class DownloadProgressChangedEventArgs : EventArgs
    {
        public long receivedBytesSize;
        public long totalBytesToReceive;
        /// <summary>
        /// 0~1
        /// </summary>
        public double progressPercentage;
        public double averageBytesPerSecondSpeed;
    }

    /// <summary>
    /// 下载完成的文件 md5 不符
    /// </summary>
    public class FileVerifyException : Exception
    {
        public FileVerifyException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// 用户取消下载，UnityGameInstance 捕获；页面目前没有取消请求
    /// </summary>
    public class UserCancelException : Exception
    {
        public UserCancelException() : base("user cancel")
        {
        }
    }
}
