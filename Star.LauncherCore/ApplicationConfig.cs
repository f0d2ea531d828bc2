using System.IO;
using Newtonsoft.Json;

namespace Star.LauncherCore
{
    /// <summary>
    /// 启动器设置，读取程序目录下的 ApplicationConfig.json
    /// </summary>
    public class ApplicationConfig
    {
        public static ApplicationConfig config = JsonConvert.DeserializeObject<ApplicationConfig>(File.ReadAllText(AppUtils.GetFullPath("ApplicationConfig.json")));

        public string windowTitle;
        public float width;
        public float height;
        /// <summary>
        /// cdn 列表，以 ; 分隔
        /// </summary>
        public string cdn;
        public string channelSortId;
        public string application_id;
        public string subpackage_id;
        public string appKey;
        public string productCode;
        public string version;
        /// <summary>
        /// 中台补丁接口地址
        /// </summary>
        public string middlePlatformUrl;
    }
}
