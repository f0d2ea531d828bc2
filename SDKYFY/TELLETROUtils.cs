/*
 * Parses the process command line into a static key-value map when Init is called, and GetArgs
 * reads from that map. Init must run first, or every lookup returns the fallback value.
 */
using SDKBase;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace SDKYFY
{
    public class TELLETROUtils
    {
        public static void Init() 
        {
            string[] args = System.Environment.GetCommandLineArgs();
            if (args.Length < 2)
            {
                Singleton<EVLELIX>.Instance().SDKError("没有参数");
                return;
            }

            // Clearing the map keeps a repeated Init from mixing in values from an earlier call.
            dicArgs.Clear();
            // 跳过第一个参数，第一个是程序本身
            for (int i = 1; i < args.Length; i++)
            {
                // Splitting on the first '=' means "url=a=b" stores key "url" with value "a=b".
                // Arguments without '=' are skipped.
                string[] items = args[i].Split(new[] { '=' }, 2);
                if (items.Length == 2)
                {
                    // Dictionary.Add throws on a repeated key, so two arguments with the same key
                    // stop Init.
                    dicArgs.Add(items[0], items[1]);
                }
            }
        }

        static Dictionary<string, string> dicArgs = new Dictionary<string, string>();

        public static string GetArgs(string key)
        {
            if (dicArgs.ContainsKey(key))
            {
                return dicArgs[key];
            }
            // A missing key returns this fixed placeholder string rather than null or empty.
            return "YOUR_DEFAULT_ARG_VALUE";
        }

    }
}
