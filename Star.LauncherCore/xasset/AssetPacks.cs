/*
 * Keeps a JSON-backed catalogue of asset packs. Each pack is one file that holds several packed
 * assets at byte offsets. Two in-memory indexes sit beside the list, one keyed by pack file name
 * and one by asset file name. The indexes are not serialized, so Load rebuilds them through
 * OnAfterDeserialize, and AddPack, Clear and Remove keep them in step with the data list. Every
 * mutating call sets a dirty flag, and Save writes only when that flag is set, then clears it.
 */
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace xasset
{
    [System.Serializable]
    public class PackedAsset
    {
        public string file;
        public ulong offset;
        /// <summary>
        /// Back-reference filled by RemappingAssets or Versions.Remap, so a packed asset can find
        /// the pack file holding its bytes; it is left out of the JSON.
        /// </summary>
        [System.NonSerialized] public AssetPack pack;

        public ulong size;

        /// <summary>
        /// Takes the file name and size from the version; _offset is where this asset's bytes begin
        /// inside its pack file.
        /// </summary>
        public static PackedAsset Create(FileVersion _version, ulong _offset)
        {
            return new PackedAsset {file = _version.file, size = _version.size, offset = _offset};
        }
    }

    [System.Serializable]
    public class AssetPack : FileVersion
    {
        public List<PackedAsset> files = new List<PackedAsset>();
    }

    [System.Serializable]
    public class AssetPacks
    {
        public static readonly string Filename = "AssetPacks".ToLower() + ".json";

        public List<AssetPack> data = new List<AssetPack>();

        [System.NonSerialized] private readonly Dictionary<string, PackedAsset> m_assets = new Dictionary<string, PackedAsset>();

        [System.NonSerialized] private readonly Dictionary<string, AssetPack> m_packs = new Dictionary<string, AssetPack>();

        public static bool enabled { get; set; } = true;

        private bool m_dirty;

        public void OnBeforeSerialize()
        {
        }

        public void OnAfterDeserialize()
        {
            m_packs.Clear();
            foreach (var item in data)
            {
                RemappingPack(item);
            }
        }

        private void RemappingPack(AssetPack _pack)
        {
            m_packs[_pack.file] = _pack;
            RemappingAssets(_pack);
        }

        public bool TryGetPack(string _pack, out AssetPack _version)
        {
            return m_packs.TryGetValue(_pack, out _version);
        }

        public bool TryGetAsset(string _file, out PackedAsset _result)
        {
            return m_assets.TryGetValue(_file, out _result);
        }

        private void RemappingAssets(AssetPack _pack)
        {
            foreach (var item in _pack.files)
            {
                // When two packs list the same asset file name, the pack remapped last wins the
                // lookup.
                m_assets[item.file] = item;
                item.pack = _pack;
            }
        }

        public void AddPack(AssetPack _pack)
        {
            data.Add(_pack);
            m_packs[_pack.file] = _pack;
            RemappingAssets(_pack);
            m_dirty = true;
        }

        public void Save(string _file)
        {
            // A freshly loaded catalogue is not dirty, so nothing is written until AddPack, Clear
            // or Remove has run.
            if (!m_dirty) return;
            m_dirty = false;
            var dir = Path.GetDirectoryName(_file);
            if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir)) Directory.CreateDirectory(dir);
            var json = JsonConvert.SerializeObject(this);
            File.WriteAllText(_file, json);
        }

        public static AssetPacks Load(string _file)
        {
            // A missing file yields an empty catalogue rather than an error.
            if (!File.Exists(_file)) return new AssetPacks();
            var json = File.ReadAllText(_file);
            var obj = JsonConvert.DeserializeObject<AssetPacks>(json);
            obj.OnAfterDeserialize();
            return obj;
        }

        public void Clear()
        {
            data.Clear();
            m_packs.Clear();
            m_assets.Clear();
            m_dirty = true;
        }

        public void Remove(AssetPack _pack)
        {
            data.Remove(_pack);
            m_packs.Remove(_pack.file);
            foreach (var item in _pack.files)
            {
                m_assets.Remove(item.file);
            }

            m_dirty = true;
        }
    }
}
