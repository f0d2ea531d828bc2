/*
 * Static hub holding two root folders: a read-only base copy under StreamingAssets/Assets and a
 * writable DataCache. It also holds the remote Versions manifest and the local AssetPacks and
 * UpdateInfo, and works out which files still need downloading. Initialize must run first to set
 * paths and load local state, and LoadVersions must run before any call that consults versions. A
 * file is looked up first as a packed asset inside a pack, then as a standalone bundle, and any
 * copy under the base path counts as fully present. GetVersionFiles builds the download list from
 * the resource version file, leftover zip archives and every pack and bundle of every build.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Newtonsoft.Json;

namespace xasset
{
    public static class Assets
    {
        public static string basePath { get; set; }

        public static string dataPath { get; set; }

        public static Versions versions { get; set; }

        public static AssetPacks assetPacks { get; set; }

        /// <summary>
        /// Any existing file in the target folder with the archive's own name is deleted first,
        /// because ZipFile.ExtractToDirectory throws rather than overwrite an existing file; the
        /// archive is removed after a successful extraction, and a missing archive is ignored.
        /// </summary>
        public static void Decompress(string _file, string _dir)
        {
            if (!File.Exists(_file)) return;
            var file = Path.GetFileName(_file);
            var path = Path.Combine(_dir, file);
            if (File.Exists(path)) File.Delete(path);
            ZipFile.ExtractToDirectory(_file, _dir);
            File.Delete(_file);
        }

        public static string GetDataPathBundles(string file)
        {
            return GetDataPath("Bundles/" + file);
        }

        public static string GetBasePathBundles(string file)
        {
            return GetBasePath("Bundles/" + file);
        }

        /// <summary>
        /// The parent folder is created as a side effect, so callers can write to the returned path
        /// straight away.
        /// </summary>
        public static string GetDataPath(string _filename)
        {
            var path = dataPath + "/" + _filename;
            var dir = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir)) Directory.CreateDirectory(dir);
            return path;
        }

        public static string GetBasePath(string file)
        {
            return basePath + "/" + file;
        }

        /// <summary>
        /// A packed asset counts as present in one of three ways: its pack file is long enough to
        /// cover offset + size, a standalone copy exists under the base Bundles folder, or a
        /// standalone copy in the data Bundles folder has exactly the asset's size. Example: offset
        /// 100 and size 50 need a pack of at least 150 bytes; only on that path is _offset set to
        /// 100 for reading inside the pack, otherwise it stays 0.
        /// </summary>
        public static bool IsDownloaded(PackedAsset _asset, out string _path, out ulong _offset)
        {
            _offset = 0;
            var downloadedSizeWithoutPack = GetDownloadedSizeWithoutPack(_asset.pack, out _path);
            if (downloadedSizeWithoutPack >= _asset.offset + _asset.size)
            {
                _offset = _asset.offset;
                return true;
            }

            if (IsPlayerAsset(_asset.file))
            {
                _path = GetBasePathBundles(_asset.file);
                return true;
            }

            _path = GetDataPathBundles(_asset.file);
            var fileInfo = new FileInfo(_path);
            return fileInfo.Exists && fileInfo.Length == (long) _asset.size;
        }

        /// <summary>
        /// A base copy of the right size wins; otherwise the data copy must match the size exactly,
        /// so a partly downloaded file returns false.
        /// </summary>
        public static bool IsDownloaded(FileVersion file)
        {
            var fileInfo = new FileInfo(GetBasePath(file.file));
            if (fileInfo.Exists && (long) file.size == fileInfo.Length)
            {
                return true;
            }

            fileInfo = new FileInfo(GetDataPath(file.file));
            var exists = fileInfo.Exists;
            if (exists)
            {
                var size = (long) file.size;
                var length = fileInfo.Length;
                return size == length;
            }

            return false;
        }

        /// <summary>
        /// Bytes already on disk, found by trying the file as an asset of a local pack, then as an
        /// asset of a pack listed in the remote manifest, and finally as a standalone file.
        /// </summary>
        internal static ulong GetDownloadedSize(FileVersion _file, out string _path)
        {
            if (assetPacks.TryGetAsset(_file.file, out var item) && GetDownloadedSize(item, out var downloadedSize, out _path))
            {
                return downloadedSize;
            }

            if (versions.TryGetAsset(_file.file, out item) && GetDownloadedSize(item, out downloadedSize, out _path))
            {
                return downloadedSize;
            }

            return GetDownloadedSizeWithoutPack(_file, out _path);
        }

        /// <summary>
        /// A pack under the base path counts as holding the whole asset. Otherwise the count is the
        /// pack bytes past the asset's offset: a 1000-byte pack with offset 400 gives 600, which
        /// may exceed the asset's own size. A pack shorter than the offset reports false with 0.
        /// </summary>
        private static bool GetDownloadedSize(PackedAsset result_, out ulong _downloadedSize, out string _path)
        {
            var pack = result_.pack;
            if (IsPlayerAsset(pack.file))
            {
                _path = GetBasePathBundles(pack.file);
                _downloadedSize = result_.size;
                return true;
            }

            _path = GetDataPathBundles(pack.file);

            var fileInfo = new FileInfo(_path);
            if (fileInfo.Exists && fileInfo.Length >= (long) result_.offset)
            {
                _downloadedSize = (ulong) fileInfo.Length - result_.offset;
                return true;
            }

            _downloadedSize = 0UL;
            return false;
        }

        /// <summary>
        /// ResVersion files sit directly under a root, while other files sit under its Bundles
        /// folder; a base-path copy reports its full declared size without touching the data copy.
        /// </summary>
        internal static ulong GetDownloadedSizeWithoutPack(FileVersion _file, out string _path)
        {
            var file = _file.file;
            if (IsPlayerAsset(file))
            {
                _path = _file is ResVersion ? GetBasePath(file) : GetBasePathBundles(file);
                return _file.size;
            }

            _path = _file is ResVersion ? GetDataPath(file) : GetDataPathBundles(file);
            var length = GetDownloadedSize(_path);
            return length;
        }

        /// <summary>
        /// A missing file counts as zero bytes.
        /// </summary>
        internal static ulong GetDownloadedSize(string _path)
        {
            var fileInfo = new FileInfo(_path);
            return (ulong) (fileInfo.Exists ? fileInfo.Length : 0L);
        }

        public static bool TryGetBundle(ref string name, out BuildBundle file)
        {
            file = null;
            return versions.TryGetBundle(name, out file);
        }

        /// <summary>
        /// Only existence under the base Bundles folder decides this; the size is not checked.
        /// </summary>
        public static bool IsPlayerAsset(string file)
        {
            return File.Exists(GetBasePathBundles(file));
        }

        public static UpdateInfo updateInfo { get; set; }

        public static void Initialize(string path)
        {
            basePath = path + "/" + "StreamingAssets/Assets";
            dataPath = path + "/" + "DataCache";
            assetPacks = AssetPacks.Load(GetDataPath(AssetPacks.Filename));
            updateInfo = UpdateInfo.Load(GetDataPath(UpdateInfo.Filename));
        }

        public static void LoadVersions(string json)
        {
            versions = Versions.LoadFromJson(json);
        }

        public static bool useZipFiles = true;

        /// <summary>
        /// Compressed entries add their zip length and others their raw length. The compressed
        /// flags are set during GetCheckingVersions, so the sum reflects the list just built.
        /// </summary>
        public static List<VersionFile> GetVersionFiles(out ulong sizeInBytes)
        {
            sizeInBytes = 0;
            var result = new List<VersionFile>();
            var checkingVersions = GetCheckingVersions();
            foreach (var item in checkingVersions)
            {
                var versionFile = FileVersion.Converter(item);
                sizeInBytes += versionFile.compressed ? versionFile.zipLen : versionFile.len;
                result.Add(versionFile);
            }

            return result;
        }

        /// <summary>
        /// Scans DataCache/ZipFiles for leftover .bundle archives, looking each one up as a remote
        /// bundle, then a remote pack, then a local pack, and ignoring unknown names. An archive
        /// whose length already equals the expected zip size is skipped. Any other known archive is
        /// queued, marked compressed, and its name recorded; for packs the child asset names are
        /// recorded too, so they are not queued again.
        /// </summary>
        private static void CheckZipFiles(HashSet<string> _files, HashSet<FileVersion> _set)
        {
            var zipFilesPath = dataPath + "/" + "ZipFiles";
            if (!Directory.Exists(zipFilesPath)) return;
            var files = Directory.GetFiles(zipFilesPath, "*.bundle", SearchOption.AllDirectories);
            foreach (var file in files)
            {
                var bundle = Path.GetFileName(file);
                var fileInfo = new FileInfo(file);
                if (versions.TryGetBundle(bundle, out var buildBundle))
                {
                    if (fileInfo.Length == (long) buildBundle.zipSize)
                    {
                        continue;
                    }

                    _files.Add(bundle);
                    _set.Add(buildBundle);
                    buildBundle.compressed = true;
                    continue;
                }

                if (versions.TryGetPack(bundle, out var assetPack))
                {
                    if (fileInfo.Length == (long) assetPack.zipSize)
                    {
                        continue;
                    }

                    _files.Add(bundle);
                    _set.Add(assetPack);
                    assetPack.compressed = true;
                    foreach (var child in assetPack.files) _files.Add(child.file);
                    continue;
                }

                if (assetPacks == null || !assetPacks.TryGetPack(bundle, out assetPack))
                {
                    continue;
                }

                if (fileInfo.Length == (long) assetPack.zipSize)
                {
                    continue;
                }

                _files.Add(bundle);
                _set.Add(assetPack);
                assetPack.compressed = true;
                foreach (var child in assetPack.files) _files.Add(child.file);
            }
        }

        /// <summary>
        /// The resource version file is always queued first. The string set tracks every file name
        /// already claimed, and it is what de-duplicates packs and bundles across builds and
        /// against the zip scan.
        /// </summary>
        private static HashSet<FileVersion> GetCheckingVersions()
        {
            var files = new HashSet<FileVersion> {updateInfo.resVersion};
            var files_ = new HashSet<string> {updateInfo.resVersion.file};
            if (useZipFiles)
            {
                CheckZipFiles(files_, files);
            }

            var assetsVersion = new List<AssetPack>();
            var assetsVersion_ = new List<BuildBundle>();
            foreach (var item in versions.builds)
            {
                foreach (var pack in item.packs) assetsVersion.Add(pack);
                foreach (var bundle in item.bundles) assetsVersion_.Add(bundle);
            }

            foreach (var item in assetsVersion)
            {
                // HashSet.Add returns false for a name already claimed, for example by the zip
                // scan, which skips the pack.
                if (!files_.Add(item.file)) continue;
                var dataPathBundles = GetDataPathBundles(item.file);
                // A pack is queued only when its pack file already has bytes in data Bundles, or
                // when at least one child asset is already claimed or partly on disk; a pack with
                // no trace on disk is skipped.
                if (GetDownloadedSize(dataPathBundles) <= 0 && !item.files.TrueForAll(a => !files_.Contains(a.file) && GetDownloadedSize(a) == 0))
                    continue;
                files.Add(item);
                // The compressed download is used only when zip files are enabled and the manifest
                // gives a nonzero zip size.
                item.compressed = useZipFiles && item.zipSize != 0;
                foreach (var child in item.files) files_.Add(child.file);
            }

            // Every bundle not already claimed is queued, whether or not it is already on disk.
            foreach (var item in assetsVersion_)
            {
                if (!files_.Add(item.file)) continue;
                item.compressed = useZipFiles && item.zipSize != 0;
                files.Add(item);
            }

            return files;
        }

        /// <summary>
        /// Returns the asset's full size if either catalogue reports it downloaded; otherwise
        /// returns the bytes of a standalone copy in data Bundles.
        /// </summary>
        private static ulong GetDownloadedSize(PackedAsset _file)
        {
            if (assetPacks.TryGetAsset(_file.file, out var result) && IsDownloaded(result, out _, out _))
                return _file.size;
            if (versions.TryGetAsset(_file.file, out result) && IsDownloaded(result, out _, out _))
                return _file.size;

            var dataPathBundles = GetDataPathBundles(_file.file);
            var length = GetDownloadedSize(dataPathBundles);
            return length;
        }
    }
}
