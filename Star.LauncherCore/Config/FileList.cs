/*
 * Serializable pairing of a version string with its list of VersionFile entries.
 */
using System;
using System.Collections.Generic;

namespace Star.LauncherCore.Config
{
    [Serializable]
    public class FileList
    {
        public string version;
        public List<VersionFile> files = new List<VersionFile>();
    }
}
