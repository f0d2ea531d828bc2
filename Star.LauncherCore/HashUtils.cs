using System;
using System.IO;
using System.Security.Cryptography;

namespace Star.LauncherCore
{
    public static class HashUtils
    {
        /// <summary>
        /// 文件的大写 md5
        /// </summary>
        public static string ComputeMD5(string path)
        {
            using (var md5 = MD5.Create())
            using (var stream = File.OpenRead(path))
            {
                return BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", "");
            }
        }
    }
}
