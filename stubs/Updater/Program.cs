// Stand-in for Updater.exe, the launcher's separate updater (not in the repository). Started by
// UpgradeManager.Reboot with the launcher's process id: it waits for that process to end, copies each file
// named in updateFileList.json from the update folder over the launcher's files, and starts the launcher again.
using System;
using System.Diagnostics;
using System.IO;
using Star.LauncherCore;

namespace Updater
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var launcher = Process.GetProcessById(int.Parse(args[0]));
            var launcherExe = launcher.MainModule.FileName;
            launcher.WaitForExit();

            var self = Path.GetFullPath(Process.GetCurrentProcess().MainModule.FileName);
            foreach (var file in File.ReadAllLines(Path.Combine(LauncherConfig.tempDirectory, "updateFileList.json")))
            {
                var target = Path.GetFullPath(file);
                // 自身由启动器在下次启动时替换
                if (string.IsNullOrWhiteSpace(file) || string.Equals(target, self, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(Path.Combine(LauncherConfig.tempDirectory, "Update", file), target, true);
            }
            Process.Start(launcherExe);
        }
    }
}
