/*
 * Keeps a process-wide registry of RegistryEntry objects, each keyed by a GUID token string.
 * GetOrCreateEntry matches entries to commands by object reference, so calling it again with the
 * same command returns the existing token. Callers then use that token to read or set the enabled
 * flag, add to the use count, list entries, or remove one. The methods that touch the shared
 * static q lock on q itself. FindByOwner takes no lock of its own; GetOrCreateEntry calls it while
 * already holding that lock. FindEntries returns Clone copies, so changing IsEnabled or UseCount
 * on a returned entry does not change the registered one.
 */
using System;
#pragma warning disable 419

namespace App.Licensing
{
    internal class CacheRegistry
    {
        /*
        **  static member declarations
        */
        private static ColumnLengthMap<string, RegistryEntry> q = new ColumnLengthMap<string, RegistryEntry>();

        /// <summary>
        /// Returns the token of the entry owned by this exact command object. A new entry with a
        /// fresh GUID token is created and registered only when none exists. On repeat calls for
        /// the same command, info is not used and the first entry's Options stay as they were.
        /// </summary>
        public static string GetOrCreateEntry(CommandBase command, OwnerInfo info)
        {
            lock (q)
            {
                // The search and the insert run under one lock, so two threads passing the same
                // command cannot both create an entry.
                RegistryEntry entry = FindByOwner(command);
                if (entry == null)
                {
                    entry = new RegistryEntry(command, info);
                    q.JN(entry.Token, entry);
                }

                return entry.Token;
            }
        }

        /// <summary>
        /// A non-empty token does a direct lookup, giving at most one result; connectionKey narrows
        /// that result only when it is not null. Otherwise every entry is scanned, and each
        /// non-null filter must match ignoring case. For example, FindEntries(null, null) returns
        /// clones of all entries.
        /// </summary>
        public static RegistryEntry[] FindEntries(string connectionKey, string token)
        {
            lock (q)
            {
                ObjectList<RegistryEntry> found = new ObjectList<RegistryEntry>();
                if (!PlatformFilter.IsNullOrEmpty(token))
                {
                    RegistryEntry entry = LookupEntry(token);
                    if (entry != null && (connectionKey == null || PlatformFilter.EqualsIgnoreCase(entry.ConnectionKey, connectionKey)))
                    {
                        found.Add(entry.Clone());
                    }
                }
                else
                {
                    // Scan branch: a null connectionKey or null token means that filter is not
                    // applied.
                    KeyIterator keys = q.n();
                    while (keys.lo())
                    {
                        RegistryEntry entry = q.w((string) keys.ls());
                        if (connectionKey != null && !PlatformFilter.EqualsIgnoreCase(connectionKey, entry.ConnectionKey))
                        {
                            continue;
                        }
                        if (token != null && !PlatformFilter.EqualsIgnoreCase(token, entry.Token))
                        {
                            continue;
                        }
                        found.Add(entry.Clone());
                    }
                }

                return found.ToArray();
            }
        }

        /// <summary>
        /// A null or unknown token reads as disabled, and new entries also start with IsEnabled
        /// false.
        /// </summary>
        public static bool IsEntryEnabled(string token)
        {
            if (token != null)
            {
                lock (q)
                {
                    RegistryEntry entry = LookupEntry(token);
                    if (entry != null)
                    {
                        return entry.IsEnabled;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Does nothing for a null or unregistered token.
        /// </summary>
        public static void SetEntryEnabled(string token, bool enabled)
        {
            if (token != null)
            {
                lock (q)
                {
                    RegistryEntry entry = LookupEntry(token);
                    if (entry != null)
                    {
                        entry.IsEnabled = enabled;
                    }
                }
            }
        }

        /// <summary>
        /// count is added without any range check, so a negative count lowers UseCount.
        /// </summary>
        public static void AddUseCount(string token, long count)
        {
            if (token != null)
            {
                lock (q)
                {
                    RegistryEntry entry = LookupEntry(token);
                    if (entry != null)
                    {
                        entry.UseCount += count;
                    }
                }
            }
        }

        public static void RemoveEntry(string token)
        {
            lock (q)
            {
                if (q.ContainsKey(token))
                {
                    q.k(token);
                }
            }
        }

        /// <summary>
        /// The object cast forces a reference comparison, so only the very same command instance
        /// matches, and the first such entry is returned.
        /// </summary>
        public static RegistryEntry FindByOwner(CommandBase command)
        {
            KeyIterator keys = q.n();
            while (keys.lo())
            {
                RegistryEntry entry = q.w((string) keys.ls());
                if ((object) command == entry.GetOwner())
                {
                    return entry;
                }
            }

            return null;
        }

        /// <summary>
        /// The nested lock(q) is re-entrant for a caller that already holds it, because C# lock
        /// uses Monitor, which lets the owning thread enter again.
        /// </summary>
        private static RegistryEntry LookupEntry(string token)
        {
            lock (q)
            {
                if (q.ContainsKey(token))
                {
                    return q.w(token);
                }
            }

            return null;
        }

    }

    /// <summary>
    /// Holds the identity of a registered command in readonly fields, plus two mutable fields,
    /// IsEnabled and UseCount, which are updated through CacheRegistry.
    /// </summary>
    internal class RegistryEntry
    {
        /*
        **  public final member declarations
        */
        public readonly string Token;
        public readonly string ConnectionKey;
        public readonly string OriginalText;
        public readonly OwnerInfo Options;

        /*
        **  member declarations
        */
        public bool IsEnabled = false;
        public long UseCount = 0L;

        /*
        **  private member declarations
        */
        private readonly object owner;

        /// <summary>
        /// Takes the connection key from command.v().ll() and the text from
        /// command.bdq.GetOriginal(), assigns a new token, and starts disabled with a use count of
        /// 0.
        /// </summary>
        public RegistryEntry(CommandBase command, OwnerInfo info) : this(command, command.v().ll(), command.bdq.GetOriginal(), NewToken(), info, false, 0L)
        {
        }

        /// <summary>
        /// Full constructor shared by the public constructor and Clone; it lets Clone carry over
        /// the existing token instead of generating a new one.
        /// </summary>
        private RegistryEntry(object owner, string connectionKey, string originalText, string token, OwnerInfo options, bool enabled, long useCount)
        {
            this.owner = owner;
            Token = token;
            Options = options;
            IsEnabled = enabled;
            UseCount = useCount;
            ConnectionKey = connectionKey;
            OriginalText = originalText;
        }

        public object GetOwner()
        {
            return owner;
        }

        /// <summary>
        /// Copies every field into a new entry. The owner and Options references are shared rather
        /// than duplicated, so only IsEnabled and UseCount become independent of the original.
        /// </summary>
        public RegistryEntry Clone()
        {
            RegistryEntry e;
            e = new RegistryEntry(owner, ConnectionKey, OriginalText, Token, Options, IsEnabled, UseCount);
            return e;
        }

        /// <summary>
        /// Guid.NewGuid gives random 128-bit values, so tokens are unique in practice; ToString()
        /// produces the hyphenated 36-character form.
        /// </summary>
        private static string NewToken()
        {
            string a = System.Guid.NewGuid().ToString();
            return a;
        }
    }
}
