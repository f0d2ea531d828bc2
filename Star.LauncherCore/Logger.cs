using System;
using System.Diagnostics;
using System.IO;

namespace Star.LauncherCore
{
    /// <summary>
    /// 日志：写入当前目录下 log/ 中的 *.log，开发者模式下记录全部信息
    /// </summary>
    public static class Logger
    {
        private static readonly object locker = new object();
        private static bool isDevelop = false;

        public static void SetDevelop(bool develop)
        {
            isDevelop = develop;
        }

        public static void Info(string msg, bool isLogRelease = false)
        {
            if (isLogRelease || isDevelop)
            {
                Write("INFO", msg);
            }
        }

        public static void Warning(string msg)
        {
            Write("WARN", msg);
        }

        public static void Error(string msg)
        {
            Write("ERROR", msg);
        }

        public static void Error(string msg, bool isTrace)
        {
            Write("ERROR", msg);
            if (isTrace)
            {
                Trace.TraceError(msg);
            }
        }

        public static void Exception(Exception e, string msg = "")
        {
            Write("EXCEPTION", msg + " " + e);
        }

        private static void Write(string level, string msg)
        {
            try
            {
                lock (locker)
                {
                    Directory.CreateDirectory("log");
                    File.AppendAllText(Path.Combine("log", DateTime.Now.ToString("yyyy-MM-dd") + ".log"),
                        string.Format("[{0:HH:mm:ss.fff}][{1}] {2}{3}", DateTime.Now, level, msg, Environment.NewLine));
                }
            }
            catch
            {
            }
        }
    }
}
