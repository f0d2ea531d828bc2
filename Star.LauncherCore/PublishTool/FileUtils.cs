using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Star.LauncherCore.PublishTool
{
    public static class FileUtils
    {
        /// <summary>
        /// 移动目录下的全部文件，每移动一个文件回调一次
        /// </summary>
        public static void MoveDirectory(string source, string dest, Action<string> onMoved)
        {
            var root = Path.GetFullPath(source).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            foreach (var file in Directory.GetFiles(root, "*", SearchOption.AllDirectories))
            {
                var target = Path.Combine(dest, file.Substring(root.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Move(file, target);
                onMoved?.Invoke(target);
            }
            // 只删除移空的目录（目标可能在源目录内）
            foreach (var dir in Directory.GetDirectories(root, "*", SearchOption.AllDirectories).Append(root).OrderByDescending(x => x.Length))
            {
                if (!Directory.EnumerateFileSystemEntries(dir).Any())
                {
                    Directory.Delete(dir);
                }
            }
        }

        /// <summary>
        /// 在目录树中查找同时含有这些文件的目录，找不到返回空
        /// </summary>
        public static string SearchFile(string root, string[] fileNames)
        {
            var folders = new Queue<string>();
            folders.Enqueue(root);
            while (folders.Count > 0)
            {
                var folder = folders.Dequeue();
                try
                {
                    if (fileNames.All(x => File.Exists(Path.Combine(folder, x))))
                    {
                        return folder;
                    }
                    foreach (var child in Directory.GetDirectories(folder))
                    {
                        folders.Enqueue(child);
                    }
                }
                catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
                {
                }
            }
            return string.Empty;
        }
    }
}
