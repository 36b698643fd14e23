using System.IO;
using System.Reflection;

namespace HubSpotConnector
{
    /// <summary>
    /// Reads files and resources: C reads a file's bytes, Text a resource of the assembly (by name)
    /// or, when the assembly has none, a file of that name beside it.
    /// </summary>
    internal static class ResourceLoader
    {
        /// <summary>The bytes of the file at the location, for the operation's settings; the mode is the access wanted (2 reads).</summary>
        public static byte[] C(IConnectionSettings settings, string location, int mode)
        {
            string path = System.Environment.ExpandEnvironmentVariables(location);
            if (!File.Exists(path)) throw new ConnectorException("500", "The file " + location + " was not found.");
            return File.ReadAllBytes(path);
        }

        /// <summary>The text of the file at the location (UTF-8).</summary>
        public static string W(IConnectionSettings settings, string location, int mode) => System.Text.Encoding.UTF8.GetString(C(settings, location, mode));

        public static string o(IConnectionSettings settings, string location, int mode) => W(settings, location, mode);

        internal static string Text(string name)
        {
            Assembly assembly = typeof(ResourceLoader).Assembly;
            using (Stream stream = assembly.GetManifestResourceStream(name))
            {
                if (stream != null)
                    using (StreamReader reader = new StreamReader(stream)) return reader.ReadToEnd();
            }
            string beside = Path.Combine(Path.GetDirectoryName(assembly.Location) ?? "", name);
            return File.Exists(beside) ? File.ReadAllText(beside) : null;
        }
    }
}
