/*
 * Declares internal helper types: a partial class that groups callback delegate signatures and
 * small data structs, a static class with one Boolean query, and a set of interfaces for log
 * sinks, comparers, visitors, writers, readers, parsers and converters. Many of them take
 * EvdeFen.Sql types such as SqlTable, SqlColumn, ColumnInfo and SqlParser, which is how this
 * namespace connects to that SQL model. Because all of them are internal, code outside the
 * assembly cannot see them.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.Sql;

using System.Security;

using EvdeFen.Sql;

namespace HubSpotConnector{
	internal partial class CallbackTypes{
		/// <summary>
		/// Returns a raw IntPtr for a session and a name. No managed type is attached to it, so
		/// callers must interpret the handle themselves.
		/// </summary>
		public delegate IntPtr ResolveHandler(CallbackTypes.Session session, string name);
		/// <summary>
		/// The Double is passed by ref, so the handler can write it straight into the caller's
		/// variable while returning a separate Int32.
		/// </summary>
		public delegate Int32 ReadDoubleHandler(CallbackTypes.Session session, ref Double value);
		public delegate Int32 CompareHandler(CallbackTypes.Node node, Int32 value);
		public delegate Int32 ValidateHandler(CallbackTypes.Page page);
		public delegate CallbackTypes.PageItem BlockFactory(CallbackTypes.Page page, UInt32 size, Int32 flags);
		public delegate void ObjectAction(Object target);
		public delegate Int32 PairComparer(CallbackTypes.LeftRecord left, CallbackTypes.RightRecord right);
		public delegate Int32 ObjectMeasure(Object target);
		public delegate CallbackTypes.Page BlockCreator(Int32 size, Boolean flag);
		public delegate void CopyBlockAction(CallbackTypes.Page page, CallbackTypes.PageItem item, UInt32 offset, UInt32 count);
		public delegate void FlagBlockAction(CallbackTypes.Page page, CallbackTypes.PageItem item, Boolean flag);
		public delegate Boolean BlockFilter(CallbackTypes.Token token);
		/// <summary>
		/// The DataValue is passed by ref, so the handler works on the caller's own variable, and
		/// any change it makes is visible afterwards.
		/// </summary>
		public delegate Int32 RefCompareHandler(CallbackTypes.LeftRecord left, ref CallbackTypes.DataValue value);
		/// <summary>
		/// Taking the Page by ref lets the action replace the caller's variable itself, not just
		/// change the object it refers to.
		/// </summary>
		public delegate void RefResetAction(ref CallbackTypes.Page page);
		public delegate void SetSizeAction(CallbackTypes.Page page, UInt32 size);
		public delegate void SetCountAction(CallbackTypes.Page page, Int32 count);
		/// <summary>
		/// These nested structs are value types, so assigning one copies each of its fields.
		/// </summary>
		public struct EntryPair{
			public CallbackTypes.DataValue Key;
			public CallbackTypes.DataValue Value;
		}
		public struct StateFlag{
			public CallbackTypes.ConnectionState State;
			public Boolean Dirty;
		}
		public struct ProgressInfo{
			public Int32 Position;
			public CallbackTypes.Cursor Handle;
		}
		/// <summary>
		/// Carries the same level, code, message, module and subModule values as the fullest string
		/// overload of ILogger.Log, with the sender added in front.
		/// </summary>
		public delegate void LogWriteHandler(Object sender, Int32 level, String code, String message, String module, String subModule);
		public struct NamedRef{
			public CallbackTypes.Reference Reference;
			public String Text;
		}
		public delegate Int32 IntCompareHandler(Object target, Int32 value);
		/// <summary>
		/// Payload is a Byte array, so copying a HeaderRecord copies only the array reference, and
		/// both copies share the same bytes. The numeric fields are copied by value.
		/// </summary>
		public struct HeaderRecord{
			public Int32 Version;
			public Byte[] Payload;
			public Int64 Length;
			public UInt32 Flags;
			public UInt32 Checksum;
			public UInt16 Width;
			public UInt16 Height;
			public UInt16 ItemCount;
			public UInt16 Index;
		}
	}
	internal static class DefaultFlags{

		/// <summary>
		/// Returns false on every call, because the local is set once and never changed.
		/// </summary>
		public static bool IsDisabled(){
			Boolean disabled = false;
			return disabled;
		}
    }

	/// <summary>
	/// Uses the same Int32 level and string code shapes as ILogger.Log. WriteByteRange takes an
	/// offset and length pair like ILogger's byte-range overloads.
	/// </summary>
	internal interface ILogSink{
		void WriteEntry(int level, string message);
		void WriteModuleEntry(string module, Int32 level, string message);
		void WriteWarning(int level, string message);
		void WriteError(int level, string message);
		void WriteMessage(string code, string message);
		void WriteCodedEntry(int level, string code, String message);
		void WriteFlags(string name, bool[] flags);
		void WriteDetailedEntry(String code, String message, String module, String subModule, String detail, Boolean flag);
		void WriteBytes(Byte[] data, string code, string module, string subModule, bool[] flags);
		void WriteText(String text);
		void WriteLevel(Int32 level);
		void SetLevel(Int32 level);
		void WriteCodedMessage(String code, Int32 level, string message);
		void WriteByteRange(Int32 level, Byte[] data, Int32 offset, Int32 length);
	}

	internal interface ErrorBase{
		String Localize(String first, String second);
	}

	/// <summary>
	/// Equality checks on SQL model nodes return a Boolean rather than an ordering, unlike
	/// ISqlElementComparable.CompareTo.
	/// </summary>
	internal interface ITableComparer{
		Boolean AreTablesEqual(EvdeFen.Sql.SqlTable left, EvdeFen.Sql.SqlTable right);
	}

	internal interface IColumnComparer{
		Boolean AreColumnsEqual(EvdeFen.Sql.SqlColumn left, EvdeFen.Sql.SqlColumn right);
	}

	internal interface ITableVisitor{
		void VisitTable(QueryContext context, SqlTable table);
	}

	/// <summary>
	/// AddColumn carries the resolved ColumnInfo, while RecordColumn carries a ConnectorException
	/// and a bool array. Arrays are passed as references, so a visitor can set elements that the
	/// caller reads after the call returns.
	/// </summary>
	internal interface IColumnVisitor{
		void AddColumn(QueryContext context, SqlTable table, EvdeFen.Sql.SqlColumn column, EvdeFen.Sql.ColumnInfo info);
		void RecordColumn(QueryContext context, SqlTable table, EvdeFen.Sql.SqlColumn column, ConnectorException error, bool[] handled);
	}

	internal interface BulkCapabilitiesBase{
		string[] GetBulkOperations(string catalog, string schema, string table);
	}

	/// <summary>
	/// Takes one IResponse per call, the same element type that IParser.ReadTokens returns in a
	/// SchemaList.
	/// </summary>
	internal interface IPageConsumer{
		void HandleResponse(IResponse row);
	}

	internal interface ICounter{
		int GetCount();
	}

	/// <summary>
	/// GetValue and SetValue hold an untyped object, and SetContext attaches an untyped context.
	/// CompareTo compares against another IComparableValue under an OtherValue options argument.
	/// </summary>
	internal interface IComparableValue{
		object GetValue();
		void SetValue(object value);
		void SetContext(object context);
		bool IsEmpty();
		int CompareTo(IComparableValue other, OtherValue options);
		int GetRank();
		int GetSize();
	}

	internal interface IRequestHandler{
		void HandleRequest(Request request, Response response);
	}

	internal interface IPositionSetter{
		void SetPosition(int row, int column);
	}

	internal interface IDataCollector{
		void WriteLine(string text);
		void Flush();
		void WriteTitle(string text);
		void WriteNumbered(int number, string text);
		void WriteBlock(string text);
		void WriteLabel(string text);
		void ResetWriter();
		void WriteCode(string text);
	}

	internal interface IRetryPolicy{
		void SetRetryCount(Int32 count);
	}

	internal interface IExpressionResolver{
		EvdeFen.Sql.SqlExpression ResolveExpression(EvdeFen.Sql.SqlColumn column);
		Boolean IsResolvable(EvdeFen.Sql.SqlColumn column);
	}

	internal interface ITableBinder{
		HubSpotConnector.TableBinding BindTable(EvdeFen.Sql.SqlTable table);
	}

	internal interface ITypeResolver{
		Type ResolveType(string typeName);
		object ResolveValue(string text);
	}

	/// <summary>
	/// Several methods here take bool flag arrays. The writer receives the caller's array itself,
	/// not a copy.
	/// </summary>
	internal interface IDataWriter{
		void WriteHeader(String first, String second, String third, String fourth);
		void WriteCount(Int32 count);
		void WriteNamedValue(Int32 index, string value);
		void WriteFlagged(Int32 first, Int32 second, Boolean[] flags);
		void WriteAttribute(String name, String value);
		void WriteTagged(Int32 index, string tag, string value);
		void WriteField(String name, String value);
		void WriteFullRecord(String name, String type, String path, Int64 size, String created, String modified, String owner, String id, String parent, Boolean isFolder, Boolean isHidden);
		void WriteSummary(Int32 index, String name, String type, Int64 size, String created, String modified, String owner);
		void WriteRaw(String name, String value);
		void WriteRange(Int32 index, Int64 start, Int64 end, Int32 count);
		/// <summary>
		/// Has the same parameter shape as IStreamWriter.WriteBinaryRecord: bytes, name, type, path
		/// and a bool array.
		/// </summary>
		void WriteBlob(Byte[] data, string name, string type, string path, bool[] flags);
		void WriteMarker(string marker);
		void WriteSeparator(Int32 count);
		void WriteChunk(Int32 index, Int64 offset, Int32 length, Byte[] data);
	}

	internal interface IItemReader{
		void BeginItem(String name);
		void EndItem(String name);
		void WriteEntryFlag(String name, String key, String value, Boolean flag);
		void SkipItem(String name);
		void WriteIndex(Int32 index, string name);
		void WriteList(String name, String[] values);
		void PeekItem(String name);
		void ReadNext(String name);
		void ReadAll(string name);
		void ReadPair(String key, String value);
		void WriteFlagEntry(String name, String key, String value, Boolean flag);
		void WritePair(String key, String value);
	}

	internal interface IStringTransformer{
		String TransformString(String value);
	}

	internal interface IQueryBuilder{
		String BuildQuery(String[] columns, String[] values);
		String GetQueryText();
	}

	internal interface IStreamWriter{
		void WriteKeyValue(int key, string value);
		void WriteTypedKeyValue(string name, int key, string value);
		void WriteBytesFlag(byte[] data, bool flag);
		void WriteIndexed(int index, string value);
		void WriteRecord(int index, string value);
		void Finish();
		void WriteBinaryRecord(byte[] data, string name, string type, string path, bool[] flags);
		void WriteName(string name);
	}

	/// <summary>
	/// Takes the CommandContext, the target ColumnInfo and one IResponse row, and returns a
	/// ConvertedValue.
	/// </summary>
	internal interface IColumnConverter{
		ConvertedValue ConvertColumn(CommandContext context, EvdeFen.Sql.ColumnInfo info, IResponse row);
	}

	internal interface IFieldWriter{
		void WriteNamedField(String name, Int32 index, string value);
		void WriteFlaggedField(String name, Int32 index, Boolean[] flags);
		void WriteBinaryField(string name, Byte[] data, bool flag);
		void WriteTypedField(String name, Int32 type, string value);
		void WriteTypedEntry(String name, Int32 type, string value);
		void WriteFieldName(String name);
		void WriteFullBinaryField(String name, Byte[] data, String type, String path, String module, Boolean[] flags);
		void WriteComplexField(String name, String type, String path, Int32[] indexes, String[] keys, String[] values, String[] extras);
		void WriteStringPair(String name, String value);
	}

	/// <summary>
	/// Parse takes an EvdeFen.Sql.SqlParser, the same type that IBatchOperationMgr.AddBatch takes.
	/// </summary>
	internal interface IParser{
		void Parse(EvdeFen.Sql.SqlParser parser);
		void ResetParser();
		void SetStrict(Boolean strict);
		SchemaList<IResponse> ReadTokens();
	}

	internal interface IBulkWriter{
		void WriteBulkFlags(Int32 count, Boolean[] flags);
		void WriteBulkCount(Int32 count);
		void WriteBulkRecord(String name, Int32 index, Int32 count, string value, bool[] flags);
		void WriteBulkNames(String[] names, Boolean[] flags);
		void WriteBulkBytes(Byte[] data, String name, Int64 offset, Int32 length);
	}
}
