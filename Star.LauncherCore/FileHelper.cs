using System.IO;
using System.Linq;
using System.Reflection;

namespace Star.LauncherCore
{
    public static class FileHelper
    {
        /// <summary>
        ///     Reads an embedded file into a string
        /// </summary>
        /// <param name="name">name of the file (sub.sub.filename.extension)</param>
        /// <param name="assembly">Assembly from which to read. Defaults to current assembly</param>
        /// <returns></returns>
        public static string GetEmbeddedResourceString(string name, Assembly assembly = null)
        {
            // With no assembly given, reads from the one holding this code.
            if (assembly == null) assembly = Assembly.GetExecutingAssembly();
            // Matches by suffix, and Single throws when zero or several resource names end with
            // name, so the given name must be unique.
            var resourceName = assembly.GetManifestResourceNames().Single(str => str.EndsWith(name));
            using (var stream = assembly.GetManifestResourceStream(resourceName))
            using (var reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
