using System.Runtime.InteropServices;

namespace SharePointConnector {
    /// <summary>
    /// Reports the name of the operating system platform the program runs on.
    /// </summary>
    internal class PlatformInfo {
        /// <summary>
        /// Returns "Windows", "Unix" or "Mac", or an empty string for any other platform.
        /// </summary>
        public static string GetPlatformName() {
            // Platforms are tested in a fixed order and the first match wins; Linux is reported as
            // "Unix".
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows)) {
                return "Windows";
            }
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux)) {
                return "Unix";
            }
            if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX)) {
                return "Mac";
            }
            // Callers get an empty string rather than null when the platform is none of the three.
            return "";
        }

        public PlatformInfo() {
        }
    }
}
