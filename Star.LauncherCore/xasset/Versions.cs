/*
 * Remote manifest listing builds, each with bundles, entry groups and asset packs. It is read from
 * JSON and then indexed by OnAfterDeserialize, so Assets can look up a bundle, pack, packed asset,
 * build or entry group by name. Indexing also sets back-references: bundles and entries point to
 * their build, builds to this manifest, and packed assets to their pack, which Assets.IsDownloaded
 * and GetDownloadedSize rely on. The indexes are not serialized, so an instance deserialized
 * without LoadFromJson has empty lookups.
 */
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace xasset
{
    [System.Serializable]
    public class Versions
    {
        public static string Filename => "Versions.json";

        [System.NonSerialized] private readonly Dictionary<string, PackedAsset> m_assets = new Dictionary<string, PackedAsset>();

        [System.NonSerialized] private readonly Dictionary<string, BuildVersion> m_builds = new Dictionary<string, BuildVersion>();

        [System.NonSerialized] private readonly Dictionary<string, BuildBundle> m_bundles = new Dictionary<string, BuildBundle>();

        [System.NonSerialized] private readonly Dictionary<string, List<BuildEntry>> m_entries = new Dictionary<string, List<BuildEntry>>();

        [System.NonSerialized] private readonly Dictionary<string, AssetPack> m_packs = new Dictionary<string, AssetPack>();

        public List<BuildVersion> builds = new List<BuildVersion>();

        public static Versions LoadFromFile(string file)
        {
            // A missing file gives an empty manifest whose lookups all fail.
            if (!File.Exists(file)) return new Versions();
            var json = File.ReadAllText(file);
            return LoadFromJson(json);
        }

        public static Versions LoadFromJson(string json)
        {
            var obj = JsonConvert.DeserializeObject<Versions>(json);
            obj.OnAfterDeserialize();
            return obj;
        }

        public static string dataPath { get; set; }

        public static string basePath { get; set; }

        public static ulong GetDownloadSize()
        {
            return 0;
        }

        public void OnBeforeSerialize()
        {
        }

        /// <summary>
        /// 反序列化之后
        /// 建立索引
        /// </summary>
        public void OnAfterDeserialize()
        {
            m_assets.Clear();
            m_builds.Clear();
            m_bundles.Clear();
            m_entries.Clear();
            m_packs.Clear();
            foreach (var build in builds)
            {
                build.versions = this;
                // Builds with the same name overwrite each other in the index, and the later one
                // wins.
                m_builds[build.name] = build;
                foreach (var bundle in build.bundles)
                {
                    bundle.build = build;
                    Remap(bundle);
                }

                foreach (var entry in build.entries)
                {
                    entry.build = build;
                    // Entries are grouped by group name, so entries from different builds that
                    // share a group end up in one list.
                    if (!m_entries.TryGetValue(entry.group, out var list))
                    {
                        list = new List<BuildEntry>();
                        m_entries[entry.group] = list;
                    }

                    list.Add(entry);
                }

                foreach (var pack in build.packs) Remap(pack);
            }
        }

        /// <summary>
        /// One dictionary maps a bundle's file name, its name and every asset path it contains to
        /// the bundle, so a key shared by two bundles resolves to the one remapped last.
        /// </summary>
        private void Remap(BuildBundle _bundle)
        {
            m_bundles[_bundle.file] = _bundle;
            m_bundles[_bundle.name] = _bundle;
            foreach (var item in _bundle.assets) m_bundles[item] = _bundle;
        }

        /// <summary>
        /// A pack is reachable by both name and file name, and each child asset gets its pack
        /// back-reference and is indexed by its file name.
        /// </summary>
        private void Remap(AssetPack _pack)
        {
            m_packs[_pack.name] = _pack;
            m_packs[_pack.file] = _pack;
            foreach (var item in _pack.files)
            {
                item.pack = _pack;
                m_assets[item.file] = item;
            }
        }

        public override string ToString()
        {
            // Example: builds with versions 3 and 7 give "3.7".
            return string.Join(".", builds.ConvertAll(build => build.version.ToString()));
        }

        public bool TryGetBuild(string _build, out BuildVersion _result)
        {
            return m_builds.TryGetValue(_build, out _result);
        }

        public bool TryGetEntry(string _pack, out List<BuildEntry> _result)
        {
            return m_entries.TryGetValue(_pack, out _result);
        }

        public bool TryGetPack(string _pack, out AssetPack _result)
        {
            return m_packs.TryGetValue(_pack, out _result);
        }

        public bool TryGetBundle(string _asset, out BuildBundle _result)
        {
            return m_bundles.TryGetValue(_asset, out _result);
        }

        public bool TryGetAsset(string _file, out PackedAsset _result)
        {
            return m_assets.TryGetValue(_file, out _result);
        }

        /// <summary>
        /// Replaces a build of the same name in the list and the build index only; the bundle,
        /// pack, asset and entry indexes keep their old contents until OnAfterDeserialize runs
        /// again.
        /// </summary>
        public void SetBuild(string _build, BuildVersion _value)
        {
            if (m_builds.TryGetValue(_build, out var old)) builds.Remove(old);
            m_builds[_build] = _value;
            builds.Add(_value);
        }

        /// <summary>
        /// True for any key that TryGetBundle or TryGetPack accepts, which includes asset paths
        /// listed inside bundles.
        /// </summary>
        public bool Contains(string _asset)
        {
            return TryGetBundle(_asset, out _) || TryGetPack(_asset, out _);
        }
    }

    [System.Serializable]
    public class ResVersion : FileVersion
    {
        /// <summary>
        /// The name embeds both name and hash: name "12" with hash "ab" gives
        /// versions_v12_ab.bundle.
        /// </summary>
        public override string file => "versions_v" + name + "_" + hash + ".bundle";

        /// <summary>
        /// Compares by hash only and ignores the name; HashSet and Dictionary do not call this
        /// overload, since they use object.Equals.
        /// </summary>
        public bool Equals(ResVersion _obj)
        {
            return hash == _obj.hash;
        }
    }

    [System.Serializable]
    public class BuildBundle : FileVersion
    {
        [System.NonSerialized] public BuildVersion build;

        /// <summary>
        /// Asset paths contained in this bundle, each indexed by Versions.Remap to point back to
        /// it.
        /// </summary>
        public string[] assets = System.Array.Empty<string>();

        public int[] deps = System.Array.Empty<int>();

        public ulong offset;
    }

    [System.Serializable]
    public class BuildEntry
    {
        [System.NonSerialized] public BuildVersion build;

        public string group;

        public List<int> bundleIds = new List<int>();
    }

    [System.Serializable]
    public class BuildVersion
    {
        public string name;

        public int version;

        public List<BuildBundle> bundles = new List<BuildBundle>();

        public List<BuildEntry> entries = new List<BuildEntry>();

        public List<AssetPack> packs = new List<AssetPack>();

        [System.NonSerialized] public Versions versions;
    }
}
