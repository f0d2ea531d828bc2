/*
 * Local update state (timestamp, resource and app URLs, app version and the current resource
 * version file) loaded from updateinfo.json, with an empty default when the file is absent.
 */
using System.IO;
using Newtonsoft.Json;

namespace xasset
{
    [System.Serializable]
    public class UpdateInfo
    {
        public static readonly string Filename = "UpdateInfo".ToLower() + ".json";

        public long timestamp;

        public string resURL;

        public string appURL;

        public string appVersion;

        public ResVersion resVersion = new ResVersion();

        public static UpdateInfo Load(string _file)
        {
            if (!File.Exists(_file)) return new UpdateInfo();
            var json = File.ReadAllText(_file);
            return JsonConvert.DeserializeObject<UpdateInfo>(json);
        }
    }
}
