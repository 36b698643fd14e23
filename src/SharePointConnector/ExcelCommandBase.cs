/*
 * Serves as the base for the Excel commands. Initialize stores the context and builds the single
 * property object that each command sends with its requests. ApplyProperties reads the connection
 * properties and turns the URI or ExcelFile into one or more workbook paths, either by listing a
 * local folder or by downloading a cloud file to a temporary path. It copies the reading options,
 * the table definitions and the header layout, then adds criteria, ordering and a limit from the
 * parsed query. When changes are buffered, it opens the file once and keeps the handle on the
 * connection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using EvdeFen.Sql;
using SharePointConnector;

namespace SharePointConnector {
   internal class ExcelCommandBase {
      /// <summary>
      /// Initialize sets this, and ApplyProperties and the helpers read the connection and query
      /// from it, so Initialize must run before any other member.
      /// </summary>
      protected internal ConnectionContext Context;
      protected internal JsonNodeBuilder Properties;
      /// <summary>
      /// ApplyProperties fills these from the context objects "connection" and "query". Parser can
      /// be null, which the code checks before using it.
      /// </summary>
      protected internal ConnectionContext2 Connection;
      protected internal QueryFormatter QueryBuilder;
      protected internal SqlParser Parser;
      protected internal CommandSelector Selector;
      /// <summary>
      /// This stays null unless the LogFile connection property is set.
      /// </summary>
      protected internal ILogger Logger;

      /// <summary>
      /// ListExcelFiles searches these patterns in this order, so within each folder .xlsx files
      /// are listed before .xlsm files.
      /// </summary>
      private static string[] FilePatterns = new string[] { "*.xlsx", "*.xlsm" };
      /// <summary>
      /// Static and shared by every instance. Entries are keyed by a stream's hash code as text,
      /// and every access goes through StreamLock.
      /// </summary>
      private static PropertyDictionary OpenStreams = new PropertyDictionary();
      private static Object StreamLock = new Object();

      public void Initialize(ConnectionContext context) {
         this.Context = context;
         // Each call builds a fresh property object, so values from an earlier Initialize are not
         // carried over.
         Properties = JsonObjectFactory.Create();
         ApplyProperties(Properties);
      }

      public static bool TableExists(ConnectionContext2 connection, string tableName) {
         try {
            // Lists all tables with no catalog, schema or name filter and compares names ignoring
            // case. A null list counts as no match. Any failure, including one from GetTables, is
            // rethrown as a ParseException named TableExistException.
            TableInfo[] tables = connection.GetTables((string) null, (string) null, (string) null);

            if (tables != null) {
               for (int index = 0; index < tables.Length; index++) {
                  if (AttributeMatcher.EqualsIgnoreCase(tables[index].GetTableName(), tableName)) {
                     return true;
                  }
               }
            }
         } catch (Exception ex) {
            throw new ParseException("TableExistException", "", ex);
         }

         return false;
      }

      protected internal void ApplyProperties(JsonNodeBuilder properties) {
         this.QueryBuilder = new QueryFormatter();
         Connection = (ConnectionContext2)this.Context.GetObject("connection");
         Parser = (SqlParser)this.Context.GetObject("query");
         Selector = new CommandSelector(Connection, Parser);
         // These three flags are read first because the rules that follow depend on them.
         bool includeSubdirectories = Connection.GetBoolProperty("IncludeSubdirectories", false);
         bool aggregateFiles = Connection.GetBoolProperty("AggregateFiles", false);
         bool bufferChanges = AttributeMatcher.ParseBool(Connection.GetConnectionProperty("BufferChanges"), true);
         // AggregateFiles needs BufferChanges=false, and BufferChanges defaults to true. A
         // connection that only sets AggregateFiles=true therefore fails here.
         if (aggregateFiles & bufferChanges) {
            throw ExcelMessages.CreateException("ExecuteOperationException", AttributeMatcher.Format("The property {0} must be set to {1} when the property {2} is set to {3}", new string[]{
               "BufferChanges",
               "false",
               "AggregateFiles",
               "true"
            }), System.Array.Empty<object>());
         } else {
            if (aggregateFiles) {
               properties.SetAttribute("AggregateFiles", "true");
            } else {
               properties.SetAttribute("AggregateFiles", "false");
            }

            // CloseFile is always sent as the opposite of BufferChanges.
            if (bufferChanges) {
               properties.SetAttribute("CloseFile", "false");
            } else {
               properties.SetAttribute("CloseFile", "true");
            }
   
            string uri = StoragePathHelper.ResolveUri(Connection, properties);
            ItemList<string> files = new ItemList<string>();
            string allowFormula;
            string metadataUri;
            string crossSheetReferences;
            string logFile;
            string userConnection;
            string tempDb;
            string emptyValueReadMode;
            string nullValueReadMode;
            string nullValues;
            string enhancedSql;
            string detectionScheme;
            int rowScanDepth;
            string emptyTextMode;
            string recalculate;
            string ignoreCalcError;
            string formulaExtension;
            string typeDetectionScheme;
            string rowScanDepthValue;
            string header;
            string orientation;
            ValueMap<string, string> headers;
            ValueMap<string, string> orientations;
            ItemList<string> keys;
            IDataValueProvider iterator;
            TextBuffer headerLocation;
            if (!AttributeMatcher.IsNullOrEmpty(uri)) {
               properties.SetAttribute("URI", uri);
               string fileName = AttributeMatcher.GetFileName(uri);
               StorageKind kind = ConnectionTypeRegistry.DetectConnectionType(uri, Connection);
               // An unknown storage kind is rejected before any file is listed or downloaded.
               if (kind == StorageKind.Unknown) {
                  throw ExcelMessages.CreateException("ExecuteOperationException", AttributeMatcher.Format("The value \"{0}\" is not supported in the URI.", new string[]{uri}), System.Array.Empty<object>());
               }

               if (kind == StorageKind.PORTABLE) {
                  if (AttributeMatcher.StartsWith(uri, "file://", true)) {
                     uri = StringHelper.Substring(uri, 7);
                  }

                  // A local folder is accepted only with AggregateFiles. Every .xlsx and .xlsm
                  // file in it becomes an input file, including those in subfolders when
                  // IncludeSubdirectories is set, and any listing failure becomes one error naming
                  // the folder.
                  if (AttributeMatcher.IsDirectory(uri)) {
                     if (!aggregateFiles) {
                        throw ExcelMessages.CreateException("ExecuteOperationException", "Setting URI to a folder is only supported when AggregateFiles=true", System.Array.Empty<object>());
                     }
                     try {
                        files = this.ListExcelFiles(uri, includeSubdirectories, files);
                     } catch (Exception) {
                        throw ExcelMessages.CreateException("ExecuteOperationException", AttributeMatcher.Format("Failed to list the xlsx or xlsm file from the folder [{0}]", new string[]{uri}), System.Array.Empty<object>());
                     }
                  } else if (!AttributeMatcher.EndsWithAny(ExcelCommandBase2.Extensions, AttributeMatcher.ToLower(fileName))) {
                     throw ExcelMessages.CreateException("ExecuteOperationException", "You must specify an Excel file: Set the URI property to an .xlsx file or .xlsm file.", System.Array.Empty<object>());
                  } else {
                     files.Add(uri);
                  }
               } else {
                  // For a non-portable source, a URI with no file name is rejected when
                  // AggregateFiles is set. The extension check follows, and then the downloaded
                  // temporary copy becomes the only input file.
                  if (AttributeMatcher.IsNullOrEmpty(fileName) & aggregateFiles) {
                     throw ExcelMessages.CreateException("ExecuteOperationException", "The Aggregate Files is not supported for cloud sources.", System.Array.Empty<object>());
                  }

                  if (!AttributeMatcher.EndsWithAny(ExcelCommandBase2.Extensions, AttributeMatcher.ToLower(fileName))) {
                     throw ExcelMessages.CreateException("ExecuteOperationException", "You must specify an Excel file: Set the URI property to an .xlsx file or .xlsm file.", System.Array.Empty<object>());
                  }

                  files.Add(DownloadFile(properties));
               }
            } else {
               // Without a URI, ExcelFile is used as given, with no extension or existence check
               // here.
               string excelFile = Connection.GetConnectionProperty("ExcelFile");
               if (!AttributeMatcher.IsNullOrEmpty(excelFile)) {
                  files.Add(excelFile);
               }
            }

            // Every route has to produce at least one path. A folder with no Excel files, or a
            // connection with neither URI nor ExcelFile, ends up here.
            if (files.GetCount() == 0) {
               throw ExcelMessages.CreateException("ExecuteOperationException", "You must specify an Excel file: Set the URI property to an .xlsx file or .xlsm file.", System.Array.Empty<object>());
            } else {
               for (int index = 0; index < files.GetCount(); index++) {
                  // Each path is stored under the indexed "file" attribute, starting at index 0
                  // and in list order.
                  properties.SetIndexedAttribute("file", files.Get(index), index);
               }

               Connection.Log(LogLevel.Info, "ReadingLocalFile");
               allowFormula = Connection.GetConnectionProperty("AllowFormula");
               if (!AttributeMatcher.IsNullOrEmpty(allowFormula)) {
                  properties.SetAttribute("AllowFormula", allowFormula);
               }

               metadataUri = Connection.GetConnectionProperty("MetadataDiscoveryURI");
               if (!AttributeMatcher.IsNullOrEmpty(metadataUri)) {
                  properties.SetAttribute("MetadataFile", metadataUri);
               } else {
                  // With no MetadataDiscoveryURI, metadata comes from the first input file; for a
                  // folder, that is the first file found.
                  properties.SetAttribute("MetadataFile", files.Get(0));
               }

               crossSheetReferences = Connection.GetConnectionProperty("HasCrossSheetReferences");
               if (!AttributeMatcher.IsNullOrEmpty(crossSheetReferences)) {
                  properties.SetAttribute("HasCrossSheetReferences", crossSheetReferences);
               }

               logFile = Connection.GetConnectionProperty("LogFile");
               if (!AttributeMatcher.IsNullOrEmpty(logFile)) {
                  properties.SetAttribute("LogFile", logFile);
                  Logger = Connection.GetLogger();
               }

               if (AttributeMatcher.ParseBool(Connection.GetConnectionProperty("ReadOnly"), false)) {
                  properties.SetAttribute("ReadOnly", "true");
               }

               userConnection = Connection.GetConnectionProperty("_userconnection");
               if (!AttributeMatcher.IsNullOrEmpty(userConnection)) {
                  properties.SetAttribute("ConnectionId", userConnection);
               }

               tempDb = Connection.GetConnectionProperty("TempDb");
               if (!AttributeMatcher.IsNullOrEmpty(tempDb)) {
                  properties.SetAttribute("TempDb", tempDb);
               }

               emptyValueReadMode = Connection.GetConnectionProperty("EmptyValueReadMode");
               if (!AttributeMatcher.IsNullOrEmpty(emptyValueReadMode)) {
                  properties.SetAttribute("EmptyValueReadMode", emptyValueReadMode);
               }

               nullValueReadMode = Connection.GetConnectionProperty("NullValueReadMode");
               if (!AttributeMatcher.IsNullOrEmpty(nullValueReadMode)) {
                  properties.SetAttribute("NullValueReadMode", nullValueReadMode);
               }

               if (AttributeMatcher.ParseBool(Connection.GetConnectionProperty("ShowEmptyRows"), false)) {
                  properties.SetAttribute("showemptyrows", "true");
               }

               // Unlike most options, includecustomnames is always sent: "true" unless the
               // property parses as false.
               if (AttributeMatcher.ParseBool(Connection.GetConnectionProperty("includecustomnames"), true)) {
                  properties.SetAttribute("includecustomnames", "true");
               } else {
                  properties.SetAttribute("includecustomnames", "false");
               }

               nullValues = Connection.GetConnectionProperty("NullValues");
               if (!AttributeMatcher.IsNullOrEmpty(nullValues)) {
                  properties.SetAttribute("nullvalues", nullValues);
               }

               // Adds the DefineTables entries and, when a table input is given, the resolved
               // "sheet" attribute.
               ApplyTableProperties(properties);
               enhancedSql = Connection.GetConnectionProperty("SupportEnhancedSQL");
               if (!AttributeMatcher.IsNullOrEmpty(enhancedSql)) {
                  properties.SetAttribute("SupportEnhancedSQL", enhancedSql);
               }

               detectionScheme = Connection.GetConnectionProperty("TypeDetectionScheme");
               // A missing or unreadable RowScanDepth becomes 0.
               rowScanDepth = AttributeMatcher.ParseInt(Connection.GetConnectionProperty("RowScanDepth"), 0);
               // The scheme is compared in lower case. None, or no value at all, gives depth 0.
               // RowScan and ColumnStyle use the parsed depth, ColumnFormat gives -1, and any
               // other name throws "Unknown TypeDetectionScheme".
               if (!AttributeMatcher.IsNullOrEmpty(detectionScheme) && !detectionScheme.ToLower().Equals("none")) {
                  if (detectionScheme.ToLower().Equals("rowscan")) {
                     properties.SetAttribute("RowScanDepth", string.Concat(rowScanDepth));
                  } else if (detectionScheme.ToLower().Equals("columnformat")) {
                     properties.SetAttribute("RowScanDepth", "-1");
                  } else {
                     if (!detectionScheme.ToLower().Equals("columnstyle")) {
                        throw new ParseException("Excel Exception", "Unknown TypeDetectionScheme [" + detectionScheme + "]");
                     }

                     properties.SetAttribute("RowScanDepth", string.Concat(rowScanDepth));
                  }
               } else {
                  properties.SetAttribute("RowScanDepth", "0");
               }

               emptyTextMode = Connection.GetConnectionProperty("EmptyTextMode");
               if (!AttributeMatcher.IsNullOrEmpty(emptyTextMode)) {
                  properties.SetAttribute("EmptyTextMode", emptyTextMode);
               }

               // Recalculate defaults to "true" and IgnoreCalcError defaults to "false"; both are
               // always sent.
               recalculate = Connection.GetConnectionProperty("Recalculate");
               if (!AttributeMatcher.IsNullOrEmpty(recalculate)) {
                  properties.SetAttribute("Recalculate", recalculate);
               } else {
                  properties.SetAttribute("Recalculate", "true");
               }

               ignoreCalcError = Connection.GetConnectionProperty("IgnoreCalcError");
               if (!AttributeMatcher.IsNullOrEmpty(ignoreCalcError)) {
                  properties.SetAttribute("IgnoreCalcError", ignoreCalcError);
               } else {
                  properties.SetAttribute("IgnoreCalcError", "false");
               }

               formulaExtension = Connection.GetConnectionProperty("FormulaExtension");
               if (!AttributeMatcher.IsNullOrEmpty(formulaExtension)) {
                  properties.SetAttribute("FormulaExtension", formulaExtension);
               }

               typeDetectionScheme = Connection.GetConnectionProperty("TypeDetectionScheme");
               if (!AttributeMatcher.IsNullOrEmpty(typeDetectionScheme)) {
                  properties.SetAttribute("TypeDetectionScheme", typeDetectionScheme);
               }

               // This overwrites RowScanDepth only when the property is set, replacing the depth
               // chosen above with that value.
               rowScanDepthValue = Connection.GetConnectionProperty("RowScanDepth");
               if (!AttributeMatcher.IsNullOrEmpty(rowScanDepthValue)) {
                  properties.SetAttribute("RowScanDepth", rowScanDepthValue);
               }

               // Header defaults to "false" and Orientation to "vertical", so a connection that
               // sets neither produces one default entry with location None.
               header = Connection.GetConnectionProperty("Header");
               if (AttributeMatcher.IsNullOrEmpty(header)) {
                  header = "false";
               }

               orientation = Connection.GetConnectionProperty("Orientation");
               if (AttributeMatcher.IsNullOrEmpty(orientation)) {
                  orientation = "vertical";
               }

               // Both values are parsed into maps keyed by lower-cased sheet name, plus a default
               // key for a bare value. Their keys are merged without duplicates, header keys
               // first, then orientation-only keys.
               headers = ParseNameValues(header);
               orientations = ParseNameValues(orientation);
               keys = new ItemList<string>();
               iterator = headers.GetKeys();

               while (iterator.HasValue()) {
                  string key = (string) iterator.GetValue();
                  keys.Add(AttributeMatcher.ToLower(key));
               }

               iterator = orientations.GetKeys();

               while (iterator.HasValue()) {
                  string key = (string) iterator.GetValue();
                  if (!keys.Contains(AttributeMatcher.ToLower(key))) {
                     keys.Add(AttributeMatcher.ToLower(key));
                  }
               }

               headerLocation = new TextBuffer();

               // Writes one "key=location&" entry per key, with the key encoded and a trailing "&"
               // kept. For example, Header "true,Sheet2=false" with no Orientation gives the
               // default key Top and sheet2 None.
               for (int index = 0; index < keys.GetCount(); index++) {
                  string key = keys.Get(index);
                  string location = GetHeaderLocation(key, headers, orientations);
                  headerLocation.Append(AttributeMatcher.Encode(key)).Append("=");
                  headerLocation.Append(location);
                  headerLocation.Append("&");
               }

               properties.SetAttribute("headerlocation", headerLocation.ToString());
               // Query-derived options are added only when there is a parsed statement. Criteria
               // need column metadata, and any failure in fetching it or building the criteria is
               // swallowed, so criteria are left out while OrderBy and limit are still added.
               if (Parser != null && Parser.GetStatement() != null) {
                  string tableName = QueryBuilder.GetTableName(Parser.GetStatement());
                  SqlTable table = Parser.GetStatement().GetTable();
                  string catalog = table.GetCatalog();
                  string schema = table.GetSchema();
                  string orderBy;
                  string limit;
                  try {
                     ColumnInfoList columns = new ColumnInfoList(DataTypeConverter.GetColumns(Connection, catalog, schema, tableName));
                     string criteria = QueryBuilder.BuildCriteria(Parser.GetStatement(), columns, true);
                     if (!AttributeMatcher.IsNullOrEmpty(criteria)) {
                        properties.SetAttribute("criteria", criteria);
                     }
                  } catch (Exception) {
                  }

                  orderBy = QueryBuilder.BuildOrderBy(Parser.GetStatement(), true);
                  if (!AttributeMatcher.IsNullOrEmpty(orderBy)) {
                     properties.SetAttribute("OrderBy", orderBy);
                  }

                  limit = QueryBuilder.BuildLimit(Parser.GetStatement());
                  if (!AttributeMatcher.IsNullOrEmpty(limit)) {
                     properties.SetAttribute("limit", limit);
                  }
               }

               // With buffering on, a handle already on the connection is reused. Otherwise
               // OpenCommand runs with every property gathered so far, and the handle it returns
               // is stored in both the properties and the connection, so later commands on the
               // same connection skip the open.
               if (bufferChanges) {
                  string handle = Connection.GetConnectionProperty("_excelFileHandle");
                  if (AttributeMatcher.IsNullOrEmpty(handle)) {
                     HandleResultReader reader = new HandleResultReader();
                     Context.ExecuteCommand(new OpenCommand(), properties, reader);
                     // HandleResultReader starts with an empty handle, so an open that returns no
                     // row counts as a failure.
                     if (AttributeMatcher.IsNullOrEmpty(reader.Handle)) {
                        throw ExcelMessages.CreateException("ExcelException", "The open operation failed.", System.Array.Empty<object>());
                     }

                     properties.SetAttribute("handle", reader.Handle);
                     try {
                        Connection.SetConnectionProperty("_excelFileHandle", reader.Handle);
                     } catch (Exception ex) {
                        throw ExcelMessages.CreateException("ExcelException", "The open operation failed.", new Object[]
                        {
                           ex
                        });
                     }
                  } else {
                     properties.SetAttribute("handle", handle);
                  }
               }

            }
         }
      }

      /// <summary>
      /// Parses DefineTables, a comma-separated list of name=range entries, and resolves the Table
      /// or TableName input into the "sheet" attribute.
      /// </summary>
      private void ApplyTableProperties(JsonNodeBuilder properties) {
         string defineTables = Connection.GetConnectionProperty("DefineTables");
         ValueMap<string, string> definedTables = new ValueMap<string, string>();
         string table;
         if (!AttributeMatcher.IsNullOrEmpty(defineTables)) {
            string[] definitions = AttributeMatcher.Split(defineTables, true, ",", true);

            for (int index = 0; index < definitions.Length; index++) {
               // An entry needs exactly two non-empty sides. Its "!" becomes "#", so
               // "T1=Sheet1!A1:B5" is stored as "Sheet1#A1:B5" under the normalized name. The
               // index is the entry's position in the list, and skipped entries still take up a
               // position.
               string[] parts = AttributeMatcher.Split(definitions[index], false, "=", true);
               if (parts.Length == 2 && !AttributeMatcher.IsNullOrEmpty(parts[0]) && !AttributeMatcher.IsNullOrEmpty(parts[1])) {
                  parts[1] = AttributeMatcher.Replace(parts[1], "!", "#");
                  string name = AttributeMatcher.NormalizeName(parts[0]);
                  definedTables.Put((object) name, (object) parts[1]);
                  properties.SetIndexedAttribute("DefineTableName", name, index);
                  properties.SetIndexedAttribute("DefineTableValue", parts[1], index);
               }
            }
         }

         // Table takes precedence over TableName. A name defined in DefineTables is replaced by
         // its range. Otherwise the sheet part is looked up and replaced with the sheet name from
         // the table info, and a failed lookup leaves the input unchanged.
         table = AttributeMatcher.Coalesce(this.Context.GetInput("Table"), this.Context.GetInput("TableName"));
         if (!AttributeMatcher.IsNullOrEmpty(table)) {
            string key = AttributeMatcher.NormalizeName(table);
            if (definedTables.ContainsKey((object) key)) {
               table = (string) definedTables.Get((object) key);
            } else {
               SheetReference reference = SheetReference.Parse(table);
               string sheetName = reference != null ? reference.SheetName : table;

               try {
                  TableInfo info = DataTypeConverter.GetTableInfo(Connection, sheetName, true);
                  table = AttributeMatcher.Replace(table, sheetName, info.GetExtraInfo("sheet"));
               } catch (Exception) {
               }
            }

            properties.SetAttribute("sheet", table);
         }

      }

      /// <summary>
      /// Acts only when the ExcelFile property holds a Stream object. Under StreamLock it closes
      /// and removes any stored stream with the same hash key, then closes the connection's own
      /// stream. Close errors are ignored.
      /// </summary>
      protected internal void ReleaseStream() {
         object excelFile = Connection.GetPropertyObject("ExcelFile");
         if (excelFile is Stream) {
            string key = string.Concat(excelFile.GetHashCode());
            lock (StreamLock) {
               if (OpenStreams.ContainsKey((object) key)) {
                  Stream stream = (Stream) OpenStreams.Get((object) key);
                  try {
                     stream.Close();
                  } catch (Exception) {
                  }

                  OpenStreams.Remove((object) key);
               }

               try {
                  ((Stream) excelFile).Close();
               } catch (Exception) {
               }
            }
         }
      }

      /// <summary>
      /// A sheet's own entry wins, then the default entry, then an empty value. The header parses
      /// as a bool defaulting to true. Any orientation other than empty or "vertical" counts as
      /// horizontal: true with vertical gives Top, true with horizontal gives Left, false with
      /// vertical gives None, and false with horizontal gives NoneVertical.
      /// </summary>
      private string GetHeaderLocation(string key, ValueMap<string, string> headers, ValueMap<string, string> orientations) {
         string header;
         if (headers.ContainsKey((object) key)) {
            header = (string) headers.Get((object) key);
         } else {
            header = headers.ContainsKey((object) "default_property_key_name") ? (string) headers.Get((object) "default_property_key_name") : "";
         }

         string orientation;
         if (orientations.ContainsKey((object) key)) {
            orientation = (string) orientations.Get((object) key);
         } else {
            orientation = orientations.ContainsKey((object) "default_property_key_name") ? (string) orientations.Get((object) "default_property_key_name") : "";
         }

         string location;
         if (AttributeMatcher.ParseBool(header, true)) {
            location = !AttributeMatcher.IsNullOrEmpty(orientation) && !AttributeMatcher.EqualsIgnoreCase(orientation, "vertical") ? "Left" : "Top";
         } else {
            location = !AttributeMatcher.IsNullOrEmpty(orientation) && !AttributeMatcher.EqualsIgnoreCase(orientation, "vertical") ? "NoneVertical" : "None";
         }

         return location;
      }

      /// <summary>
      /// Splits on "," and then "=". A bare value goes under "default_property_key_name" and a pair
      /// goes under its lower-cased name, so "true,Sheet2=false" gives default "true" and sheet2
      /// "false". Entries with more than two parts are dropped, and empty or null input gives an
      /// empty map.
      /// </summary>
      private ValueMap<string, string> ParseNameValues(string value) {
         ValueMap<string, string> result = new ValueMap<string, string>();
         if (AttributeMatcher.IsNullOrEmpty(value)) {
            return result;
         } else {
            string[] entries = AttributeMatcher.SplitTrimmed(value, true, ',', true, true);
            if (entries == null) {
               return result;
            } else {
               for (int index = 0; index < entries.Length; index++) {
                  string[] parts = AttributeMatcher.SplitTrimmed(entries[index], true, '=', true, true);
                  if (parts != null) {
                     if (parts.Length == 1) {
                        result.Put((object) "default_property_key_name", (object) parts[0]);
                     } else if (parts.Length == 2) {
                        result.Put((object) AttributeMatcher.ToLower(parts[0]), (object) parts[1]);
                     }
                  }
               }

               return result;
            }
         }
      }

      /// <summary>
      /// Downloads only when the config store has no TemporaryExcelFilePath; otherwise it returns
      /// the stored path, so each store downloads once. The copy is written to the temp directory
      /// under a new GUID name ending in .xlsx. The path is recorded only after a successful
      /// download, because any failure throws first.
      /// </summary>
      private string DownloadFile(JsonNodeBuilder properties) {
         ConfigStore store = DataTypeConverter.GetConfigStore(Context);
         string path = (string) DataTypeConverter.GetValue(store, "TemporaryExcelFilePath");
         if (AttributeMatcher.IsNullOrEmpty(path)) {
            JsonNodeBuilder item = this.Context.CreateItem();
            AttributeMatcher.CopyAttributes(properties, item, false);
            DataTypeConverter.ApplyConnectionProperties(item, Connection);
            StoragePathHelper.InitializeConnection(Context, item, Connection);
            ConnectionSettings3 settings = new ConnectionSettings3(Context, item);
            path = AttributeMatcher.CombinePath(AttributeMatcher.GetTempDirectory(), (string) (AttributeMatcher.NewGuid() + ".xlsx"));
            IBinaryStream stream = null;
            IDocumentEditor editor = null;

            try {
               stream = new LocalFileHandle(path, false);
               settings.SetActiveStream(stream);
               editor = ConnectionFactory.GetInstance().CreateConnection(settings);
               PropertyDictionary headers = this.GetCachedHeaders(item);
               RequestDescriptor request = new RequestDescriptor(settings.GetStorageType(), settings.GetRemotePath(), true, headers);
               // Without cached headers, the request is replaced by the matching entry from the
               // parent folder's listing, matched on file name ignoring case. If no entry matches,
               // the original request is kept.
               if (headers == null) {
                  // The parent is the request URI with the file name removed, so
                  // ".../docs/Book.xlsx" becomes ".../docs/".
                  RequestDescriptor parent = new RequestDescriptor(settings.GetStorageType(), AttributeMatcher.Replace(request.GetUri(), request.GetFileName(), ""));

                  using (ItemEnumerator<RequestDescriptor> children = editor.ListChildren(parent).Iterate()) {
                     while (children.MoveNext()) {
                        RequestDescriptor child = children.Current;
                        if (AttributeMatcher.EqualsIgnoreCase(child.GetFileName(), request.GetFileName())) {
                           request = child;
                           break;
                        }
                     }
                  }
               }

               editor.OpenStream(request);
               // The response headers are kept in the context under StorageExtraInfo for later
               // commands.
               Context.SetValue("StorageExtraInfo", request.GetHeaders());
            } catch (Exception ex) {
               throw ExcelMessages.CreateException("ExecuteOperationException", "Downloading the excel file failed. Error: {0}", new object[]{
                  AttributeMatcher.ExceptionToString(ex)
               });
            } finally {
               // The local stream is closed and the editor released whether or not the download
               // succeeded; errors from closing are ignored.
               if (stream != null) {
                  try {
                     stream.CloseStream();
                  } catch (Exception) {
                  }
               }

               if (editor != null) {
                  editor.Release();
               }

            }

            DataTypeConverter.SetValue(store, "TemporaryExcelFilePath", (object) path);
         }

         return path;
      }

      /// <summary>
      /// Adds results to the list it is given and passes the same list down when it recurses, so
      /// every level adds to one list. A path that is not a folder adds nothing.
      /// </summary>
      private ItemList<string> ListExcelFiles(string folder, bool recursive, ItemList<string> files) {
         if (files == null) {
            files = new ItemList<string>();
         }

         if (AttributeMatcher.IsDirectory(folder)) {
            AttributeMatcher.AddRange<string>(files, AttributeMatcher.ListFiles(folder, FilePatterns[0]));
            AttributeMatcher.AddRange<string>(files, AttributeMatcher.ListFiles(folder, FilePatterns[1]));
            if (recursive) {
               string[] folders = AttributeMatcher.GetDirectories(folder, "*");

               for (int index = 0; index < folders.Length; index++) {
                  this.ListExcelFiles(folders[index], true, files);
               }
            }
         }

         return files;
      }

      /// <summary>
      /// Scans the result cache for an entry whose first item has an "other:uri" equal to the
      /// resolved URI, ignoring case. Every "other:" attribute of that item is copied with the
      /// prefix removed, and the first match wins. A null result, whether from no match or from any
      /// error, makes DownloadFile list the parent folder instead.
      /// </summary>
      private PropertyDictionary GetCachedHeaders(JsonNodeBuilder properties) {
         PropertyDictionary headers = null;

         try {
            Connection.Log(LogLevel.Info, "ReadingSchemaFiles");
            string uri = StoragePathHelper.ResolveUri(Connection, properties);
            ResultCacheStore cache = new ResultCacheStore(Connection, null);

            using (ItemEnumerator<JsonNodeBuilder> entries = cache.GetEntries().Iterate()) {
               while (entries.MoveNext()) {
                  JsonNodeBuilder entry = entries.Current;
                  ItemList<JsonNodeBuilder> items = cache.GetItems(cache.ResolvePath(entry.GetAttribute("rsb:fullpath")));
                  if (items.GetCount() > 0) {
                     JsonNodeBuilder item = items.Get(0);
                     if (AttributeMatcher.EqualsIgnoreCase(uri, item.GetAttribute("other:uri"))) {
                        headers = new PropertyDictionary();
                        foreach (string name in item.GetAttributeNames()) {
                           if (AttributeMatcher.StartsWith(name, "other:", true)) {
                              string key = StringHelper.Substring(name, "other:".Length);
                              headers.Put(key, item.GetAttribute(name));
                           }
                        }
                        break;
                     }
                  }
               }
            }
         } catch (Exception) {
         }

         return headers;
      }
   }
}
