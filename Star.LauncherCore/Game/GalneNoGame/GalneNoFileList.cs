using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Star.LauncherCore.Game.GalneNoGame
{
    public enum ECompressType
    {
        None,
        Zip,
        LZMA
    }

    /// <summary>
    /// 游戏资源文件清单（DataCache/flist.json）
    /// </summary>
    public class GalneNoFileList
    {
        public string version;
        public GalneNoFile[] data = new GalneNoFile[0];
    }

    public class GalneNoFile
    {
        /// <summary>
        /// cdn 上的文件名与大写 md5、长度
        /// </summary>
        public string name;
        public string hash;
        public int len;
        /// <summary>
        /// 解压后在 DataCache 下的文件名与大写 md5、长度
        /// </summary>
        public string uncompressName;
        public string uncompressHash;
        public int uncompressLen;
        public ECompressType compressType;
    }

    public class MiddlePlatformPatchResp
    {
        public int code;
        public string msg;
        public MiddlePlatformPatchData data;
    }

    public class MiddlePlatformPatchData
    {
        public string versionId;
        /// <summary>
        /// cdn_url（以 | 分隔）、is_auto_update、game_version
        /// </summary>
        public Dictionary<string, string> content;
    }

    /// <summary>
    /// 中台补丁接口，地址是启动器设置 ApplicationConfig.middlePlatformUrl
    /// </summary>
    public static class MiddlePlatformPostSystem
    {
        public static async Task<MiddlePlatformPatchResp> SendMiddlePlatformPatchPost(string channelSortId)
        {
            using (var client = new WebUtil.WebClientWithTimeout { Encoding = Encoding.UTF8 })
            {
                client.Headers[HttpRequestHeader.ContentType] = "application/json";
                var json = await client.UploadStringTaskAsync(ApplicationConfig.config.middlePlatformUrl, JsonConvert.SerializeObject(new { channelSortId }));
                return JsonConvert.DeserializeObject<MiddlePlatformPatchResp>(json);
            }
        }
    }
}
