using System;
using System.IO;
using Newtonsoft.Json;

namespace Star.LauncherCore.Setting
{
    /// <summary>
    /// 游戏的本地设置，保存在程序目录 setting/{id}.json
    /// </summary>
    public class GameSetting
    {
        public string id;
        public string exePath;
        public string version;
        public string saveFolder;
        public EGameState gameState = EGameState.NotInstalled;
        public float progress;

        private static string GetPath(string id)
        {
            return AppUtils.GetFullPath(Path.Combine("setting", id + ".json"));
        }

        public static GameSetting GetSetting(string id)
        {
            var path = GetPath(id);
            try
            {
                if (File.Exists(path))
                {
                    // 空文件(保存被打断)反序列化得到 null，按没有设置处理
                    var setting = JsonConvert.DeserializeObject<GameSetting>(File.ReadAllText(path));
                    if (setting != null)
                    {
                        return setting;
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Exception(e, "GameSetting " + id);
            }
            return new GameSetting { id = id };
        }

        public void Save()
        {
            lock (this)
            {
                var path = GetPath(id);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, JsonConvert.SerializeObject(this));
            }
        }
    }
}
