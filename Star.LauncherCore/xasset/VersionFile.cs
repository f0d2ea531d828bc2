/*
 * Flat download record produced by FileVersion.Converter: relative path, hashes, raw and
 * compressed lengths, and whether the compressed copy is fetched.
 */
namespace xasset
{
    [System.Serializable]
    public class VersionFile
    {
        public string name;
        public string hash;
        public string zipHash;
        public ulong len;
        public ulong zipLen;

        public bool compressed
        {
            get;
            set;
        }
    }
}
