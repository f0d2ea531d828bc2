using System;
using System.Collections.Generic;

namespace SDKFeihuo
{
    public static class FeihuoUtils
    {
        static Dictionary<string, string> dicArgs = new Dictionary<string, string>();
        public static void Init()
        {
            string[] s = Environment.GetCommandLineArgs();
            if (s.Length < 3)
            {
                SDKBase.Singleton<SDKBase.EVLELIX>.Instance().SDKError("没有参数,飞火是云更新游戏，登录会传参数，测试需要手动加参数");
            }
            else
            {
                var ss = s[2].Split(new char[] { '&' });
                dicArgs.Clear();
                for (int i = 0; i < ss.Length; i++)
                {
                    var sss = ss[i].Split(new char[] { '=' }, 2);
                    if (sss.Length == 2)
                    {
                        dicArgs.Add(sss[0], sss[1]);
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
