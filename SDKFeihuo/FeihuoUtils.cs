/*
 * Parses the launch arguments once into a static key-value table that other code reads by key.
 * Init must run before GetArgs. Until Init runs, or when the arguments are missing, every lookup
 * returns an empty string.
 */
using System;
using System.Collections.Generic;

namespace SDKFeihuo
{
    public static class FeihuoUtils
    {
        static Dictionary<string, string> dicArgs = new Dictionary<string, string>();
        public static void Init()
        {
            string[] args = Environment.GetCommandLineArgs();
            // Only the third argument (index 2) is read, as an ampersand-joined string such as
            // "a=1&b=2".
            if (args.Length < 3)
            {
                SDKBase.Singleton<SDKBase.EVLELIX>.Instance().SDKError("没有参数,飞火是云更新游戏，登录会传参数，测试需要手动加参数");
            }
            else
            {
                var pairs = args[2].Split(new char[] { '&' });
                dicArgs.Clear();
                for (int i = 0; i < pairs.Length; i++)
                {
                    // The limit of 2 keeps any later '=' inside the value, and pieces without '='
                    // are skipped. A repeated key makes Add throw.
                    var keyValue = pairs[i].Split(new char[] { '=' }, 2);
                    if (keyValue.Length == 2)
                    {
                        dicArgs.Add(keyValue[0], keyValue[1]);
                    }
                }
            }
        }
        public static string GetArgs(string key)
        {
            if (dicArgs.ContainsKey(key))
            {
                return dicArgs[key];
            }
            else
                return "";
        }
    }
}
