using System.Text;
using System.Text.RegularExpressions;

namespace SDKBase
{
    public static class UnicodeHelp
    {
        /// <summary>
        /// 普通字符串转Unicode字符串
        /// </summary>
        public static string String2Unicode(string str)
        {
            char[] charbuffers = str.ToCharArray();
            System.Text.StringBuilder buffer = new System.Text.StringBuilder();
            for (int i = 0; i < charbuffers.Length; i++)
            {
                buffer.AppendFormat("\\u{0:x4}", (int)charbuffers[i]);
            }
            return buffer.ToString();
        }

        /// <summary>
        /// Unicode字符串转普通字符串
        /// </summary>
        public static string Unicode2String(string unicodeStr)
        {
            // Regex.Unescape also decodes escapes like \n and throws on malformed escapes.
            return Regex.Unescape(unicodeStr);
        }
    }
}
