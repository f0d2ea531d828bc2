using System;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace Star.LauncherCore
{
    public static class ZipUtility
    {
        /// <summary>
        /// 解压到目录，按已解压的字节数报告进度 (current, total)
        /// </summary>
        public static void UnZipDirectory(string zipFile, string directory, IProgress<(long, long)> progress)
        {
            using (var archive = ZipFile.OpenRead(zipFile))
            {
                long total = archive.Entries.Sum(x => x.Length);
                long current = 0;
                var root = Path.GetFullPath(directory + "/");
                foreach (var entry in archive.Entries)
                {
                    var path = Path.GetFullPath(Path.Combine(directory, entry.FullName));
                    if (!path.StartsWith(root, StringComparison.OrdinalIgnoreCase))
                    {
                        throw new IOException("解压路径超出目录:" + entry.FullName);
                    }
                    if (string.IsNullOrEmpty(entry.Name))
                    {
                        Directory.CreateDirectory(path);
                        continue;
                    }
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    entry.ExtractToFile(path, true);
                    current += entry.Length;
                    progress?.Report((current, total));
                }
            }
        }

        public static void UnZipFile(string zipFile, string directory)
        {
            UnZipDirectory(zipFile, directory, null);
        }
    }
}
