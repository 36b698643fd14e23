/*
 * Turns a JSON response into tabular rows. Characters go to XmlSource, which calls back through
 * IXmlEventSink into StartElement, EndElement and WriteText. ElementPathBuilder tracks the element
 * path; an element matching TargetPath opens a record in JsonOutput. Inside that record, values on
 * ItemPath and ObjectPath are paired into key/value output, and paths in the attribute map are
 * written directly. When the record's element ends, EmitRows passes the finished rows to
 * OutputContext or ResultSink. Callback exceptions are stored in Error and checked by ThrowIfError
 * on the next WriteChars and in EndDocument.
 */
using System;

namespace SharePointConnector
{
	internal class JsonStreamParser : XmlStreamBase, IStreamListener, IXmlEventSink
	{
		protected internal string TargetPath;
		protected internal string ItemPath;
		protected internal string ObjectPath;
		protected internal PropertyDictionary AttributeValues;
		protected internal bool FlushOnStart;
		protected internal ElementState JsonOutput;
		protected internal TextBuffer CharBuffer;
		protected internal bool IsEmptyElement;
		private ValueStack valueStack;
		protected internal PathBuilder ElementPathBuilder;
		protected internal string CurrentKey;
		protected internal bool HasAttributeMap;
		private bool matchTargetPattern;
		private bool matchItemPattern;
		private bool matchObjectPattern;
		protected internal PropertyDictionary PathCache;
		/// <summary>
		/// pendingItem holds a key waiting for its value, pendingObject that value, and
		/// pendingItemPath the path the key is written under.
		/// </summary>
		private string pendingItem;
		private string pendingObject;
		private string pendingItemPath;
		/// <summary>
		/// -1 outside an ObjectPath match, 0 on the matched element, and counts the nesting below
		/// it.
		/// </summary>
		private int depth;
		protected internal string MatchedKey;
		protected internal ConnectionContext OutputContext;
		protected internal IncrementalXmlParser XmlSource;
		protected internal ResultReceiver ResultSink;
		public void WriteChars(char[] a, int b, int c)
		{
			ThrowIfError();
			Validate();
			try
			{
				XmlSource.D(a, b, c);
			}
			catch (System.Exception d)
			{
				// A parse failure whose message contains "Invalid XML" becomes a "500" error
				// saying JSON was expected; any other failure becomes a ParseException with code
				// "500".
				if (AttributeMatcher.GetMessage(d).Contains("Invalid XML"))
				{
					throw XmlErrors.J("500", "{0} Expected json, but could not parse the response.", new object[]
												{
							AttributeMatcher.GetMessage(d)
											});
				}
				throw new ParseException("500", AttributeMatcher.GetMessage(d));
			}
		}
		public void EndDocument()
		{
			JsonOutput.e();
			// Checked after JsonOutput.e(), so errors raised during the final callbacks still
			// surface.
			ThrowIfError();
		}
		public virtual void SetAttributes(PropertyDictionary a)
		{
			AttributeValues = CopyPathMap(a);
			// A null or empty dictionary leaves HasAttributeMap false, and WriteMappedValue then
			// skips the lookup.
			HasAttributeMap = a != null && a.D() > 0;
		}
		public virtual void WriteText(string a)
		{
			if (base.Error != null) return;
			try
			{
				CharBuffer.Append(a);
			}
			catch (System.Exception b)
			{
				base.Error = b;
			}
		}

		/// <inheritdoc />
		public void WriteAttributeValue(string a, string b)
		{
			this.WriteText(b);
		}
		private void SetCurrentKey(string a)
		{
			// Drops the prefix up to the first colon: "d:Title" becomes "Title", while ":x" stays
			// unchanged because the colon is at index 0.
			int b = a.IndexOf(':');
			if (b > 0)
			{
				CurrentKey = StringHelper.Substring(a, b + 1);
				return;
			}
			CurrentKey = a;
		}
		private void WriteElementAttributes()
		{
			// Attributes are pushed onto valueStack only when valueStack.q() is false; each one is
			// also written under its attribute path.
			bool a = !valueStack.q();
			for (int b = XmlSource.v(), c = 0; c < b; c++)
			{
				string d = XmlSource.GetAttributeName(c);
				string e = XmlSource.e(c);
				if (a)
				{
					valueStack.K(d, e);
				}
				ElementPathBuilder.a(d);
				WriteMappedValue(ElementPathBuilder.ToString(), e);
				ElementPathBuilder.i();
			}
		}
		public virtual void StartElement(string a, string b, string c, bool d)
		{
			if (base.Error != null) return;
			// The buffer is cleared so that only this element's text is collected.
			CharBuffer.SetLength(0);
			IsEmptyElement = d;
			try
			{
				SetCurrentKey(b);
				ElementPathBuilder.f(CurrentKey);
				string e = ElementPathBuilder.ToString();
				if (JsonOutput.K())
				{
					// Inside a record, an ObjectPath match records its key and resets depth to 0;
					// deeper elements increase depth only while it is non-negative.
					if (matchObjectPattern && AttributeMatcher.Jq(ObjectPath, e, true) ? true : PathBuilder.o(e, ObjectPath))
					{
						this.MatchedKey = CurrentKey;
						depth = 0;
					}
					else if (depth >= 0)
					{
						depth++;
					}
					if (valueStack.q() && depth > 0)
					{
						valueStack.p(e);
						valueStack.v(this.MatchedKey);
					}
				}
				else
				{
					// Outside a record, a wildcard TargetPath is resolved first; on a match, any
					// pending rows are emitted before the new record opens.
					bool h;
					if (matchTargetPattern)
					{
						e = this.ResolvePath(e);
						h = PathBuilder.o(e, this.TargetPath);
					}
					else
					{
						h = PathBuilder.o(e, this.TargetPath);
					}
					if (h)
					{
						this.EmitRows();
						JsonOutput.h(e);
						depth = -1;
					}
				}
				if (!valueStack.q())
				{
					valueStack.v(b);
				}
				if (this.FlushOnStart)
				{
					this.WriteElementAttributes();
				}
			}
			catch (System.Exception i)
			{
				base.Error = i;
			}
		}
		public void EndElement(string a, string b, string c, bool d)
		{
			if (base.Error != null) return;
			try
			{
				string e = null;
				// A value completed on valueStack takes precedence over the element's text;
				// otherwise an empty element gives null.
				if (!valueStack.q())
				{
					valueStack.f(CharBuffer.ToString());
					valueStack.T();
					if (valueStack.K())
					{
						e = valueStack.G();
						valueStack.o();
					}
				}
				// Read before ElementPathBuilder.i() removes the closing element's segment.
				string h = ElementPathBuilder.ToString();
				SetCurrentKey(b);
				if (e != null)
				{
					WriteMappedValue(h, e);
				}
				else
				{
					if (IsEmptyElement)
					{
						WriteMappedValue(h, null);
					}
					else
					{
						WriteMappedValue(h, CharBuffer.ToString());
					}
				}
				if (JsonOutput.K())
				{
					// Non-short-circuit | evaluates both the pattern match and the direct match;
					// either one closes the record after the pending key is flushed.
					bool n = matchTargetPattern && PathBuilder.o(JsonOutput.D(), this.ResolvePath(h), false);
					bool i = PathBuilder.o(JsonOutput.D(), h);
					if (n | i)
					{
						FlushPendingKeys(true);
						JsonOutput.h();
						this.EmitRows();
						depth = -1;
					}
					else if (depth >= 0)
					{
						depth--;
					}
				}
				// Resets per-element state so that text cannot carry into the next element.
				IsEmptyElement = false;
				CharBuffer.SetLength(0);
				ElementPathBuilder.i();
			}
			catch (System.Exception m)
			{
				base.Error = m;
			}
		}
		/// <summary>
		/// The remaining parser events are accepted and ignored.
		/// </summary>
		public void OnComment(int a, string b)
		{
		}
		public void OnDocType(string a, string[] b)
		{
		}
		public void OnEntity(string a)
		{
		}
		public void OnWhitespace(string a)
		{
		}
		public void OnCharData(string a)
		{
		}
		public void OnEvdeFen(string a)
		{
		}
		public void OnDeclaration(string a)
		{
		}
		public void OnNamedPi(string a, string b)
		{
		}
		protected internal void FlushPendingKeys(bool a)
		{
			// Writes only when a value is pending or force is set. For example, path "/r/key", key
			// "Title" and value "Hello" give "/r/key/Title". If nothing is written, the key is
			// kept.
			bool b = pendingObject != null | a;
			if (pendingItem != null & b)
			{
				JsonOutput.D(pendingItemPath + "/" + pendingItem, pendingItem, pendingObject);
				pendingItem = null;
				pendingObject = null;
			}
		}
		protected internal virtual void WriteCurrentValue()
		{
			WriteMappedValue(ElementPathBuilder.ToString(), IsEmptyElement ? null : CharBuffer.ToString());
		}
		protected internal virtual void WriteMappedValue(string a, string b)
		{
			// A path found in the attribute map is written under its mapped name and skips the
			// key/value pairing.
			if (HasAttributeMap && AttributeValues.ContainsKey((object)a))
			{
				JsonOutput.D(a, (string)AttributeValues.Get(a), b);
				return;
			}
			if (JsonOutput.K())
			{
				if (valueStack.q() || valueStack.K())
				{
					// An item match force-writes the previous key before storing the new one. An
					// object match writes a pending key only if a value is already waiting, then
					// stores the new value.
					bool d = matchItemPattern && AttributeMatcher.Jq(ItemPath, a, true) || PathBuilder.o(a, ItemPath);
					bool c = matchObjectPattern && AttributeMatcher.Jq(ObjectPath, a, true) || PathBuilder.o(a, ObjectPath);
					if (d)
					{
						FlushPendingKeys(true);
						pendingItem = b;
						// With pattern matching, keys go under ObjectPath itself rather than the
						// concrete matched path.
						pendingItemPath = matchObjectPattern ? ObjectPath : a;
						return;
					}
					if (c)
					{
						FlushPendingKeys(false);
						pendingObject = b;
					}
				}
			}
		}
		private void EmitRows()
		{
			// Drains every ready row, each set as tabular with its row and columns.
			while (JsonOutput.o())
			{
				JsonNodeBuilder a = OutputContext.GetOutput();
				a.SetTabular(true);
				a.SetRow(JsonOutput.T());
				a.SetColumns(JsonOutput.y());
				if (ResultSink == null)
				{
					OutputContext.PushRecord();
				}
				else
				{
					ResultSink.jjP(OutputContext);
				}
			}
		}
		private string ResolvePath(string a)
		{
			// Only successful resolutions are cached; a miss returns "" and is evaluated again the
			// next time.
			if (PathCache.ContainsKey((object)a))
			{
				return (string)PathCache.Get(a);
			}
			if (AttributeMatcher.Jq(this.TargetPath, a, true))
			{
				// A TargetPath ending in WildcardToken also has to pass the PathBuilder.o check.
				if (!this.TargetPath.EndsWith(XmlStreamBase.WildcardToken) || PathBuilder.o(a, this.TargetPath, false))
				{
					PathCache.J(a, this.TargetPath);
					return this.TargetPath;
				}
			}
			return "";
		}
		public void WriteCharArray(char[] a)
		{
			WriteChars(a, 0, a.Length);
		}
		public void Write(char[] a, int b, int c)
		{
			WriteChars(a, b, c);
		}
		public void OnFinish()
		{
		}
		public void End()
		{
			EndDocument();
		}
		/// <summary>
		/// Explicit interface members forward each parser callback to the public handlers above.
		/// </summary>
		void IXmlEventSink.E(string text) { WriteText(text); }
		void IXmlEventSink.F(string text) { OnWhitespace(text); }
		void IXmlEventSink.S(string text) { OnCharData(text); }
		void IXmlEventSink.I(string prefix) { OnEntity(prefix); }
		void IXmlEventSink.k(string text) { OnEvdeFen(text); }
		void IXmlEventSink.u(string text) { OnDeclaration(text); }
		void IXmlEventSink.W(int code, string description) { OnComment(code, description); }
		void IXmlEventSink.S(string name, string[] values) { OnDocType(name, values); }
		void IXmlEventSink.I(string id, string text) { WriteAttributeValue(id, text); }
		void IXmlEventSink.u(string prefix, string uri) { OnNamedPi(prefix, uri); }
		void IXmlEventSink.j(string uri, string qName, string localName, bool isEmpty) { EndElement(uri, qName, localName, isEmpty); }
		void IXmlEventSink.ReadStartElement(string uri, string qName, string localName, bool isEmpty) { StartElement(uri, qName, localName, isEmpty); }
	}
}
