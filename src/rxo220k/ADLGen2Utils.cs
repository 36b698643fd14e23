namespace rxo220k
{
    using System;

    /// <summary>
    /// Provides the various static operation related to the Azure generation 2, file storage.
    /// </summary>
    internal sealed class ADLGen2Utils
    {
        /// <summary>
        /// Clears the last character on the absoultePath if it ends with '/' or '\' characters
        /// </summary>
        /// <param name="absolutePath"> The absolute path to be changed</param>
        /// <returns> The absolute path removed trailing chars</returns>
        public static string removeTrailingSlashes(string absolutePath)
        {
            if (absolutePath.EndsWith("/") || absolutePath.EndsWith("\\"))
            {
                return absolutePath.Substring(0, absolutePath.Length - 1);
            }
            else
            {
                return absolutePath;
            }
        }
        /// <summary>
        /// Constructs the final path
        /// </summary>
        /// <param name="fileSystem"> The source fileSystem</param>
        /// <param name="path"> The path within filesystem</param>
        /// <param name="hasSAS"> If it has a SAS or not</param>
        /// <returns> The constructed end path</returns>
        public static string constructPath(string fileSystem, string path, bool hasSAS)
        {
            return WnC.mE(
                ((hasSAS && !fileSystem.StartsWith("/")) ? "/" : "") + fileSystem
                + ((path.StartsWith("/") || path.Length == 0) ? "" : "/")
                + path);
        }

        /// <summary>
        /// Constructs the URI for the account
        /// </summary>
        /// <param name="prefix"> The SSL Prefix or not</param>
        /// <param name="account"> The account to connect to</param>
        /// <param name="cloudRegion"> The cloudRegion for the account</param>
        /// <returns> The fully formatted account URI</returns>
        public static string constructAccountURI(string prefix, string account, string cloudRegion)
        {
            return "http" + (prefix.StartsWith("abfss://") ? "s" : "") + "://"
                + account + "." + getADLHost(cloudRegion) + "/";
        }

        /// <summary>
        /// Obtains the proper ADS gen 2 URI based on the passed cloud region
        /// </summary>
        /// <param name="cloudRegion">The cloud region</param>
        /// <returns>The end URI format</returns>
        private static string getADLHost(string cloudRegion)
        {
            if (WnC.Ep(cloudRegion, "USGOVT"))
            {
                return "dfs.core.usgovcloudapi.net";
            }
            return "dfs.core.windows.net";
        }
    }

}
