/*
 * Turns XML parser events into tabular rows. Callers feed text through ParseText or ParseChars,
 * and the parser calls back through the IXmlEventSink members into StartElement, AppendText and
 * EndElement, which keep the element path in CurrentPath and PathSegments. Values whose normalized
 * paths are in PathLookup are written to Writer under their mapped column names. Entering a
 * GroupPaths or WildcardPaths path makes FlushPending push finished rows to Handler or Context.
 * Exceptions raised inside callbacks are stored in Error and rethrown by the next ParseText,
 * ParseChars or CloseDocument call; ConfigurePaths creates the Parser, so it must run before any
 * input.
 */
using System;
using System.Collections.Generic;
namespace SharePointConnector
{
    internal class XmlStream: XmlStreamBase, IStreamListener , IXmlEventSink
	{
		/// <summary>
		/// Field initializers have already run, so WriterOptions exists when the PathBuilder is
		/// created; a null connection is rejected because every row is later pushed through
		/// Context.
		/// </summary>
		public XmlStream(ConnectionContext connection)
		{
			if (connection == null)
			{
				throw new ParseException("XmlStream", "The context must be specified for XmlStream to create items.");
			}
			this.Context = connection;
			this.CurrentPath = new PathBuilder(this.WriterOptions);
			this.RootPath = this.CurrentPath.w();
			this.Writer.D(ElementState.ipl);
		}

		/// <summary>
		/// The path must not be null, since its Length is read; an empty string adds nothing, so
		/// ConfigurePaths groups rows at the root "/".
		/// </summary>
		public void Initialize(string path)
		{
			ItemList<string> paths = new ItemList<string>();
			if (path.Length > 0)
			{
				paths.Add(path);
			}
			this.ConfigurePaths(paths);
		}

		public virtual void ConfigurePaths(ItemList<string> paths)
		{
			this.Parser = new IncrementalXmlParser(this);
			this.Parser.y(false);
			this.Parser.T(false);
			this.Parser.Config("CacheContent=False");
			this.Parser.Config("Charset=" + this.CharsetName);
			this.Parser.Config("StringProcessingOptions=1");
			this.Parser.Config("DisableEvalEntityEvent=True");
			this.Parser.Config("PreserveWhitespace=" + this.preserveWhitespace);
			if (paths.GetCount() == 0)
			{
				this.GroupPaths.Add("/");
			}
			else
			{
				using (ItemEnumerator<string> enumerator = paths.v())
				{
					while (enumerator.MoveNext())
					{
						string text = XmlStreamBase.NormalizePathSegments((string)enumerator.Current, true);
						if (text.IndexOf(XmlStreamBase.WildcardToken) > 0)
						{
							this.WildcardPaths.Add(text);
						}
						else
						{
							this.GroupPaths.Add(text);
							// A normalized path of length one can only be "/", which StartElement
							// and EndElement treat as root grouping.
							if (text.Length == 1)
							{
								this.HasSingleCharPath = true;
							}
						}
					}
				}
			}
			this.Writer.e();
			this.CurrentPath.f();
			// Both flags are recomputed here, so a path map or wildcard list loaded earlier takes
			// effect for the parse that follows.
			this.HasPathMap = (this.PathLookup != null && this.PathLookup.D() > 0);
			this.HasRepeatPaths = (this.WildcardPaths != null && this.WildcardPaths.D() > 0);
		}

		public void FlushStream()
		{
			this.Parser.Dispose();
		}

		/// <summary>
		/// Errors stored by earlier callbacks are rethrown before new input is read, and Validate
		/// runs the one-time PendingXml check. A parser failure whose message contains "Invalid
		/// XML" is reported with the "Expected xml" text; any other becomes a ParseException with
		/// code "500".
		/// </summary>
		public void ParseChars(char[] buffer, int offset, int count)
		{
			this.ThrowIfError();
			this.Validate();
			try
			{
				this.Parser.D(buffer, offset, count);
			}
			catch (global::System.Exception ex)
			{
				if (AttributeMatcher.GetMessage(ex).Contains("Invalid XML"))
				{
					throw XmlErrors.J("500", "{0} Expected xml, but could not parse the response.", new object[]
					{
						AttributeMatcher.GetMessage(ex)
					});
				}
				throw new ParseException("500", AttributeMatcher.GetMessage(ex));
			}
		}

		/// <summary>
		/// Same contract as ParseChars, for a whole string.
		/// </summary>
		public void ParseText(string xml)
		{
			this.ThrowIfError();
			this.Validate();
			try
			{
				this.Parser.FeedText(xml);
			}
			catch (global::System.Exception ex)
			{
				if (AttributeMatcher.GetMessage(ex).Contains("Invalid XML"))
				{
					throw XmlErrors.J("500", "{0} Expected xml, but could not parse the response.", new object[]
					{
						AttributeMatcher.GetMessage(ex)
					});
				}
				throw new ParseException("500", AttributeMatcher.GetMessage(ex));
			}
		}

		/// <summary>
		/// Depending on the writer's state, this either closes and flushes the open row, or, when
		/// an outer value was requested and not yet flushed, sets OuterFlushed first so
		/// FlushPending's outer-value branch runs exactly once. Errors collected during callbacks
		/// surface only here at the end.
		/// </summary>
		public virtual void CloseDocument()
		{
			if (this.Writer.K() || this.Writer.o())
			{
				this.Writer.h();
				this.FlushPending();
			}
			else if (this.HasOuterValue && !this.OuterFlushed)
			{
				this.OuterFlushed = true;
				this.Writer.J();
				this.FlushPending();
			}
			this.Writer.e();
			this.ThrowIfError();
		}

		/// <summary>
		/// The flattening and aggregate entry points of this class always throw; the messages name
		/// the classes that provide them.
		/// </summary>
		public virtual ValueMap<string, string> GetFlattenedPaths()
		{
			throw new ParseException("XmlStream", "Use XmlStreamFlatten for flattening functionality.");
		}

		public virtual ValueMap<string, string> GetFlattenedValues()
		{
			throw new ParseException("XmlStream", "Use XmlStreamFlatten for flattening functionality.");
		}

		public virtual ValueMap<string, string> GetFlattenedNames()
		{
			throw new ParseException("XmlStream", "Use XmlStreamFlatten for flattening functionality.");
		}

		public void SetHandler(ResultReceiver handler)
		{
			this.Handler = handler;
		}

		public virtual void SetPathMap(PropertyDictionary map)
		{
			this.LoadPathMap(map, true);
		}

		protected internal void LoadPathMap(PropertyDictionary map, bool removeZeroIndex)
		{
			this.PathLookup = base.CopyPathMapCore(map, base.LowerCaseValues, removeZeroIndex);
			// The flag follows the source map's count; a null map yields an empty copy and false.
			this.HasPathMap = (map != null && map.D() > 0);
			if (this.HasPathMap)
			{
				IDataValueProvider keys = this.PathLookup.GetKeys();
				while (keys.HasValue())
				{
					string text = (string)keys.GetValue();
					if (text.Contains("[@"))
					{
						int num = text.LastIndexOf('/');
						int predicateStart = StringHelper.Substring(text, num).IndexOf("[@");
						if (predicateStart > 0)
						{
							this.HasAttributePaths = true;
							if (this.AttributePaths == null)
							{
								this.AttributePaths = new PropertyDictionary();
							}
							this.AttributePaths.J(StringHelper.Substring(text, 0, num + predicateStart), "");
						}
					}
				}
			}
		}

		public void SetDepth(int depth)
		{
			this.Writer.y(depth);
		}

		public void WriteChar(char value)
		{
			this.Writer.f(value);
		}

		/// <summary>
		/// Replaces any earlier roots; ProcessValue copies the text of elements matching these
		/// roots into ValueText for EnsurePageProvider.
		/// </summary>
		public void SetRootPath(string path)
		{
			this.ValueRoots = new ObjectList2();
			this.ValueRoots.Add(XmlStreamBase.NormalizePath(path));
		}

		public virtual void SetAggregateMode(bool enabled)
		{
			throw new ParseException("XmlStream", "Use XmlStreamAggregate for aggregate functionality.");
		}

		public virtual void SetAggregatePaths(PropertyDictionary map)
		{
			throw new ParseException("XmlStream", "Use XmlStreamAggregate for aggregate functionality.");
		}

		/// <summary>
		/// Character data builds up in ValueText2 until the element ends; once Error is set, all
		/// later events are ignored.
		/// </summary>
		public virtual void AppendText(string text)
		{
			if (this.Error != null)
			{
				return;
			}
			try
			{
				this.ValueText2.Append(text);
			}
			catch (global::System.Exception ex)
			{
				this.Error = ex;
			}
		}

		public virtual void StartElement(string namespaceUri, string name, string qualifiedName, bool isEmpty)
		{
			if (this.Error != null)
			{
				return;
			}
			// Text collected so far belongs to the parent, as mixed content; it is parked in
			// PendingText and restored when this child ends, so the child's value starts empty.
			if (this.ValueText2.Length() > 0)
			{
				this.PendingText = this.ValueText2.ToString();
				this.ValueText2.SetLength(0);
				this.IsEmptyElement = false;
			}
			this.IsEmptyElement = isEmpty;
			try
			{
				// Namespace prefixes are dropped: "d:Title" gives LocalName "Title".
				int num = name.IndexOf(':');
				if (num > 0)
				{
					this.LocalName = StringHelper.Substring(name, num + 1);
				}
				else
				{
					this.LocalName = name;
				}
				this.PathSegments.Push(this.LocalName);
				string text = null;
				// While the parent has no text of its own, its path goes into OpenedPaths, marking
				// it as an element with children, so EndElement does not write it as a value.
				if (this.PendingText == null)
				{
					this.CurrentFullPath = this.CurrentPath.ToString();
					if (!this.OpenedPaths.Contains(this.CurrentFullPath))
					{
						this.OpenedPaths.J(this.CurrentFullPath, "");
					}
					if (this.HasRepeatPaths && PathBuilder.o(this.Writer.D(), this.CurrentFullPath) && PathBuilder.f(this.CurrentFullPath, false))
					{
						// The parent path minus its last character, plus RepeatName, is marked as
						// opened too.
						text = StringHelper.Substring(this.CurrentFullPath, 0, this.CurrentFullPath.Length - 1) + this.RepeatName;
						this.OpenedPaths.J(text, "");
					}
				}
				else if (isEmpty && this.OpenedPaths.ContainsKey(this.CurrentPath.ToString()))
				{
					this.OpenedPaths.Remove(this.CurrentPath.ToString());
				}
				if (this.HasSingleCharPath && !this.Writer.K() && this.CurrentPath.y() == 0)
				{
					this.Writer.h("/");
				}
				// From here, text holds this element's own path, and every match below uses it.
				this.CurrentPath.f(this.LocalName);
				text = this.CurrentPath.ToString();
				// Registering the attributes now lets WritePredicateValues emit
				// "path[@name=value]" columns at the end tag.
				if (this.HasAttributePaths && this.AttributePaths.ContainsKey(text))
				{
					this.AttributePredicates.Register(text, this.Parser);
				}
				if (this.HasRepeatPaths)
				{
					// A wildcard match flushes the previous row and starts one at the pattern
					// path. The concrete path is rebuilt from PathSegments; for example, rss,
					// channel and item give "/rss/channel/item", and the pattern is reported with
					// "%" turned back into "*".
					string wildcardPath = this.ResolveWildcardPath(text);
					if (!AttributeMatcher.IsNullOrEmpty(wildcardPath) && !PathBuilder.o(this.Writer.D(), wildcardPath))
					{
						this.FlushPending();
						this.Writer.h(wildcardPath);
						if (this.emitRepeatPath)
						{
							TextBuffer repeatPath = new TextBuffer();
							for (int i = 0; i < this.PathSegments.Depth(); i++)
							{
								repeatPath.Append("/").Append(this.PathSegments.GetSegment(i));
							}
							this.Writer.D(wildcardPath + "[_repeatpath]", "_repeatpath", repeatPath.ToString());
							this.Writer.D(wildcardPath + "[_wildcardrepeatpath]", "_wildcardrepeatpath", AttributeMatcher.Replace(wildcardPath, "%", "*"));
						}
						this.CurrentPath.m(wildcardPath);
						this.RepeatName = this.LocalName;
					}
				}
				// Entering a group path flushes finished rows before the new row starts at this
				// path.
				if (this.GroupPaths.Contains(text))
				{
					this.FlushPending();
					if (this.emitRepeatPath && !PathBuilder.o(this.Writer.D(), text))
					{
						this.Writer.h(text);
						this.Writer.D(text + "[_repeatpath]", "_repeatpath", text);
					}
					else
					{
						this.Writer.h(text);
					}
				}
				if (this.AttributesEnabled)
				{
					this.WriteAttributes();
				}
				if (this.streamListener != null)
				{
					this.streamListener.jWH(this.RootPath);
				}
			}
			catch (global::System.Exception ex)
			{
				this.Error = ex;
			}
		}

		/// <summary>
		/// Order matters: the value is written while ValueText2 and CurrentPath still describe this
		/// element. Only then is the text reset, the parent's parked text restored, the segment
		/// popped, predicates unregistered and the path shortened. Each early return below does the
		/// same pops, so PathSegments and CurrentPath stay in step.
		/// </summary>
		public virtual void EndElement(string namespaceUri, string name, string qualifiedName, bool isEmpty)
		{
			if (this.Error != null)
			{
				return;
			}
			if (this.streamListener != null)
			{
				this.streamListener.tB(this.RootPath, this.ValueText2.ToString());
			}
			if (name.IndexOf(':') > 0)
			{
				this.LocalName = StringHelper.Substring(name, name.IndexOf(':') + 1);
			}
			else
			{
				this.LocalName = name;
			}
			string text = this.CurrentPath.ToString();
			bool flag = false;
			if (this.Writer.K() && PathBuilder.o(text, this.Writer.D()))
			{
				try
				{
					// Only elements absent from OpenedPaths, which have no children, get their
					// text written.
					if (!this.OpenedPaths.ContainsKey(text))
					{
						this.HandleText(this.LocalName);
						this.WritePredicateValues(text);
					}
					this.Writer.h();
					flag = true;
				}
				catch (global::System.Exception ex)
				{
					this.Error = ex;
				}
			}
			if (this.CurrentPath.s() == 1)
			{
				bool failed = false;
				try
				{
					if (this.HasSingleCharPath && this.Writer.K())
					{
						this.HandleText(this.LocalName);
						this.WritePredicateValues(text);
					}
					else
					{
						this.OuterFlushed = true;
						this.FlushPending();
					}
					this.IsEmptyElement = false;
					this.ValueText2.SetLength(0);
					this.PathSegments.Pop();
					if (this.HasAttributePaths && this.AttributePaths.ContainsKey(text))
					{
						this.AttributePredicates.Unregister(text);
					}
					this.CurrentPath.i();
				}
				catch (global::System.Exception ex)
				{
					this.Error = ex;
					failed = true;
				}
				// A failure is stored in Error, and execution continues into the common tail
				// below.
				if (!failed)
				{
					return;
				}
			}
			else if (this.HasRepeatPaths && PathBuilder.f(text, false))
			{
				string repeatKey = PathBuilder.T(text, this.LocalName, false);
				if (this.OpenedPaths.ContainsKey(repeatKey))
				{
					this.PathSegments.Pop();
					if (this.HasAttributePaths && this.AttributePaths.ContainsKey(text))
					{
						this.AttributePredicates.Unregister(text);
					}
					this.CurrentPath.i();
					return;
				}
			}
			else if (this.OpenedPaths.ContainsKey(text))
			{
				// A container that also holds text is treated as a leaf so its text is written;
				// one without text is only popped.
				if (this.ValueText2.Length() != 0)
				{
					this.OpenedPaths.Remove(text);
				}
				else
				{
					this.PathSegments.Pop();
					if (this.HasAttributePaths && this.AttributePaths.ContainsKey(text))
					{
						this.AttributePredicates.Unregister(text);
					}
					this.CurrentPath.i();
					return;
				}
			}
			try
			{
				if (!flag)
				{
					this.HandleText(this.LocalName);
					this.WritePredicateValues(text);
				}
			}
			catch (global::System.Exception ex)
			{
				this.Error = ex;
			}
			this.IsEmptyElement = false;
			this.ValueText2.SetLength(0);
			if (this.PendingText != null)
			{
				this.ValueText2.Append(this.PendingText);
				this.PendingText = null;
			}
			this.PathSegments.Pop();
			if (this.HasAttributePaths && this.AttributePaths.ContainsKey(text))
			{
				this.AttributePredicates.Unregister(text);
			}
			this.CurrentPath.i();
		}

		/// <summary>
		/// The name is ignored; only the value joins the element's text.
		/// </summary>
		public void AppendValue(string name, string value)
		{
			if (this.Error != null)
			{
				return;
			}
			this.ValueText2.Append(value);
		}

		/// <summary>
		/// These events are accepted and discarded.
		/// </summary>
		public void OnComment(string text)
		{
		}

		public void OnEntityReference(int code, string name)
		{
		}

		public void OnDocType(string name, string[] values)
		{
		}

		public void OnEvdefen(string text)
		{
		}

		public void OnWhitespace(string text)
		{
		}

		public void OnEntity(string name)
		{
		}

		public void OnProcessingInstruction(string target, string data)
		{
		}

		public void OnSignificantWhitespace(string text)
		{
		}

		protected internal virtual void WriteAttributes()
		{
			for (int i = 0; i < this.Parser.v(); i++)
			{
				this.CurrentPath.a(this.Parser.GetAttributeName(i));
				string text = this.CurrentPath.ToString();
				this.CurrentPath.i();
				this.ProcessRepeatAttributes(text, i);
				this.WriteAttribute(text, this.Parser.GetAttributeName(i), this.Parser.e(i));
			}
		}

		protected internal virtual void ProcessRepeatAttributes(string path, int index)
		{
			if (this.HasAttributePaths && this.AttributePaths.ContainsKey(path))
			{
				for (int i = 0; i < this.Parser.v(); i++)
				{
					if (index != i)
					{
						string text = string.Concat(new string[]
						{
							"[@",
							this.Parser.GetAttributeName(i),
							"=",
							this.Parser.e(i),
							"]"
						});
						string predicatePath = path + text;
						if (this.PathLookup.ContainsKey(predicatePath))
						{
							this.WriteElementValue(predicatePath, this.Parser.GetAttributeName(index), this.Parser.e(index), true);
						}
					}
				}
			}
		}

		protected internal virtual void HandleText(string name)
		{
			this.ProcessValue(name, false);
		}

		/// <summary>
		/// Before the page provider is set, text under a ValueRoots path is kept in ValueText. A
		/// mapped path is written under its column, with null for a self-closing element so it
		/// differs from empty text. Unmapped paths are written only when RecordValues is on and
		/// skipUnmapped is false; a wildcard path first goes through PathBuilder.T with the element
		/// name.
		/// </summary>
		protected internal virtual void ProcessValue(string name, bool skipUnmapped)
		{
			string text = this.CurrentPath.ToString();
			if (!this.PageProviderSet && this.ValueRoots.D() > 0 && PathBuilder.T(this.ValueRoots, text))
			{
				this.ValueText = this.ValueText2.ToString();
			}
			if (this.HasPathMap && this.PathLookup.ContainsKey(text))
			{
				this.Writer.D(text, (string)this.PathLookup.Get(text), this.IsEmptyElement ? null : this.ValueText2.ToString());
				return;
			}
			if (this.RecordValues && !skipUnmapped && this.Writer.K())
			{
				if (this.HasRepeatPaths && this.WildcardPaths.Contains(text) && PathBuilder.f(text, false))
				{
					text = PathBuilder.T(text, name, false);
				}
				this.Writer.y(text, this.ValueText2.ToString());
			}
		}

		protected internal virtual void WriteAttribute(string path, string name, string value)
		{
			this.WriteElementValue(path, name, value, false);
		}

		/// <summary>
		/// A mapped path wins and returns. Otherwise, unless mappedOnly is set, the value is
		/// written under the path with the wildcard token removed, and the attribute name becomes
		/// the column name only in the "@" prefix case checked below.
		/// </summary>
		protected internal virtual void WriteElementValue(string path, string name, string value, bool mappedOnly)
		{
			string text = null;
			if (this.HasPathMap && this.PathLookup.ContainsKey(path))
			{
				this.Writer.D(path, (string)this.PathLookup.Get(path), value);
				return;
			}
			if (this.RecordValues && !mappedOnly && this.Writer.K())
			{
				if (this.HasRepeatPaths && path.Contains(XmlStreamBase.WildcardToken))
				{
					if (path.StartsWith(this.Writer.D() + "@"))
					{
						text = name;
					}
					path = AttributeMatcher.Replace(path, XmlStreamBase.WildcardToken, "");
				}
				this.Writer.D(path, text, value);
			}
		}

		protected internal virtual void FlushPending()
		{
			bool flag = false;
			while (this.Writer.o())
			{
				this.EnsurePageProvider();
				JsonNodeBuilder builder = this.Context.GetOutput();
				builder.SetTabular(true);
				builder.SetRow(this.Writer.T());
				builder.SetColumns(this.Writer.y());
				flag = true;
				if (this.Handler == null)
				{
					this.Context.PushRecord();
				}
				else
				{
					this.Handler.jjP(this.Context);
				}
			}
			if (!flag && this.OuterFlushed && this.HasOuterValue)
			{
				JsonNodeBuilder outerBuilder = this.Context.GetOutput();
				this.Writer.D("/@isoutervalue", "@isoutervalue", "true");
				this.Writer.J();
				outerBuilder.SetTabular(true);
				outerBuilder.SetColumns(this.Writer.y());
				outerBuilder.SetRow(this.Writer.T());
				if (this.Handler == null)
				{
					this.Context.PushRecord();
					return;
				}
				this.Handler.jjP(this.Context);
			}
		}

		/// <summary>
		/// Runs at most once: ValueText, combined with PageFormat by AttributeMatcher.DM, goes to
		/// the IPageProvider stored under "PAGEPROVIDER", which must exist. Setting PageProviderSet
		/// also stops ProcessValue from capturing more text.
		/// </summary>
		protected internal void EnsurePageProvider()
		{
			if (!this.PageProviderSet && !AttributeMatcher.IsNullOrEmpty(this.ValueText))
			{
				((IPageProvider)this.Context.GetObject("PAGEPROVIDER")).jSk(AttributeMatcher.DM(this.PageFormat, this.ValueText));
				this.PageProviderSet = true;
			}
		}

		/// <summary>
		/// Only hits are cached in ResolvedPaths; a miss is searched again next time. The first
		/// pattern the matcher accepts wins, and a pattern ending in the wildcard token also needs
		/// as many slashes as the path, so "/a/%" (2) cannot take "/a/b/c" (3).
		/// </summary>
		private string ResolveWildcardPath(string path)
		{
			if (this.ResolvedPaths.ContainsKey(path))
			{
				return (string)this.ResolvedPaths.Get(path);
			}
			for (int i = 0; i < this.WildcardPaths.D(); i++)
			{
				if (AttributeMatcher.yR((string)this.WildcardPaths.D(i), path) && (!((string)this.WildcardPaths.D(i)).EndsWith(XmlStreamBase.WildcardToken) || this.HasSameDepth(path, (string)this.WildcardPaths.D(i))))
				{
						this.ResolvedPaths.J(path, this.WildcardPaths.D(i));

						return (string)this.WildcardPaths.D(i);
				}
			}
			return null;
		}

		/// <summary>
		/// Both counters start at -1, so this compares slash counts.
		/// </summary>
		private bool HasSameDepth(string path, string pattern)
		{
			int num = -1;
			int patternDepth = -1;
			for (int i = 0; i < path.Length; i++)
			{
				if (path[i] == '/')
				{
					num++;
				}
			}
			for (int j = 0; j < pattern.Length; j++)
			{
				if (pattern[j] == '/')
				{
					patternDepth++;
				}
			}
			return num == patternDepth;
		}

		private void WritePredicateValues(string path)
		{
			if (!this.HasPathMap || !this.HasAttributePaths || !this.AttributePaths.ContainsKey(path))
			{
				return;
			}
			string[] array = this.AttributePredicates.GetPredicates(path);
			if (array == null)
			{
				return;
			}
			string[] predicatePaths = array;
			for (int i = 0; i < predicatePaths.Length; i++)
			{
				string text = predicatePaths[i];
				if (this.PathLookup.ContainsKey(text))
				{
					this.Writer.D(text, (string)this.PathLookup.Get(text), this.IsEmptyElement ? null : this.ValueText2.ToString());
				}
			}
		}

		public void ParseBuffer(char[] buffer)
		{
			this.ParseChars(buffer, 0, buffer.Length);
		}

		public void Write(char[] buffer, int offset, int count)
		{
			this.ParseChars(buffer, offset, count);
		}

		public void Flush()
		{
			this.FlushStream();
		}

		public void End()
		{
			this.CloseDocument();
		}

		void IXmlEventSink.E(string text) { AppendText(text); }
		void IXmlEventSink.F(string text) { OnWhitespace(text); }
		void IXmlEventSink.S(string text) { OnComment(text); }
		void IXmlEventSink.I(string prefix) { OnEntity(prefix); }
		void IXmlEventSink.k(string text) { OnEvdefen(text); }
		void IXmlEventSink.u(string text) { OnSignificantWhitespace(text); }
		void IXmlEventSink.W(int code, string description) { OnEntityReference(code, description); }
		void IXmlEventSink.S(string name, string[] values) { OnDocType(name, values); }
		void IXmlEventSink.I(string id, string text) { AppendValue(id, text); }
		void IXmlEventSink.u(string prefix, string uri) { OnProcessingInstruction(prefix, uri); }
		void IXmlEventSink.j(string uri, string qName, string localName, bool isEmpty) { EndElement(uri, qName, localName, isEmpty); }
		void IXmlEventSink.ReadStartElement(string uri, string qName, string localName, bool isEmpty) { StartElement(uri, qName, localName, isEmpty); }

		/// <summary>
		/// When false, only paths found in PathLookup are written.
		/// </summary>
		protected internal bool RecordValues = true;

		protected internal bool HasOuterValue;

		/// <summary>
		/// Parent text parked while a child element is open.
		/// </summary>
		protected internal string PendingText;

		protected internal bool IsEmptyElement;

		protected internal PathBuilder CurrentPath;

		protected internal TextBuffer RootPath;

		protected internal bool HasPathMap;

		protected internal bool HasRepeatPaths;

		protected internal bool HasAttributePaths;

		protected internal PropertyDictionary AttributePaths;

		protected internal bool HasSingleCharPath;

		protected internal string ValueText;

		protected internal bool PageProviderSet;

		protected internal bool OuterFlushed;

		protected internal ConnectionContext Context;

		protected internal IncrementalXmlParser Parser;

		protected internal ResultReceiver Handler;

		private global::IStreamListener streamListener;

		protected internal string CurrentFullPath;

		protected internal string RepeatName;

		protected internal string LocalName;


		public static int DefaultWriterMode = ElementState.ipj;

		public static int DefaultWriterFlags = ElementState.ipk;

		/// <summary>
		/// Exact normalized paths whose start tag begins a new row.
		/// </summary>
		protected internal ObjectList2 GroupPaths = new ObjectList2();

		protected internal ObjectList2 WildcardPaths = new ObjectList2();

		protected internal ObjectList2 ValueRoots = new ObjectList2();

		protected internal bool AttributesEnabled = true;

		private bool preserveWhitespace = true;

		protected internal string PageFormat = "{0}";

		/// <summary>
		/// Element names parallel to CurrentPath, with per-parent sibling counts.
		/// </summary>
		protected internal XmlStreamBase.SegmentStack PathSegments = new XmlStreamBase.SegmentStack();

		protected internal PropertyDictionary PathLookup;
		protected internal ElementState Writer = new ElementState();

		protected internal TextBuffer ValueText2 = new TextBuffer();

		protected internal StringPool WriterOptions = new StringPool(2, 1);

		protected internal XmlStreamBase.PredicateIndex AttributePredicates = new XmlStreamBase.PredicateIndex();

		protected internal PropertyDictionary ResolvedPaths = new PropertyDictionary();

		/// <summary>
		/// Paths seen to contain child elements.
		/// </summary>
		protected internal PropertyDictionary OpenedPaths = new PropertyDictionary();

		private bool emitRepeatPath;
	}
}
