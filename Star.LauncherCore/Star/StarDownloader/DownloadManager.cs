using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Star.LauncherCore;

namespace Star.StarDownloader
{
    /// <summary>
    /// 启动器的下载器：按区间断点续传，失败换下一个 cdn，完成后校验 md5
    /// </summary>
    public class DownloadManager
    {
        public static readonly DownloadManager instance = new DownloadManager();

        public event EventHandler<DownloadProgressChangedEventArgs> downloadProgressChanged;

        public Task StartTask(DownloadTask task)
        {
            return Task.Run(() => Run(task));
        }

        private void Run(DownloadTask task)
        {
            task.MergeCache();
            var progress = new DownloadProgressChangedEventArgs
            {
                totalBytesToReceive = task.packages.Sum(x => x.totalFileSize),
                receivedBytesSize = task.packages.Sum(x => (long)(x.totalFileSize * x.saveProgress))
            };
            var resumed = progress.receivedBytesSize;
            var watch = Stopwatch.StartNew();
            foreach (var package in task.packages.Where(x => !x.isSaveComplete))
            {
                Download(task, package, n =>
                {
                    progress.receivedBytesSize += n;
                    progress.progressPercentage = (double)progress.receivedBytesSize / Math.Max(progress.totalBytesToReceive, 1);
                    progress.averageBytesPerSecondSpeed = (progress.receivedBytesSize - resumed) / Math.Max(watch.Elapsed.TotalSeconds, 0.001);
                    downloadProgressChanged?.Invoke(this, progress);
                });
            }
        }

        private void Download(DownloadTask task, DownloadPackage package, Action<int> onReceived)
        {
            var cdns = package.cdnList ?? task.cdn.Split(';').Select(x => x.Trim()).Where(x => x != "").ToArray();
            var chunks = package.chunks ?? new[] { new Chunk(0, package.totalFileSize - 1) };
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(package.fileName)));
            Exception lastError = null;
            foreach (var cdn in cdns)
            {
                try
                {
                    using (var file = new FileStream(package.partFileName, FileMode.OpenOrCreate, FileAccess.Write))
                    {
                        file.Seek(0, SeekOrigin.End);
                        foreach (var chunk in chunks.Where(x => x.end >= x.start && x.end >= file.Length))
                        {
                            var request = (HttpWebRequest)WebRequest.Create(cdn + "/" + package.address);
                            request.AddRange(Math.Max(chunk.start, file.Length), chunk.end);
                            request.Timeout = 15000;
                            request.ReadWriteTimeout = 15000;
                            using (var response = request.GetResponse())
                            using (var stream = response.GetResponseStream())
                            {
                                var buffer = new byte[64 * 1024];
                                int n;
                                while ((n = stream.Read(buffer, 0, buffer.Length)) > 0)
                                {
                                    file.Write(buffer, 0, n);
                                    package.saveProgress = (double)file.Length / Math.Max(package.totalFileSize, 1);
                                    onReceived(n);
                                }
                            }
                        }
                    }
                    lastError = null;
                    break;
                }
                catch (Exception e) when (e is WebException || e is IOException)
                {
                    Logger.Error("下载失败 " + cdn + "/" + package.address + " : " + e.Message);
                    lastError = e;
                }
            }
            if (lastError != null)
            {
                throw lastError;
            }

            var md5 = HashUtils.ComputeMD5(package.partFileName);
            if (!string.IsNullOrEmpty(package.md5) && !string.Equals(md5, package.md5, StringComparison.OrdinalIgnoreCase))
            {
                File.Delete(package.partFileName);
                package.saveProgress = 0;
                throw new FileVerifyException(package.fileName + " md5 " + md5 + " != " + package.md5);
            }
            if (File.Exists(package.fileName))
            {
                File.Delete(package.fileName);
            }
            File.Move(package.partFileName, package.fileName);
            package.isSaveComplete = true;
            package.saveProgress = 1;
        }
    }
}
