/*
 * Describes one downloadable file by hash, name, raw and compressed size and zip hash, and derives
 * its on-disk name from the hash. Converter turns it into the VersionFile download record, whose
 * relative path depends on the type and the compressed flag: ResVersion files sit at the root,
 * compressed files under ZipFiles, and all others under Bundles.
 */
namespace xasset
{
    [System.Serializable]
    public class FileVersion
    {
        public string hash;
        public string name;
        public ulong size;
        public ulong zipSize;
        public string zipHash;
        /// <summary>
        /// The default file name is the hash plus .bundle; ResVersion overrides it.
        /// </summary>
        public virtual string file => hash + ".bundle";
        /// <summary>
        /// Set by Assets while building the download list to choose between the zip and the raw
        /// file.
        /// </summary>
        public bool compressed { get; set; }

        public static VersionFile Converter(FileVersion _version)
        {
            if (_version is ResVersion)
            {
                return new VersionFile
                {
                    name = _version.file,
                    hash = _version.hash,
                    len = _version.size,
                    zipHash = _version.zipHash,
                    zipLen = _version.zipSize,
                    compressed = _version.compressed
                };
            }

            // Compressed files are fetched into ZipFiles and later extracted into Bundles by
            // DecompressRequest.
            return !_version.compressed
                ? new VersionFile
                {
                    name = "Bundles/" + _version.file,
                    hash = _version.hash,
                    len = _version.size,
                    zipHash = _version.zipHash,
                    zipLen = _version.zipSize,
                    compressed = _version.compressed
                }
                : new VersionFile
                {
                    name = "ZipFiles/" + _version.file,
                    hash = _version.hash,
                    len = _version.size,
                    zipHash = _version.zipHash,
                    zipLen = _version.zipSize,
                    compressed = _version.compressed
                };
        }
    }
}
