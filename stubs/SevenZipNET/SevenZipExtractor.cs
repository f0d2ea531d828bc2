// Stand-in for SevenZipNET (a wrapper of the 7-Zip command line, not served by any registry):
// the one call the launcher makes, extracting a whole archive, is handed to SharpCompress.
using System.Linq;
using SharpCompress.Archives;
using SharpCompress.Common;

namespace SevenZipNET
{
    public class SevenZipExtractor
    {
        private readonly string archivePath;

        public SevenZipExtractor(string archivePath)
        {
            this.archivePath = archivePath;
        }

        /// <summary>
        /// Extracts every entry into the directory, under its path in the archive or by its name alone.
        /// </summary>
        public void ExtractAll(string outputDirectory, bool keepStructure, bool overwrite)
        {
            using (var archive = ArchiveFactory.Open(archivePath))
            {
                foreach (var entry in archive.Entries.Where(x => !x.IsDirectory))
                {
                    entry.WriteToDirectory(outputDirectory, new ExtractionOptions { ExtractFullPath = keepStructure, Overwrite = overwrite });
                }
            }
        }
    }
}
