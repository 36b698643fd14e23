/*
 * Adds aggregation to the base stream: strings collected for mapped paths are grouped by path in
 * aggregatedValues and written as one column each. StartElement flushes a section the parser has
 * left, calls the base StartElement, then hands paths found in aggregatePaths to valueStack and,
 * in aggregate mode, lets TrackSection open sections. EndElement moves finished entries into
 * aggregatedValues before the base EndElement resets the element's text, and WriteAggregatedValues
 * writes them from EndElement, FlushPending and CloseDocument. pendingPaths holds mapped paths not
 * yet met; tracking stops once it is empty.
 */
using System;
using System.Collections.Generic;
namespace SharePointConnector
{
    internal class XmlStreamAggregate : IndexedJsonWriter
	{
		public XmlStreamAggregate(ConnectionContext context) : base(context)
		{
		}

		/// <summary>
		/// Without aggregate mode, pending-path tracking is switched off, so SetAggregateMode(true)
		/// must come before ConfigurePaths for the set built by SetPathMap to survive.
		/// </summary>
		public override void ConfigurePaths(ItemList<string> paths)
		{
			base.ConfigurePaths(paths);
			if (!this.aggregateMode)
			{
				this.trackPending = false;
				if (this.pendingPaths != null)
				{
					this.pendingPaths.Clear();
				}
				this.pendingPaths = null;
			}
		}

		/// <summary>
		/// Collected values are written before the base class closes and flushes the last row.
		/// </summary>
		public override void CloseDocument()
		{
			if (this.hasAggregatePaths)
			{
				this.WriteAggregatedValues();
			}
			base.CloseDocument();
		}

		public override void SetAggregateMode(bool enabled)
		{
			this.aggregateMode = enabled;
		}

		/// <summary>
		/// Every normalized mapped path starts out pending; UpdatePendingPaths removes each one as
		/// it is met.
		/// </summary>
		public override void SetPathMap(PropertyDictionary map)
		{
			base.SetPathMap(map);
			if (base.HasPathMap)
			{
				this.pendingPaths = new PropertyDictionary(base.PathLookup.D());
				IDataValueProvider keys = base.PathLookup.GetKeys();
				while (keys.HasValue())
				{
					this.pendingPaths.J((string)keys.GetValue(), "");
				}
				this.trackPending = true;
				return;
			}
			this.trackPending = false;
		}

		public override void SetAggregatePaths(PropertyDictionary map)
		{
			this.aggregatePaths = this.CopyPathMapCore(map, this.LowerCaseValues, false);
			this.hasAggregatePaths = (this.aggregatePaths != null && this.aggregatePaths.D() > 0);
			if (this.hasAggregatePaths)
			{
				IDataValueProvider keys = this.aggregatePaths.GetKeys();
				while (keys.HasValue())
				{
					string text = (string)keys.GetValue();
					string attributePart = "";
					int num = text.IndexOf('@');
					if (num > 0)
					{
						attributePart = StringHelper.Substring(text, num);
						text = StringHelper.Substring(text, 0, num);
					}
					if (!this.EndsWithIndex && text.EndsWith("]"))
					{
						this.EndsWithIndex = true;
					}
					if (text.IndexOf('[') > 0)
					{
						this.HasIndexedPaths = true;
						if (text.IndexOf("[0]") < text.Length - 3)
						{
							this.HasFirstIndex2 = true;
							string unindexed = AttributeMatcher.Replace(text, "[0]", "");
							if (text.EndsWith("[0]"))
							{
								text = StringHelper.Substring(text, 0, text.Length - 3);
							}
							base.IndexRemap.MI(unindexed + attributePart, text + attributePart);
						}
					}
				}
			}
		}

		public override void StartElement(string namespaceUri, string name, string qualifiedName, bool isEmpty)
		{
			if (this.Error != null)
			{
				return;
			}
			// Read before the base call changes it; TrackSection receives this earlier path.
			string text = this.PathBuilder.ToString();
			try
			{
				if (this.aggregateMode)
				{
					this.FlushSectionIfLeft(namespaceUri, name, qualifiedName, isEmpty);
				}
			}
			catch (global::System.Exception ex)
			{
				this.Error = ex;
				return;
			}
			base.StartElement(namespaceUri, name, qualifiedName, isEmpty);
			if (!this.Writer.K())
			{
				return;
			}
			try
			{
				// Three keys are tried against aggregatePaths: the plain path, its IndexRemap
				// form, and, with EndsWithIndex, the path built with the sibling count two levels
				// up, which is the parent's count.
				if (this.hasAggregatePaths)
				{
					string currentPath = this.CurrentPath.ToString();
					if (this.aggregatePaths.ContainsKey(currentPath) && (this.valueStack.q() || !this.valueStack.J(currentPath)))
					{
						this.valueStack.p(currentPath);
					}
					if (this.HasIndexedPaths)
					{
						string indexedPath = this.PathBuilder.ToString();
						if (this.HasFirstIndex2 && base.IndexRemap.ContainsKey(indexedPath))
						{
							indexedPath = base.IndexRemap.D(indexedPath);
						}
						if (this.aggregatePaths.ContainsKey(indexedPath) && (this.valueStack.q() || !this.valueStack.J(indexedPath)))
						{
							this.valueStack.p(indexedPath);
						}
						if (this.EndsWithIndex)
						{
							this.PathBuilder.p(this.PathSegments.GetCount(this.PathSegments.Depth() - 2));
							string parentIndexedPath = this.PathBuilder.ToString();
							this.PathBuilder.i();
							if (this.aggregatePaths.ContainsKey(parentIndexedPath) && (this.valueStack.q() || !this.valueStack.J(parentIndexedPath)))
							{
								this.valueStack.p(parentIndexedPath);
							}
						}
					}
					// While valueStack holds an entry, this element's name and attributes are
					// handed to it as well.
					if (!this.valueStack.q())
					{
						this.valueStack.v(name);
						if (this.AttributesEnabled)
						{
							for (int count = this.Parser.v(), i = 0; i < count; i++)
							{
								this.valueStack.K(this.Parser.GetAttributeName(i), this.Parser.e(i));
							}
						}
					}
				}
				if (this.aggregateMode)
				{
					this.TrackSection(text, namespaceUri, name, qualifiedName, isEmpty);
				}
			}
			catch (global::System.Exception ex)
			{
				this.Error = ex;
			}
		}

		/// <summary>
		/// Runs before the base EndElement, which resets ValueText2 and pops the path. The
		/// element's text goes to valueStack and currentSection first, and finished entries are
		/// appended to aggregatedValues under their path, creating the list on first use.
		/// </summary>
		public override void EndElement(string namespaceUri, string name, string qualifiedName, bool isEmpty)
		{
			if (this.Error != null)
			{
				return;
			}
			try
			{
				if (!this.valueStack.q())
				{
					this.valueStack.f(this.ValueText2.ToString());
					this.valueStack.T();
					while (this.valueStack.K())
					{
						if (this.aggregatedValues.ContainsKey(this.valueStack.i()))
						{
							this.aggregatedValues.D(this.valueStack.i()).Add(this.valueStack.G());
						}
						else
						{
							ItemList<string> value = new ItemList<string>();
							value.Add(this.valueStack.G());
							this.aggregatedValues.MI(this.valueStack.i(), value);
						}
						this.valueStack.o();
					}
				}
				if (this.currentSection != null)
				{
					this.currentSection.f(this.ValueText2.ToString());
					this.currentSection.r();
					// A section's string joins an existing list, or starts a new list only if its
					// path is a registered section root.
					if (this.aggregatedValues.ContainsKey(this.currentSection.D()))
					{
						this.aggregatedValues.D(this.currentSection.D()).Add(this.currentSection.ToString());
					}
					else if (this.sectionRoots.ContainsKey(this.currentSection.D()))
					{
						ItemList<string> sectionValues = new ItemList<string>();
						sectionValues.Add(this.currentSection.ToString());
						this.aggregatedValues.MI(this.currentSection.D(), sectionValues);
					}
				}
				if (this.Writer.K() && this.aggregatedValues.h() > 0 && this.CurrentPath.b(this.Writer.D()))
				{
					this.WriteAggregatedValues();
				}
				base.EndElement(namespaceUri, name, qualifiedName, isEmpty);
			}
			catch (global::System.Exception ex)
			{
				this.Error = ex;
			}
		}

		/// <summary>
		/// Aggregated values join the current row before the base class pushes it.
		/// </summary>
		protected internal override void FlushPending()
		{
			if (this.Writer.K() && this.aggregatedValues.h() > 0)
			{
				this.WriteAggregatedValues();
			}
			base.FlushPending();
		}

		/// <summary>
		/// Inside a section root the value is processed for mapped paths only, so unmapped children
		/// are not written as separate columns.
		/// </summary>
		protected internal override void HandleText(string name)
		{
			this.UpdatePendingPaths();
			if (this.trackPending)
			{
				string text = this.PathBuilder.ToString();
				if (base.IndexRemap.ContainsKey(text))
				{
					text = base.IndexRemap.D(text);
				}
				if (this.sectionRoots.ContainsKey(text))
				{
					base.ProcessValue(name, true);
					return;
				}
			}
			base.HandleText(name);
		}

		/// <summary>
		/// Each path's strings are joined in order and wrapped in wrapperElement when one is set:
		/// ["&lt;x&gt;1&lt;/x&gt;", "&lt;x&gt;2&lt;/x&gt;"] with "list" gives
		/// "&lt;list&gt;&lt;x&gt;1&lt;/x&gt;&lt;x&gt;2&lt;/x&gt;&lt;/list&gt;". The column comes
		/// from aggregatePaths when preferAggregatePaths is on and the key exists, else from
		/// PathLookup. The map is emptied afterwards, so each value is written once.
		/// </summary>
		private void WriteAggregatedValues()
		{
			IDataValueProvider keys = this.aggregatedValues.f();
			while (keys.HasValue())
			{
				string text = (string)keys.GetValue();
				ItemList<string> values = this.aggregatedValues.D(text);
				TextBuffer buffer = new TextBuffer();
				bool flag = !AttributeMatcher.IsNullOrEmpty(this.wrapperElement);
				if (flag)
				{
					buffer.Append("<").Append(this.wrapperElement).Append(">");
				}
				string columnName;
				foreach (string current in values)
				{
					buffer.Append(current);
				}
				if (flag)
				{
					buffer.Append("</").Append(this.wrapperElement).Append(">");
				}
				columnName = null;
				if (this.preferAggregatePaths && this.aggregatePaths.ContainsKey(text))
				{
					columnName = (string)this.aggregatePaths.Get(text);
				}
				else
				{
					columnName = (string)base.PathLookup.Get(text);
				}
				this.Writer.D(text, columnName, buffer.ToString());
			}
			this.aggregatedValues.Clear();
		}

		/// <summary>
		/// Marks the current path as met, together with its IndexRemap form and its indexed variant
		/// where the base flags call for them. The variant uses the sibling count: the third "b"
		/// under one parent has count 2, giving "/a/b[2]". Once nothing is pending, tracking stops
		/// and TrackSection, HandleText and FlushSectionIfLeft skip their work.
		/// </summary>
		private void UpdatePendingPaths()
		{
			if (this.trackPending && this.pendingPaths != null)
			{
				string hashKey = this.CurrentPath.ToString();
				if (this.pendingPaths.ContainsKey(hashKey))
				{
					this.pendingPaths.Remove(hashKey);
				}
				string text = this.PathBuilder.ToString();
				if (this.HasFirstIndex && base.IndexRemap.ContainsKey(text))
				{
					text = base.IndexRemap.D(text);
				}
				if (this.HasTrailingIndex)
				{
					string indexedKey = string.Concat(new object[]
					{
						text,
						"[",
						this.PathSegments.CurrentCount(),
						"]"
					});
					if (this.pendingPaths.ContainsKey(indexedKey))
					{
						this.pendingPaths.Remove(indexedKey);
					}
				}
				if (this.HasIndexedArray && this.pendingPaths.ContainsKey(text))
				{
					this.pendingPaths.Remove(text);
				}
				if (this.pendingPaths.D() == 0)
				{
					this.pendingPaths = null;
					this.trackPending = false;
				}
			}
		}

		/// <summary>
		/// The child path for name is computed first. When the current section's path fails the
		/// check below against it, the section's strings are joined and written under the section's
		/// mapped column. They are then removed from aggregatedValues, and the section is dropped.
		/// </summary>
		private void FlushSectionIfLeft(string namespaceUri, string name, string qualifiedName, bool isEmpty)
		{
			if (this.trackPending && this.sectionRoots.h() > 0 && this.currentSection != null && this.aggregatedValues.ContainsKey(this.currentSection.D()))
			{
				string hashKey;
				if (this.PathBuilder.y() > 0)
				{
					if (this.PathSegments.CurrentCount() > 0)
					{
						this.PathBuilder.p(this.PathSegments.CurrentCount());
					}
					this.PathBuilder.f(name);
					hashKey = this.PathBuilder.ToString();
					this.PathBuilder.i();
					if (this.PathSegments.CurrentCount() > 0)
					{
						this.PathBuilder.i();
					}
				}
				else
				{
					this.CurrentPath.f(name);
					hashKey = this.CurrentPath.ToString();
					this.CurrentPath.i();
				}
				if (!SharePointConnector.PathBuilder.o(this.currentSection.D(), hashKey) && this.aggregatedValues.ContainsKey(this.currentSection.D()))
				{
					ItemList<string> values = this.aggregatedValues.D(this.currentSection.D());
					TextBuffer buffer = new TextBuffer();
					foreach (string current in values)
					{
						buffer.Append(current);
					}
					this.Writer.D(this.currentSection.D(), (string)base.PathLookup.Get(this.currentSection.D()), buffer.ToString());
					this.aggregatedValues.L(this.currentSection.D());
					this.currentSection.T();
					this.currentSection = null;
				}
			}
		}

		/// <summary>
		/// When base.CurrentName is longer than Writer.D() and is a mapped container, entries are
		/// started for it, for previousPath through IndexRemap and for its trailing-index form.
		/// Each uses the attributes kept from the previous start tag; any success clears
		/// pendingPaths and ends currentSection. Otherwise, a mapped path that is not a container
		/// starts a new AggregateSection, and its first repeated sibling registers it in
		/// sectionRoots and files the previous section's string.
		/// </summary>
		private void TrackSection(string previousPath, string namespaceUri, string name, string qualifiedName, bool isEmpty)
		{
			if (this.trackPending)
			{
				bool flag = false;
				if (base.CurrentName.Length > this.Writer.D().Length)
				{
					if (this.OpenedPaths.ContainsKey(base.CurrentName))
					{
						if (base.PathLookup.ContainsKey(base.CurrentName))
						{
							if (this.valueStack.q() || !this.valueStack.J(base.CurrentName))
							{
								this.valueStack.p(base.CurrentName);
								this.valueStack.s(StringHelper.Substring(base.CurrentName, base.CurrentName.LastIndexOf('/') + 1), this.valueStack.f() - 1);
								if (this.attributeNames.D() > 0)
								{
									for (int j = 0; j < this.attributeNames.D(); j++)
									{
										this.valueStack.o(this.attributeNames.T(j), this.attributeValues.T(j), this.valueStack.f() - 1);
									}
								}
								this.pendingPaths = null;
								flag = true;
							}
						}
						if (this.HasIndexedArray)
						{
							if (this.HasFirstIndex && base.IndexRemap.ContainsKey(previousPath))
							{
								previousPath = base.IndexRemap.D(previousPath);
							}
							if (base.PathLookup.ContainsKey(previousPath) && (this.valueStack.q() || !this.valueStack.J(previousPath)))
							{
								this.valueStack.p(previousPath);
								this.valueStack.s(StringHelper.Substring(base.CurrentName, base.CurrentName.LastIndexOf('/') + 1), this.valueStack.f() - 1);
								if (this.attributeNames.D() > 0)
								{
									for (int j = 0; j < this.attributeNames.D(); j++)
									{
										this.valueStack.o(this.attributeNames.T(j), this.attributeValues.T(j), this.valueStack.f() - 1);
									}
								}
								this.pendingPaths = null;
								flag = true;
							}
							if (this.HasTrailingIndex)
							{
								string hashKey = string.Concat(new object[]
								{
									previousPath,
									"[",
									this.PathSegments.GetCount(this.PathSegments.Depth() - 2),
									"]"
								});
								if (base.PathLookup.ContainsKey(hashKey) && (this.valueStack.q() || !this.valueStack.J(hashKey)))
								{
									this.valueStack.p(hashKey);
									this.valueStack.s(StringHelper.Substring(base.CurrentName, base.CurrentName.LastIndexOf('/') + 1), this.valueStack.f() - 1);
									if (this.attributeNames.D() > 0)
									{
										for (int j = 0; j < this.attributeNames.D(); j++)
										{
											this.valueStack.o(this.attributeNames.T(j), this.attributeValues.T(j), this.valueStack.f() - 1);
										}
									}
									this.pendingPaths = null;
									flag = true;
								}
							}
						}
					}
					// Kept for the next call, which uses them if it starts an entry for this
					// element.
					if (this.AttributesEnabled)
					{
						this.attributeNames.Clear();
						this.attributeValues.Clear();
						for (int j = 0; j < this.Parser.v(); j++)
						{
							this.attributeNames.Add(this.Parser.GetAttributeName(j));
							this.attributeValues.Add(this.Parser.e(j));
						}
					}
					if (flag && this.currentSection != null)
					{
						this.currentSection.p();
						this.currentSection = null;
					}
				}
				if (!flag)
				{
					string sectionPath = this.PathBuilder.ToString();
					if (base.IndexRemap.ContainsKey(sectionPath))
					{
						sectionPath = base.IndexRemap.D(sectionPath);
					}
					if (base.PathLookup.ContainsKey(sectionPath) && !this.OpenedPaths.ContainsKey(this.CurrentPath.ToString()))
					{
						if (this.PathSegments.CurrentCount() > 0 && !this.sectionRoots.ContainsKey(sectionPath))
						{
							this.sectionRoots.MI(sectionPath, this.Writer.D());
							this.Writer.J(sectionPath);
							if (this.currentSection != null)
							{
								ItemList<string> value = new ItemList<string>();
								value.Add(this.currentSection.ToString());
								this.aggregatedValues.MI(this.currentSection.D(), value);
								this.currentSection.p();
							}
							this.pendingPaths = null;
						}
						this.currentSection = new AggregateSection(sectionPath, this.sectionOption);
						this.currentSection.v(name);
						if (this.AttributesEnabled)
						{
							this.attributeNames.Clear();
							this.attributeValues.Clear();
							for (int count = this.Parser.v(), i = 0; i < count; i++)
							{
								this.currentSection.w(this.Parser.GetAttributeName(i), this.Parser.e(i));
								this.attributeNames.Add(this.Parser.GetAttributeName(i));
								this.attributeValues.Add(this.Parser.e(i));
							}
						}
					}
					else if (base.PathLookup.ContainsKey(this.CurrentPath.ToString()) && this.AttributesEnabled)
					{
						this.attributeNames.Clear();
						this.attributeValues.Clear();
						for (int j = 0; j < this.Parser.v(); j++)
						{
							this.attributeNames.Add(this.Parser.GetAttributeName(j));
							this.attributeValues.Add(this.Parser.e(j));
						}
					}
				}
				if (!this.valueStack.q())
				{
					this.valueStack.v(name);
					if (this.AttributesEnabled)
					{
						for (int j = 0; j < this.Parser.v(); j++)
						{
							this.valueStack.K(this.Parser.GetAttributeName(j), this.Parser.e(j));
						}
					}
				}
			}
		}

		private bool aggregateMode;

		private bool hasAggregatePaths;

		private PropertyDictionary aggregatePaths;

		protected internal bool HasIndexedPaths;

		protected internal bool HasFirstIndex2;

		protected internal bool EndsWithIndex;

		private string wrapperElement;

		private bool preferAggregatePaths;

		/// <summary>
		/// Mapped paths not yet met; null once empty or once an entry or section root is
		/// registered.
		/// </summary>
		private PropertyDictionary pendingPaths;

		private bool trackPending;

		private AggregateSection currentSection;

		private bool sectionOption = true;

		private ValueStack valueStack = new ValueStack();

		/// <summary>
		/// Strings collected per path in arrival order, until WriteAggregatedValues clears them.
		/// </summary>
		private ValueMap<string, ItemList<string>> aggregatedValues = new ValueMap<string, ItemList<string>>();

		private ValueMap<string, string> sectionRoots = new ValueMap<string, string>();

		/// <summary>
		/// Names and values of the previous start tag's attributes, kept in parallel.
		/// </summary>
		private ItemList<string> attributeNames = new ItemList<string>();

		private ItemList<string> attributeValues = new ItemList<string>();
	}
}
