using System.Collections.Generic;
using System.Text;

namespace SharePointConnector
{
	/// <summary>
	/// Maps a JSON or XML reply to rows (also called ResponseMapper by some callers). The reply is
	/// given whole (D(text, path), J(xml)) or in pieces (o(text), a(text), the IStreamListener feed)
	/// and parsed by JsonStream, or by XmlStream (XmlStreamAggregate with an aggregate map) when
	/// the format, the content type or the first character says XML, with the element map, repeat
	/// paths and aggregate map set here.
	/// Every row is kept (L()) and handed to the observer (ga, v): a ResultReceiver gets the context
	/// with the row as its output, an IConnectionCommand the row. Without an observer the rows of a
	/// reply fed with o(text) or given with D(text, path)/J(xml) are pushed on the context; a(text)
	/// and the stream feed only keep them. D(), w() and End() end a reply fed in pieces.
	/// </summary>
	internal class ErrorHandler : IStreamListener, IConnectionCommand
	{
		public static int ijg = ElementState.ipl;

		private readonly ConnectionContext context;

		private ItemList<JsonNodeBuilder> rows = new ItemList<JsonNodeBuilder>();

		private PropertyDictionary elementMap = new PropertyDictionary();

		private PropertyDictionary aggregateMap = new PropertyDictionary();

		private ItemList<string> repeatPaths = new ItemList<string>();

		private ItemList<string> subRepeatPaths = new ItemList<string>();

		private string format;

		private string contentType;

		private bool enabled = true;

		private bool strict = true;

		private bool lowerCase = true;

		private bool autoPaging = true;

		private bool rawText;

		private bool emitRepeats = true;

		private bool emitOuterValue;

		private int inputFormat;

		private int namingMode = -1;

		private object observer;

		private global::IStreamListener listener;

		private bool push;

		private JsonStream json;

		private XmlStream xml;

		private readonly StringBuilder pending = new StringBuilder();

		private readonly StringBuilder jsonText = new StringBuilder();

		public ErrorHandler(ConnectionContext context)
		{
			this.context = context;
		}

		// ---- settings
		public void K(bool enabled)
		{
			this.enabled = enabled;
		}

		/// <summary>Whether the content type must name the reply's format.</summary>
		public void G(bool strict)
		{
			this.strict = strict;
		}

		/// <summary>Whether a JSON reply's next-page link is handed to the context's page provider.</summary>
		public void w(bool autoPaging)
		{
			this.autoPaging = autoPaging;
		}

		public void gy(bool lowerCase)
		{
			this.lowerCase = lowerCase;
		}

		public void ge(bool emitRepeats)
		{
			this.emitRepeats = emitRepeats;
		}

		public void gv(int inputFormat)
		{
			this.inputFormat = inputFormat;
		}

		/// <summary>How columns are named (ElementState.ipj/ipk/ipl).</summary>
		public void y(int namingMode)
		{
			this.namingMode = namingMode;
		}

		public void T(bool rawText)
		{
			this.rawText = rawText;
		}

		/// <summary>Whether a reply without rows still gives one row of its outer values.</summary>
		public void v(bool emitOuterValue)
		{
			this.emitOuterValue = emitOuterValue;
		}

		/// <summary>The reply's format ("json" or "xml").</summary>
		public void gT(string format)
		{
			this.format = format;
		}

		public void p(string contentType)
		{
			this.contentType = contentType;
		}

		public void D(string subRepeatPath)
		{
			subRepeatPaths.Add(subRepeatPath);
		}

		public void e(string subRepeatPath)
		{
			D(subRepeatPath);
		}

		public void T(ItemList<string> subRepeatPaths)
		{
			this.subRepeatPaths.AddAll(subRepeatPaths);
		}

		public void L(PropertyDictionary aggregateMap)
		{
			this.aggregateMap = aggregateMap ?? new PropertyDictionary();
		}

		public void gK(PropertyDictionary aggregateMap)
		{
			L(aggregateMap);
		}

		/// <summary>Columns whose value is a delimited list: mapped like the element map's columns.</summary>
		public void a(PropertyDictionary delimitedMap)
		{
			if (delimitedMap != null)
			{
				elementMap.PutAll(delimitedMap);
			}
		}

		public void ga(object observer)
		{
			this.observer = observer;
		}

		public void v(ResponseChunk observer)
		{
			this.observer = observer;
		}

		/// <summary>Follows the element paths of a JSON reply.</summary>
		public void SetListener(global::IStreamListener listener)
		{
			this.listener = listener;
		}

		/// <summary>The element map (path to column name), the repeat path and whether names are lower-cased.</summary>
		public void D(PropertyDictionary elementMap, string repeatPath, bool lowerCase)
		{
			ItemList<string> paths = new ItemList<string>();
			if (!AttributeMatcher.IsNullOrEmpty(repeatPath))
			{
				paths.Add(repeatPath);
			}
			y(elementMap, paths, lowerCase);
		}

		public void y(PropertyDictionary elementMap, ItemList<string> repeatPaths, bool lowerCase)
		{
			if (elementMap != null)
			{
				this.elementMap.PutAll(elementMap);
			}
			this.repeatPaths.AddAll(repeatPaths);
			this.lowerCase = lowerCase;
		}

		// ---- input
		/// <summary>Parses a whole reply whose rows are at repeatPath.</summary>
		public void D(string text, string repeatPath)
		{
			repeatPaths.Add(repeatPath);
			push = true;
			Parse(text);
		}

		/// <summary>Feeds a piece of a reply; its rows are only kept or handed to the observer.</summary>
		public void a(string text)
		{
			if (text != null)
			{
				Feed(text.ToCharArray(), 0, text.Length);
			}
		}

		/// <summary>Parses a whole XML reply.</summary>
		public void J(string text)
		{
			format = "xml";
			push = true;
			Parse(text);
		}

		public void o(string text)
		{
			push = true;
			Feed(text.ToCharArray(), 0, text.Length);
		}

		public void Write(char[] buffer, int offset, int count)
		{
			Feed(buffer, offset, count);
		}

		public void End()
		{
			Finish();
		}

		/// <summary>Ends a reply fed in pieces.</summary>
		public void D()
		{
			Finish();
		}

		public void w()
		{
			Finish();
		}

		/// <summary>The number of rows so far.</summary>
		public int K()
		{
			return rows.GetCount();
		}

		public ItemList<JsonNodeBuilder> L()
		{
			return rows;
		}

		private void Parse(string text)
		{
			rows = new ItemList<JsonNodeBuilder>();
			if (text != null)
			{
				Feed(text.ToCharArray(), 0, text.Length);
			}
			Finish();
		}

		private void Feed(char[] buffer, int offset, int count)
		{
			if (!enabled || count <= 0)
			{
				return;
			}
			if (json == null && xml == null)
			{
				// The format is decided on the first character that is not white space.
				pending.Append(buffer, offset, count);
				string start = pending.ToString().TrimStart();
				if (start.Length == 0)
				{
					return;
				}
				Open(start[0] == '<');
				buffer = pending.ToString().ToCharArray();
				offset = 0;
				count = buffer.Length;
				pending.Length = 0;
			}
			if (xml != null)
			{
				xml.ParseChars(buffer, offset, count);
			}
			else
			{
				jsonText.Append(buffer, offset, count);
				json.ParseChars(buffer, offset, count);
			}
		}

		private void Open(bool startsWithMarkup)
		{
			bool isXml = format != null ? AttributeMatcher.EqualsIgnoreCase(format, "xml") : contentType != null && contentType.ToLowerInvariant().Contains("xml") || contentType == null && startsWithMarkup;
			ItemList<string> paths = new ItemList<string>(repeatPaths);
			paths.AddAll(subRepeatPaths);
			ConnectionContext rowContext = new ConnectionContext(context.GetInput(), this);
			object pageProvider = context.GetObject("PAGEPROVIDER");
			if (pageProvider != null)
			{
				rowContext.SetObject("PAGEPROVIDER", pageProvider);
			}
			if (isXml)
			{
				xml = aggregateMap.D() > 0 ? new XmlStreamAggregate(rowContext) : new XmlStream(rowContext);
				if (aggregateMap.D() > 0)
				{
					xml.SetAggregatePaths(aggregateMap);
				}
				xml.SetPathMap(elementMap);
				xml.ConfigurePaths(paths);
				if (strict && contentType != null)
				{
					xml.SetXml(contentType);
				}
				if (namingMode >= 0)
				{
					xml.Writer.D(namingMode);
				}
				return;
			}
			json = new JsonStream(rowContext);
			json.lowerCase = lowerCase;
			json.isRawText = rawText;
			json.emitRepeats = emitRepeats;
			json.emitOuterValue = emitOuterValue;
			json.InputFormat = inputFormat;
			if (format != null)
			{
				json.contentPrefix = format;
			}
			json.SetAutoPaging(autoPaging && pageProvider != null);
			json.SetListener(listener);
			json.SetElementMap(elementMap);
			json.SetPaths(paths);
			if (strict && contentType != null)
			{
				json.SetContentType(contentType);
			}
			if (namingMode >= 0)
			{
				json.elementState.D(namingMode);
			}
		}

		private void Finish()
		{
			if (xml != null)
			{
				xml.CloseDocument();
			}
			else if (json != null)
			{
				json.End();
				AddOuterValues();
			}
			xml = null;
			json = null;
			pending.Length = 0;
			jsonText.Length = 0;
		}

		/// <summary>
		/// Values the element map names outside the repeated elements (a page token such as
		/// "/json/nextPageToken") are set on every kept row of a JSON reply.
		/// </summary>
		private void AddOuterValues()
		{
			List<string> outerPaths = new List<string>();
			IDataValueProvider paths = elementMap.GetKeys();
			while (paths.HasValue())
			{
				string path = (string) paths.GetValue();
				if (!IsRowPath(path))
				{
					outerPaths.Add(path);
				}
			}
			// Only a reply with values mapped outside its rows is read a second time.
			if (outerPaths.Count == 0 || rows.GetCount() == 0)
			{
				return;
			}
			using (JsonParser reader = new JsonParser())
			{
				reader.SetText(jsonText.ToString());
				reader.U();
				foreach (string path in outerPaths)
				{
					if (!reader.y(path))
					{
						continue;
					}
					string value = reader.p();
					if (value.Length > 1 && value[0] == '"')
					{
						value = System.Text.RegularExpressions.Regex.Unescape(value.Substring(1, value.Length - 2));
					}
					foreach (JsonNodeBuilder row in rows)
					{
						if (AttributeMatcher.IsNullOrEmpty(row.jlu((string) elementMap.Get(path))))
						{
							row.cB((string) elementMap.Get(path), value);
						}
					}
				}
			}
		}

		private bool IsRowPath(string path)
		{
			foreach (string repeatPath in repeatPaths)
			{
				if (AttributeMatcher.StartsWith(path, repeatPath.TrimEnd('/') + "/", true))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>A row of the reply: kept, and handed on as the class comment says.</summary>
		void IConnectionCommand.ReceiveRow(JsonNodeBuilder row)
		{
			rows.Add(row);
			if (observer is ResultReceiver)
			{
				AttributeMatcher.CopyAttributes(row, context.GetOutput(), true);
				((ResultReceiver) observer).jjP(context);
			}
			else if (observer is IConnectionCommand)
			{
				AttributeMatcher.CopyAttributes(row, context.GetOutput(), true);
				((IConnectionCommand) observer).ReceiveRow(row);
			}
			else if (observer == null && push)
			{
				AttributeMatcher.CopyAttributes(row, context.GetOutput(), true);
				context.PushRecord();
			}
		}
	}
}
