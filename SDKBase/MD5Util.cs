/*
 * Returns the MD5 hash of a string's UTF-8 bytes as 32 lowercase hex characters. Each byte becomes
 * two digits, and bytes below 16 get a leading zero, so 10 becomes "0a" and the total length stays
 * fixed.
 */
using System;
using System.Text;
using System.Security.Cryptography;

namespace SDKBase
{
    public static class MD5Util
    {
        public static string MD5(string Text)
        {
            byte[] Password = Encoding.UTF8.GetBytes(Text);
            try
            {
                MD5CryptoServiceProvider md5CSP = new MD5CryptoServiceProvider();//实例化MD5加密服务提供程序
                byte[] result = md5CSP.ComputeHash(Password);//获取字节数组哈希值
                String txtHash = "";
                foreach (byte b in result)
                {
                    if (b < 16)
                        txtHash += "0" + b.ToString("X");
                    else
                        txtHash += b.ToString("X");
                }
                return txtHash.ToLower();
            }
            catch
            {
                throw;
            }
        }
    }
}
