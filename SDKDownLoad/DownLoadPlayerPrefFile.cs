/*
 * Keeps a flat string key/value store as a JSON object in memory and mirrors it to a file under
 * the application's base directory. Init must run first: it sets the file path, creates the file
 * holding an empty object when it is absent, and then loads it. SavePlayerInfo rewrites the whole
 * file on each change, while GetPlayerInfo reads only the in-memory copy.
 */
using System;
using System.IO;
using System.Text;
using GameLibLitJson;
using SDKBase;

namespace SDKDownLoad {
    public static class DownLoadPlayerPrefFile {
        public static string fileName = "PlayerPref/saveInfo.txt";
        
        private static JsonData playerJson = new JsonData();
        
        private static string filePath = "";
        
        
        /// <summary>
        /// This is async void, so callers cannot await the load; until the read finishes, and
        /// whenever any step throws, lookups see the empty starting object.
        /// </summary>
        public static async void Init() {
            try {
                filePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, fileName);
                if(!File.Exists(filePath)) {
                    Directory.CreateDirectory(Path.GetDirectoryName(filePath));
                    using (var fs = File.Create(filePath)) {
                        var info = new UTF8Encoding(true).GetBytes("{}");
                        fs.Write(info, 0, info.Length);
                    }
                } else {
                    Singleton<EVLELIX>.Instance().SDKLog("exists file");
                }
                StreamReader sr = File.OpenText(filePath);
                var content = await sr.ReadToEndAsync();
                sr.Dispose();
                if (!string.IsNullOrEmpty(content)) {
                    playerJson = JsonMapper.ToObject(content);
                }
            } catch (System.Exception e) {
                Singleton<EVLELIX>.Instance().SDKLog("DownLoadPlayerPrefFile init fail: " + e.Message, false);
            }
        } 
        
        public static void SavePlayerInfo(string key, string value) {
            playerJson[key] = value;
            SaveToFile();
        }

        private static void SaveToFile()
        {
            Singleton<EVLELIX>.Instance().SDKLog("filePath = " + filePath);
            if(!File.Exists(filePath)) {
                File.Create(filePath).Dispose();
            }
            //更新JSON文本内容
            File.WriteAllText(filePath, playerJson.ToJson());
        }

        public static string GetPlayerInfo(string key, string defaultValue = "")
        {
            // Stored values come back through ToString, so only a missing key yields defaultValue.
            if (playerJson.ContainsKey(key)) {
                return playerJson[key].ToString();
            }
            
            return defaultValue;
        }
        
        
       
    }
}
