/*
 * Maps a key to one provider. OpenFile builds a stream or file provider from the connection
 * context, OpenPath builds a file provider for a path, and Release closes the provider stored
 * under a key. Synchronized makes each method hold the cache instance's lock for the whole call.
 */
using EvdeFen.Sql;
using System;
using System.Runtime.CompilerServices;

namespace SharePointConnector
{
    /// <summary>
    /// The cache is static, so providers are shared by every instance across the process; one
    /// session at a time opens or releases them.
    /// </summary>
    internal sealed class SheetProviderCache
    {
        private static readonly ValueMap<string, SheetProvider> providers = new ValueMap<string, SheetProvider>();
        [MethodImpl(MethodImplOptions.Synchronized)]
        public SheetProvider OpenFile(string key, ConnectionContext context)
        {
            // A stored provider is returned whatever the current context holds.
            if (providers.ContainsKey(key))
            {
                return providers.D(key);
            }

            SheetProvider provider;
            object file = context.GetObject("file");
            // The flag comes from the connection property EnableOleDbCompatibility, with false as
            // the fallback passed to ToBoolean.
            bool oleDbCompatible = AttributeMatcher.ToBoolean(((IDataConnection)context.GetObject("connection")).GetConnectionProperty("EnableOleDbCompatibility"), false);
            // A Stream under "file" gives a stream provider; anything else uses the "file" input
            // as a path.
            if (file is System.IO.Stream)
            {
                provider = new StreamSheetProvider((ByteSource2)(System.IO.Stream)file, oleDbCompatible);
            }
            else
            {
                provider = new FileSheetProvider(context.GetInput("file"), oleDbCompatible);
            }
            providers.MI(key, provider);
            return provider;
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        public SheetProvider OpenPath(string key, bool oleDbCompatible, string path)
        {
            if (providers.ContainsKey(key))
            {
                SheetProvider existing = providers.D(key);
                // A stored provider is reused only if it is a file provider for the same path,
                // compared case-sensitively. Otherwise a new provider is stored under key.
                if (existing is FileSheetProvider && path.Equals(((FileSheetProvider)((object)existing)).GetFilePath()))
                {
                    return existing;
                }
            }
            SheetProvider provider = new FileSheetProvider(path, oleDbCompatible);
            providers.MI(key, provider);
            return provider;
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void Release(string key)
        {
            // Unknown keys are ignored.
            if (!providers.ContainsKey(key))
            {
                return;
            }
            providers.L(key).Close();
        }
    }
}
