/*
 * Request that extracts every .bundle archive under an input folder (default DataCache/ZipFiles)
 * into an output folder (default DataCache/Bundles). OnStart collects the files and hands them to
 * a background Parallel.ForEach. After each file, every worker bumps a shared counter with
 * Interlocked, whether or not extraction succeeded. OnUpdate, polled through Request.Update, turns
 * that counter into progress and completes once all files are counted. An archive is extracted
 * only when its length equals the zip size recorded for it in the remote Versions or the local
 * AssetPacks, so incomplete downloads stay in place.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace xasset
{
    public class DecompressRequest : Request
    {
        private int m_index;
        private readonly List<string> m_files = new List<string>();
        public int count { get; private set; }

        public int index => m_index;

        public string outputPath { get; set; }

        public string inputPath { get; set; }

        public static DecompressRequest Get()
        {
            return new DecompressRequest();
        }

        /// <summary>
        /// Returns silently and leaves the archive on disk when the manifest is not loaded, the
        /// name is unknown, or the length differs from the expected zip size.
        /// </summary>
        private void Decompress(string _file)
        {
            var info = new FileInfo(_file);
            var bundle = Path.GetFileName(_file);
            if (Assets.versions == null) return;
            if (Assets.versions.TryGetBundle(bundle, out var buildBundle))
            {
                if (info.Length != (long) buildBundle.zipSize) return;
                Assets.Decompress(_file, outputPath);
            }
            else if (Assets.versions.TryGetPack(bundle, out var pack))
            {
                if (info.Length != (long) pack.zipSize) return;
                Assets.Decompress(_file, outputPath);
            }
            else
            {
                if (Assets.assetPacks == null) return;
                if (!Assets.assetPacks.TryGetPack(bundle, out pack)) return;
                if (info.Length != (long) pack.zipSize) return;
                Assets.Decompress(_file, outputPath);
            }
        }

        protected override void OnStart()
        {
            if (string.IsNullOrEmpty(inputPath)) inputPath = Assets.dataPath + "/" + "ZipFiles";
            var files = Directory.Exists(inputPath) ? Directory.GetFiles(inputPath, "*.bundle", SearchOption.AllDirectories) : new string[0];
            m_files.AddRange(files);
            count = m_files.Count;
            // With no archives the status is set to Completed straight away and no background work
            // starts.
            if (count == 0)
            {
                status = RequestStatus.Completed;
                return;
            }

            if (string.IsNullOrEmpty(outputPath)) outputPath = Assets.dataPath + "/" + "Bundles";
            if (!Directory.Exists(outputPath)) Directory.CreateDirectory(outputPath);
            Task.Run(() =>
            {
                Parallel.ForEach(m_files, _file =>
                {
                    try
                    {
                        Decompress(_file);
                    }
                    catch (System.Exception e)
                    {
                        // 解压失败也要计数，请求才能以失败结束
                        error = e.Message;
                    }
                    Interlocked.Increment(ref m_index);
                });
            });
        }

        protected override void OnUpdate()
        {
            if (m_index < m_files.Count)
            {
                // Example: 3 of 12 files finished gives 0.25. Once the counter reaches the file
                // count, status becomes Completed and Request.Update then calls Complete.
                progress = m_index * 1f / count;
                return;
            }

            status = RequestStatus.Completed;
        }

        protected override void OnComplete()
        {
        }
    }
}
