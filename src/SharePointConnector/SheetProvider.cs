/*
 * Keeps one reader per scope and sheet for a source, and leaves reader creation to a subclass.
 * FileSheetProvider builds a fresh context over a file path for each reader and picks a range
 * reader or a buffered reader. StreamSheetProvider shares one context over a stream and always
 * returns a caching reader. GetSharedString resolves a defined name, and for files also a table
 * name, to its reference text. A separate string map stores values by key, and Close resets every
 * reader and forgets them.
 */
namespace SharePointConnector
{
    internal abstract class SheetProvider
    {
        private sealed class ProviderEntry
        {
            public SheetProvider.CacheKey Key;
            public SheetReader2 Reader;
        }

        private sealed class CacheKey
        {
            public readonly string Id;
            /// <summary>
            /// Id joins scope and sheet with "_"; GetOrCreateReader compares Ids ignoring case.
            /// </summary>
            public CacheKey(string scope, string sheet)
            {
                this.Id = scope + "_" + sheet;
            }
        }

        /// <summary>
        /// On a hit, the stored reader is returned as it is, and this call's maxRows, skip, filter
        /// and flags are ignored; they only apply when a reader is created. Entries are added only
        /// on a miss, so each Id appears at most once.
        /// </summary>
        public SheetReader2 GetOrCreateReader(string scope, string sheet, int maxRows, int skip, string filter, ReadFlags flags)
        {
            SheetProvider.ProviderEntry entry = null;
            SheetProvider.CacheKey key = new SheetProvider.CacheKey(scope, sheet);
            for (int i = 0; i < this.entries.GetCount(); i++)
            {
                if (AttributeMatcher.EqualsIgnoreCase(key.Id, this.entries.Get(i).Key.Id))
                {
                    entry = this.entries.Get(i);
                }
            }
            if (entry != null)
            {
                return entry.Reader;
            }
            ReadOptions options = new ReadOptions();
            options.Skip = skip;
            options.MaxRows = maxRows;
            options.Filter = filter;
            options.Options = flags;
            entry = new SheetProvider.ProviderEntry();
            entry.Key = key;
            entry.Reader = this.CreateReader(sheet, options);
            this.entries.Add(entry);
            return entry.Reader;
        }
        public abstract SheetReader2 CreateReader(string name, ReadOptions options);
        /// <summary>
        /// CachedSheetReader keeps its rows across Reset, so its cache is cleared explicitly. After
        /// Close, the next GetOrCreateReader builds new readers.
        /// </summary>
        public void Close()
        {
            for (int i = 0; i < this.entries.GetCount(); i++)
            {
                SheetProvider.ProviderEntry entry = this.entries.Get(i);
                entry.Reader.Reset();
                if (entry.Reader is CachedSheetReader)
                {
                    ((CachedSheetReader)((object)entry.Reader)).ClearCache();
                }
            }
            this.entries.Clear();
        }
        public abstract string GetSharedString(string name);
        public void SetValue(string key, string value)
        {
            if (this.values.ContainsKey(key))
            {
                this.values.L(key);
            }
            this.values.MI(key, value);
        }
        /// <summary>
        /// Returns null for a key that was never set.
        /// </summary>
        public string GetValue(string key)
        {
            string result;
            if (this.values.ContainsKey(key))
            {
                result = this.values.D(key);
            }
            else
            {
                result = null;
            }
            return result;
        }

        public static class ReaderFactory
        {
            /// <summary>
            /// The name is first resolved through the context. If the result has '#' or '!' and
            /// parses as a sheet and range, a range reader is built. Any other result, including
            /// null, keeps name as the sheet name for a buffered reader. For example, a name
            /// resolving to "Data!B3:D20" reads rows 3 to 20 of Data.
            /// </summary>
            public static SheetReader2 Create(SheetReader3 context, string name, ReadOptions options)
            {
                SheetReference reference = SheetReference.Parse(context.ResolveSharedString(name));
                SheetReader2 result;
                if (reference != null)
                {
                    result = new RangeSheetReader(reference, options, context);
                }
                else
                {
                    result = new BufferedSheetReader(name, options, context);
                }
                return result;
            }
        }
        private readonly ItemList<SheetProvider.ProviderEntry> entries = new ItemList<SheetProvider.ProviderEntry>();
        private ValueMap<string, string> values = new ValueMap<string, string>();
    }

    internal sealed class FileSheetProvider : SheetProvider
    {
        /// <summary>
        /// Set from the latest reader's CreateOptions and handed to the next SheetReader3 this
        /// provider builds.
        /// </summary>
        private PartContext partContext;
        private readonly string filePath;
        private bool oleDbCompatible;
        public FileSheetProvider(string path, bool oleDbCompatible)
        {
            this.filePath = path;
            this.partContext = null;
            this.oleDbCompatible = oleDbCompatible;
        }
        /// <summary>
        /// Each call opens its own SheetReader3 on the file.
        /// </summary>
        public override SheetReader2 CreateReader(string name, ReadOptions options)
        {
            SheetReader3 reader;
            if (this.partContext == null)
            {
                reader = new SheetReader3(this.filePath, this.oleDbCompatible);
            }
            else
            {
                reader = new SheetReader3(this.filePath, this.partContext, this.oleDbCompatible);
            }
            this.partContext = reader.CreateOptions();
            reader.SetOptions(options.Options);
            reader.SetDimensionRef(options.Filter);
            return SheetProvider.ReaderFactory.Create(reader, name, options);
        }
        public override string GetSharedString(string name)
        {
            WorkbookSheetReader workbook;
            TablePartReader[] tables;

            if (this.partContext == null)
            {
                // Without a stored partContext, a temporary reader is opened only to build one.
                // The finally block closes it even if CreateOptions throws, and partContext stays
                // for later calls.
                SheetReader3 reader = null;
                try
                {
                    reader = new SheetReader3(this.filePath, this.oleDbCompatible);
                    this.partContext = reader.CreateOptions();
                    workbook = this.partContext.Workbook;
                    tables = this.partContext.Tables;
                }
                finally
                {
                    if (reader != null)
                    {
                        reader.CloseAll();
                    }
                }
            }
            else
            {
                workbook = this.partContext.Workbook;
                tables = this.partContext.Tables;
            }
            // Defined names are tried first. Only if none matches are table names searched, in
            // array order, and the first table holding the name wins. A null result means neither
            // source knows the name.
            string text = workbook.ResolveDefinedName(name);
            if (text == null && tables != null)
            {
                for (int i = 0; i < tables.Length; i++)
                {
                    ValueMap<string, string> tableNames = tables[i].GetTableNames();
                    if (tableNames.ContainsKey(name))
                    {
                        text = tableNames.D(name);
                        break;
                    }
                }
            }
            return text;
        }
        public string GetFilePath()
        {
            return this.filePath;
        }
    }

    /// <summary>
    /// Builds one SheetReader3 over the stream and shares it with every reader this provider
    /// creates. Each CreateReader sets options and the dimension ref on that shared reader again,
    /// so the settings of the latest call are the ones in effect.
    /// </summary>
    internal sealed class StreamSheetProvider : SheetProvider
    {
        private readonly ByteSource2 stream;
        private readonly SheetReader3 reader;
        public StreamSheetProvider(ByteSource2 stream, bool oleDbCompatible)
        {
            this.stream = stream;
            this.reader = new SheetReader3(this.stream, oleDbCompatible);
        }
        public override SheetReader2 CreateReader(string name, ReadOptions options)
        {
            this.reader.SetOptions(options.Options);
            this.reader.SetDimensionRef(options.Filter);
            return new CachedSheetReader(name, options, this.reader);
        }
        public override string GetSharedString(string name)
        {
            // Only defined names are resolved here; table names are not searched.
            return this.reader.CreateOptions().Workbook.ResolveDefinedName(name);
        }
    }
}
